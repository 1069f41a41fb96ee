using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places elements in columns, filled in turn: element i goes in column i % columns.
/// </summary>
public class FinalMenuLayoutElements : MonoBehaviour
{ 
    public List<FinalMenuElement> elements = new List<FinalMenuElement>();
    public float xOffsetLeft = 10;
    public float yOffsetTop = 10;
    public float offsetBetweenX = 10;
    public float offsetBetweenY = 10;
    public int columns = 1;
    public float desiredColumnWidth = 10;

    [ContextMenu("Layout")]
    void LayoutElements()
    {
        float yOffset = yOffsetTop;
        float xOffset = xOffsetLeft;
        float yTotal = 0;
        for(int x = 0; x < columns; ++x)
        {
            // The column x offset is xOffsetLeft plus the column number times the column width
            // and spacing, so the first column starts at xOffsetLeft.
            xOffset = xOffsetLeft + x * (desiredColumnWidth + offsetBetweenX);
            yOffset = yOffsetTop;
            float columnMax = 0;
            for (int i = x; i < elements.Count; i += columns)
            {
                float take;
                // yOffset is reset for each column, so every column starts at the top.
                yOffset += elements[i].Place(xOffset, yOffset, desiredColumnWidth, out take) + offsetBetweenY;
                if (columnMax < take)
                {
                    columnMax = take;
                }
            }
            yTotal += columnMax;
        }
    }

 }
