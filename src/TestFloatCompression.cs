/*
 * Sends 100 random floats from -300 to 300 through half precision and back, then logs each pair
 * and the mean absolute error.
 */
using UnityEngine;

public class TestFloatCompression : MonoBehaviour
{
    void Awake()
    {
        string report = "";

        float totalError = 0f;

        for (int a = 0; a < 100; a++) 
        {
            float multiplier = Random.Range(-300f, 300f);

            ushort val = Mathf.FloatToHalf(multiplier);

            // Between 256 and 512, half values sit 0.25 apart, so the error there is at most
            // 0.125.
            totalError += Mathf.Abs(Mathf.HalfToFloat(val) - multiplier);

            report += multiplier.ToString() + " -> " + Mathf.HalfToFloat(val).ToString() + "\n";
        }


        Debug.Log(report + "\n\nAverage Error: " + (totalError / 100f).ToString());
    }

}
