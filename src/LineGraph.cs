/*
 * Draws a screen-space line chart of timed values with GL lines, plus min and max labels for value
 * and time drawn through OnGUI. Callers register series with AddGraphDataType or AddTimeValue
 * through the static Instance. LateUpdate sets the window end to the current unscaled time, and
 * DrawGraph maps each series' in-range points into screenRect and joins consecutive points.
 * DrawLine converts screen pixels to world points on GLRendering.DrawCamera's near plane.
 */
using System.Collections.Generic;
using UnityEngine;

public class LineGraph : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so only the most recently awakened graph is
    /// reachable.
    /// </summary>
    public static LineGraph Instance;

    public class LineGraphData
    {
        public struct TimeValue
        {
            public float time;
            public float value;

            public TimeValue(float time, float value)
            {
                this.time = time;
                this.value = value;
            }
        }

        /// <summary>
        /// Points are joined in list order, so values added out of time order produce segments that
        /// run backwards.
        /// </summary>
        public List<TimeValue> timeValues = new List<TimeValue>();
        public Color lineColour;

        public LineGraphData(Color lineColour)
        {
            this.lineColour = lineColour;
        }

        public void AddTimeValue(float time, float value)
        {
            timeValues.Add(new TimeValue(time, value));
        }
    }

    public float maxValue = 100;
    public float minValue = 0;
    public float timeRange = 60;
    /// <summary>
    /// Screen pixels are measured from the bottom-left corner, as ScreenToWorldPoint expects. OnGUI
    /// subtracts y from Screen.height to place its labels against the same edges.
    /// </summary>
    public Rect screenRect = new Rect(75, 45, 320, 180);
    public Color borderColour = Color.white;
    public bool autoDraw = true;

    float currentEndTime = 0;
    List<LineGraphData> lineGraphData = new List<LineGraphData>();

    public int AddGraphDataType(Color colour)
    {
        lineGraphData.Add(new LineGraphData(colour));

        return lineGraphData.Count - 1;
    }

    /// <summary>
    /// An unknown index creates every missing series up to it, each with a random fully saturated
    /// hue.
    /// </summary>
    public void AddTimeValue(int dataIndex, float time, float value)
    {
        while (dataIndex >= lineGraphData.Count)
        {
            lineGraphData.Add(new LineGraphData(Color.HSVToRGB(Random.value, 1, 1)));
        }

        lineGraphData[dataIndex].AddTimeValue(time, value);
    }

    void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    private void LateUpdate()
    {
        if (autoDraw)
        {
            currentEndTime = Time.unscaledTime;
            DrawGraph(currentEndTime);
        }
    }

    private void OnGUI()
    {
        // min value label
        GUI.Label(new Rect(screenRect.xMin - 50, Screen.height - screenRect.yMin - 25, 50, 40), minValue.ToString("0.00"));
        // max value label
        GUI.Label(new Rect(screenRect.xMin - 50, Screen.height - screenRect.yMax, 50, 40), maxValue.ToString("0.00"));

        var startTimeRange = Mathf.Max(0, currentEndTime - timeRange);
        // The window end is never below timeRange, which matches DrawGraph. For the first
        // timeRange seconds the axis shows 0..timeRange.
        var endTimeRange = Mathf.Max(currentEndTime, timeRange);
        // min time label
        GUI.Label(new Rect(screenRect.xMin, Screen.height - screenRect.yMin, 50, 40), startTimeRange.ToString("0.00"));
        //max time label
        GUI.Label(new Rect(screenRect.xMax - 40, Screen.height - screenRect.yMin, 50, 40), endTimeRange.ToString("0.00"));
    }

    private void DrawGraph(float endTime)
    {
        // These guards stop the divisions by valueRange and timeRange below from dividing by zero.
        if (maxValue <= minValue)
        {
            maxValue = minValue + 0.1f;
        }

        if (timeRange <= 0)
        {
            timeRange = 0.1f;
        }

        // draw border
        DrawLine(new Vector3(screenRect.xMin, screenRect.yMin, 0), new Vector3(screenRect.xMin, screenRect.yMax, 0), borderColour);
        DrawLine(new Vector3(screenRect.xMin, screenRect.yMax, 0), new Vector3(screenRect.xMax, screenRect.yMax, 0), borderColour);
        DrawLine(new Vector3(screenRect.xMax, screenRect.yMax, 0), new Vector3(screenRect.xMax, screenRect.yMin, 0), borderColour);
        DrawLine(new Vector3(screenRect.xMax, screenRect.yMin, 0), new Vector3(screenRect.xMin, screenRect.yMin, 0), borderColour);

        // draw lines for each graph data
        for (int graphDataIndex = 0; graphDataIndex < lineGraphData.Count; graphDataIndex++)
        {
            var graphData = lineGraphData[graphDataIndex];

            if (endTime < timeRange)
            {
                endTime = timeRange;
            }

            float valueRange = maxValue - minValue;
            var startTimeRange = Mathf.Max(0, endTime - timeRange);
            // Starting one second before the window acts as a marker that no previous point
            // exists. The first in-range point then only records itself, and later points draw a
            // segment from the point before them.
            var beforeStartTime = startTimeRange - 1;

            float beforeValue = 0;

            for (int timeValueIndex = 0, timeValuesCount = graphData.timeValues.Count; timeValueIndex < timeValuesCount; timeValueIndex++)
            {
                var timeValue = graphData.timeValues[timeValueIndex];

                var time = timeValue.time;

                // if it's within the range
                if (time >= startTimeRange && time <= endTime)
                {
                    if (beforeStartTime >= startTimeRange)
                    {
                        // For example, with timeRange 60 and endTime 100 the window is 40..100.
                        // The points (50, 20) and (55, 40), with values 0..100 and the default
                        // rect, map to x 128.3..155 and y 81..117. Values outside
                        // minValue..maxValue are not clamped and are drawn outside the rect.
                        var screenXStart = (beforeStartTime - startTimeRange) / timeRange;
                        var screenXEnd = (time - startTimeRange) / timeRange;
                        var screenYStart = (beforeValue - minValue) / valueRange;
                        var screenYEnd = (timeValue.value - minValue) / valueRange;

                        DrawLine(new Vector3(screenRect.xMin + screenXStart * screenRect.width, screenRect.yMin + screenYStart * screenRect.height, 0),
                            new Vector3(screenRect.xMin + screenXEnd * screenRect.width, screenRect.yMin + screenYEnd * screenRect.height, 0),
                            graphData.lineColour);
                    }

                    beforeStartTime = time;
                    beforeValue = timeValue.value;
                }
            }
        }
    }

    void DrawLine(Vector3 start, Vector3 end, Color colour)
    {
        // Setting z to the near clip distance makes ScreenToWorldPoint return points on the
        // camera's near plane.
        start.z = GLRendering.DrawCamera.nearClipPlane;
        end.z = GLRendering.DrawCamera.nearClipPlane;

        GLRendering.DrawLine(GLRendering.DrawCamera.ScreenToWorldPoint(start), GLRendering.DrawCamera.ScreenToWorldPoint(end), colour);
    }
}
