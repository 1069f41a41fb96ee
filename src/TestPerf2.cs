/*
 * Holds micro-benchmarks that repeat small pieces of work count times so their cost can be
 * compared, a few accuracy checks that log error totals, and a Monty Hall simulation. Update runs
 * only Test14 and Test15 each frame. DoAThing satisfies TestInterface by returning the object's
 * position. Loop results are summed into locals or the field t.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TestPerf2 : MonoBehaviour, TestInterface
{
    public int count2 = 10;
    public int count = 1000;
    public bool doAlt = false;
    public bool doAlt2 = false;
    public GameObject tmPrefab;
    public Vector3 target;
    public bool doInterfaceTest = false;
    int t;

    public GameObject other;
    public TestInterface otherTestPerf2;

    public Vector3 DoAThing()
    {
        return this.transform.position;
    }

    IEnumerator Start()
    {
        yield break;
    }

    void Update()
    {
        Test14();
        Test15();
    }

    /// <summary>
    /// Draws count pairs of values in [-5, 5] and counts pairs where either value lies outside [-2,
    /// 2] using Mathf.Abs; Test15 makes the same test with four direct comparisons.
    /// </summary>
    void Test14()
    {
        int outsideCount = 0;
        for (int i = 0; i < count; i++)
        {
            float test = UnityEngine.Random.Range(-5f, 5f);
            float test2 = UnityEngine.Random.Range(-5f, 5f);

            if (Mathf.Abs(test) > 2f || Mathf.Abs(test2) > 2f)
            {
                outsideCount++;
            }
        }
    }

    void Test15()
    {
        int outsideCount = 0;
        for (int i = 0; i < count; i++)
        {
            float test2 = UnityEngine.Random.Range(-5f, 5f);
            float test = UnityEngine.Random.Range(-5f, 5f);

            if (test > 2f || test < -2f || test2 > 2f || test2 < -2f)
            {
                outsideCount++;
            }
        }
    }


    /// <summary>
    /// Sums count values from JALVIRIORandom's regular generator; Test13 does the same with the
    /// fast one for comparison.
    /// </summary>
    void Test12()
    {
        float o = 0f;
        for (int i = 0; i < count; i++)
        {
            o += JALVIRIORandom.Random01Value();
        }
    }

    void Test13()
    {
        float o = 0f;
        for (int i = 0; i < count; i++)
        {
            o += JALVIRIORandom.Random01ValueFast();
        }
    }

    /// <summary>
    /// Creates count objects carrying TestMove by adding the component after construction; Test10
    /// passes the type to the GameObject constructor, and Test11 instantiates tmPrefab, which must
    /// already have a TestMove. Each sets amount on the new component.
    /// </summary>
    void Test9()
    {
        for (int i = 0; i < count; i++)
        {
            GameObject h = new GameObject();
            TestMove tmt = h.AddComponent<TestMove>();
            tmt.amount = 1f;
        }
    }

    void Test10()
    {
        for (int i = 0; i < count; i++)
        {
            GameObject h = new GameObject(null, typeof(TestMove));
            TestMove tmt = h.GetComponent<TestMove>();
            tmt.amount = 1f;
        }
    }

    void Test11()
    {
        for (int i = 0; i < count; i++)
        {
            GameObject h = Instantiate(tmPrefab);
            TestMove tmt = h.GetComponent<TestMove>();
            tmt.amount = 1f;
        }
    }

    /// <summary>
    /// Turns the transform toward trotdir flattened onto the XZ plane at 40 degrees per second of
    /// frame time; the loop repeats the math count times for timing and only the last result is
    /// applied. A zero flattened direction returns false without rotating; otherwise the method
    /// returns whether the heading is within 5 degrees of the target. This variant changes only
    /// yaw, through Euler angles.
    /// </summary>
    bool Test8(Vector3 trotdir)
    {
        trotdir.y = 0;
        if (trotdir.x != 0 || trotdir.z != 0)
        {
            Quaternion Rotation = transform.localRotation;
            Vector3 Euler = new Vector3();
            Vector3 toRot = new Vector3();
            float yAngle = 0;

            for (int i = 0; i < count; i++)
            {
                toRot = Quaternion.LookRotation(trotdir).eulerAngles;
                Euler = Rotation.eulerAngles;
                yAngle = Mathf.MoveTowardsAngle(Euler.y, toRot.y, 40 * Time.deltaTime);
            }

            Euler.y = yAngle;
            transform.localRotation = Quaternion.Euler(Euler);
            
            return Mathf.Abs(Euler.y - toRot.y) < 5f;
        }
        return false;
    }

    /// <summary>
    /// Same turn as Test8 but on whole quaternions with RotateTowards, measuring what is left with
    /// Quaternion.Angle.
    /// </summary>
    bool Test9(Vector3 trotdir)
    {
        trotdir.y = 0;
        if (trotdir.x != 0 || trotdir.z != 0)
        {
            Quaternion Rotation = transform.localRotation;
            Quaternion toRot = Quaternion.identity;
            Quaternion retRot = Quaternion.identity;

            for (int i = 0; i < count; i++)
            {
                toRot = Quaternion.LookRotation(trotdir);
                retRot = Quaternion.RotateTowards(Rotation, toRot, 40 * Time.deltaTime);
            }

            transform.localRotation = retRot;

            return Quaternion.Angle(retRot, toRot) < 5f;
        }
        return false;
    }

    /// <summary>
    /// Same as the quaternion version above, but builds the target rotation with PrideTor.
    /// </summary>
    bool Test10(Vector3 trotdir)
    {
        trotdir.y = 0;
        if (trotdir.x != 0 || trotdir.z != 0)
        {
            Quaternion Rotation = transform.localRotation;
            Quaternion toRot = Quaternion.identity;
            Quaternion retRot = Quaternion.identity;

            for (int i = 0; i < count; i++)
            {
                toRot = PrideTor.LookRotationXZForwardYUp(trotdir);
                retRot = Quaternion.RotateTowards(Rotation, toRot, 40 * Time.deltaTime);
            }

            transform.localRotation = retRot;

            return Quaternion.Angle(retRot, toRot) < 5f;
        }
        return false;
    }

    /// <summary>
    /// Times transforming two points by a local-to-world matrix fetched on each iteration; Test7
    /// calls InverseTransformPoint instead, which maps world to local.
    /// </summary>
    void Test6()
    {
        Vector3 left = new Vector3(123f, 243f, 343f);
        Vector3 right = new Vector3(343f, 3f, 2.5f);

        Vector3 left2 = new Vector3(34.1f, 43f, 23.5f);
        float z = 32.3f;

        for (int i = 0; i < count; i++)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            m.MultiplyPoint3x4(left + (right * z));
            m.MultiplyPoint3x4(left2 - (right * z));
        }
    }

    void Test7()
    {
        Vector3 left = new Vector3(123f, 243f, 343f);
        Vector3 right = new Vector3(343f, 3f, 2.5f);

        Vector3 left2 = new Vector3(34.1f, 43f, 23.5f);
        float z = 32.3f;

        for (int i = 0; i < count; i++)
        {
            transform.InverseTransformPoint(left + (right * z));
            transform.InverseTransformPoint(left2 - (right * z));
        }
    }

    /// <summary>
    /// Splits a linear index into y, x and z for a 100 by 100 layer: y = i / 10000, x = remainder /
    /// 100, z = remainder % 100; e.g. i = 12345 gives y 1, x 23, z 45. Test1 divides by multiplying
    /// with float reciprocals and truncating, Test2 does the same with Mathf.FloorToInt, and Test3
    /// uses integer division; count2 repeats the whole pass.
    /// </summary>
    void Test1()
    {
        int width = 100;
        int height = 100;

        int width_height_prod = width * height;
        float width_height_prod_invert = 1f / width_height_prod;
        float width_invert = 1f / width;

        for (int j = 0; j < count2; j++)
        {
            for (int i = 0; i < count; i++)
            {
                int _y = (int)(i * width_height_prod_invert);
                int _x = (int)(((i - (_y * width_height_prod))) * width_invert);
                int _z = (i - (_y * width_height_prod)) - (_x * width);
                // Adding into the field t keeps the computed values in use.
                t += _y + _x + _z;
            }
        }
    }

    void Test2()
    {
        int width = 100;
        int height = 100;

        int width_height_prod = width * height;
        float width_height_prod_invert = 1f / width_height_prod;
        float width_invert = 1f / width;

        for (int j = 0; j < count2; j++)
        {
            for (int i = 0; i < count; i++)
            {
                int _y = Mathf.FloorToInt(i * width_height_prod_invert);
                int _x = Mathf.FloorToInt(((i - (_y * width_height_prod))) * width_invert);
                int _z = (i - (_y * width_height_prod)) - (_x * width);
                t += _y + _x + _z;
            }
        }
    }

    void Test3()
    {
        int width = 100;
        int height = 100;

        int width_height_prod = width * height;
        float width_height_prod_invert = 1f / width_height_prod;
        float width_invert = 1f / width;

        for (int j = 0; j < count2; j++)
        {
            for (int i = 0; i < count; i++)
            {
                int _y = (i / width_height_prod);
                int _x = (i - (_y * width_height_prod)) / width;
                int _z = (i - (_y * width_height_prod)) - (_x * width);
                t += _y + _x + _z;
            }
        }
    }

    /// <summary>
    /// Round-trips 100 random unit vectors through 16-bit direction compression; each adds 1 - dot,
    /// which is 0 for an exact match, so the logged sum grows with total angular error.
    /// </summary>
    void Test4()
    {
        float err = 0f;
        for (int i = 0; i < 100; i++)
        {
            Vector3 vec = new Vector3(UnityEngine.Random.Range(-100f, 100f), UnityEngine.Random.Range(-100f, 100f), UnityEngine.Random.Range(-100f, 100f));
            vec = vec.normalized;
            Vector3 check = JALVIRIOCompression.DecompressDirectionVectorFromUInt16(JALVIRIOCompression.CompressDirectionVectorToUInt16(vec));
            err += 1f - Vector3.Dot(vec, check);
        }

        Debug.Log("Test4: " + err);
    }

    /// <summary>
    /// Round-trips 100 random positions within ±4000, ±2000, ±4000 through an 8-byte buffer at
    /// offset 0 and logs the summed distance between input and output.
    /// </summary>
    void Test5()
    {
        float err = 0f;
        byte[] arr = new byte[8];
        for (int i = 0; i < 100; i++)
        {
            Vector3 vec = new Vector3(UnityEngine.Random.Range(-4000f, 4000f), UnityEngine.Random.Range(-2000f, 2000f), UnityEngine.Random.Range(-4000f, 4000f));
            PTTRNet.CompressPosition(vec, ref arr, 0, true);
            bool was16a;
            Vector3 check = PTTRNet.DecompressPosition(arr, 0, out was16a);
            err += Vector3.Distance(vec, check);
        }
        Debug.Log("Test5: " + err);
    }

    /// <summary>
    /// Simulates a million games per strategy; sticking wins only when the first pick equals the
    /// prize door, about 1 time in 3.
    /// </summary>
    void MontyHall()
    {
        int _staystick = 0;
        for (int i = 0; i < 1000000; i++)
        {
            int _goal = UnityEngine.Random.Range(0, 3);
            int _myChoice = UnityEngine.Random.Range(0, 3);

            if (_myChoice == _goal)
            {
                //win train, dont chage
                _staystick += 1;
            }
        }

        int _change = 0;
        for (int i = 0; i < 1000000; i++)
        {
            int _goal2 = UnityEngine.Random.Range(0, 3);
            int _myChoice2 = UnityEngine.Random.Range(0, 3);

            // Once the host opens a losing door, switching wins exactly when the first pick was
            // wrong, about 2 times in 3.
            if (_myChoice2 != _goal2)
            {
                //win otehr, cuz we'll lose trains. we'll get 2/3 eventually
                _change += 1;
            }
        }

        // Prints each win count as a percentage with two decimals, e.g. 333,400 wins give 33.34%.
        Debug.Log("Stick First Pick: " + ((_staystick / 1000000f) * 100f).ToString("0.00") + "%, " + "Choose Other Door: " + ((_change / 1000000f) * 100f).ToString("0.00") + "%");
    }
}
