/*
 * Reads one spreadsheet file from the asset folder into a data table at startup.
 */
using Excel;
using UnityEngine;

public class TestExcelRead : MonoBehaviour
{
    void Start()
    {
        ReadExcelFile.ReadFileToDataTable("Assets/_PaintTheTownRed/Content/BeneathWeaponInfos/WeaponData.xlsx");
    }
}
