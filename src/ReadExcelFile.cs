/*
 * Loads the first sheet of an Excel workbook into a DataTable through OLE DB. The provider string
 * is chosen by file extension, the schema table supplies the first sheet's name, and a SELECT * on
 * that sheet fills the table.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using UnityEngine;

public class ReadExcelFile
{
    public static DataTable ReadFileToDataTable(string filePath)
    {
        string fileExt = Path.GetExtension(filePath);
        string fileConnString = string.Empty;

        // The match is case-sensitive, so .XLSX or any other extension leaves the connection
        // string empty, and opening the connection then fails.
        switch (fileExt)
        {
            case ".xls":
                fileConnString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties='Excel 8.0;HDR=YES'";
                break;
            case ".xlsx":
                // The .xlsx provider is given the Excel 12.0 Xml property; HDR=YES makes
                // the first row the column names.
                fileConnString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Extended Properties='Excel 12.0 Xml;HDR=YES'";
                break;
        }
        DataTable dt = new DataTable();
        // 2.0 Connection String
        fileConnString = string.Format(fileConnString, filePath);
        // 3.0 OleDb Connection
        using (OleDbConnection cnnxls = new OleDbConnection(fileConnString))
        {
            using (OleDbCommand oconn = new OleDbCommand())
            {
                using (OleDbDataAdapter sda = new OleDbDataAdapter())
                {
                    oconn.Connection = cnnxls;
                    // 3.1 open connection
                    cnnxls.Open();
                    // 3.2 Get Excel Sheet name
                    DataTable dbSchema = cnnxls.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                    // Only the first schema row is read, and a workbook that reports no tables
                    // makes Rows[0] throw.
                    string sheetName = dbSchema.Rows[0]["TABLE_NAME"].ToString();
                    cnnxls.Close();
                    // 3.3 Query
                    cnnxls.Open();
                    oconn.CommandText = "SELECT * From [" + sheetName + "]";
                    sda.SelectCommand = oconn;
                    sda.Fill(dt);
                    cnnxls.Close();
                    return dt;
                }

            }
        }
    }

}
