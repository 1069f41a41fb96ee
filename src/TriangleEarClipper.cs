/*
 * Triangulates a simple 2D polygon, given as an ordered vertex loop, by ear clipping and returns
 * vertex indices, three per triangle. Triangulate keeps a list of the remaining indices and walks
 * consecutive triples, accepting a triple when its corner passes the Sign orientation test and
 * IntersectsTriangle2 finds no other remaining vertex inside it. Each accepted ear drops its
 * middle vertex, until three remain.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TriangleEarClipper {
    /// <summary>
    /// intersectionFound is only ever set to true here, when a candidate ear contains another
    /// vertex, so callers must reset it first. Fewer than three points give an empty array; exactly
    /// three skip the loop.
    /// </summary>
    public static int[] Triangulate(Vector2[] points, ref bool intersectionFound)
    {
        int pCount = points.Length;
        List<int> indiceList = new List<int>();
        for(int i=0;i<pCount;i++){
            indiceList.Add(i);
        }
        int currentVCount = indiceList.Count;

        List<int> tris = new List<int>();
        if(pCount<3)
            return tris.ToArray();

        // Counts passes that clip no ear and is reset on every clip, so after about a hundred
        // fruitless passes the loop stops and only the first three remaining indices are emitted.
        int loopBreak = 100;
        while(currentVCount>3){
            for (int i = 0; i < currentVCount; i++) {
                int A = indiceList [i];
                int B;
                if (i>=currentVCount-1){
                    B = indiceList [0];
                } else {
                    B = indiceList [i + 1];
                }
                int C;
                if (i>=currentVCount-2) {
                    C = indiceList [i+2-currentVCount];
                } else {
                    C = indiceList [i + 2];
                }
                Vector2 p1 = points [B];
                Vector2 p2 = points [A];
                Vector2 p3 = points [C];
                float d1 = Vector2.Distance(p1, p2);
                float d2 = Vector2.Distance(p2, p3);
                float d3 = Vector2.Distance(p3, p1);
                // The Acos term lies between 0 and 180 degrees, so this test comes down to the
                // sign of Sign(A, B, C): the triple is tried when that orientation is not
                // negative.
                if (!((Mathf.Acos((Mathf.Pow(d2, 2)-Mathf.Pow(d1, 2)-Mathf.Pow(d3, 2))/(2*d1*d3))*(180.0f/Mathf.PI))*Mathf.Sign(Sign(points[A], points[B], points[C])) < 0)){
                    bool isEarTip = true;
                    for (int j = 0; j < currentVCount; j++) {
                        int target = indiceList [j];
                        if (target != A && target != B && target != C && IntersectsTriangle2 (points [A], points [B], points [C], points [target])) {
                            intersectionFound = true;
                            isEarTip = false;
                            break;
                        }
                    }
                    if (isEarTip){
                        tris.Add (A);
                        tris.Add (B);
                        tris.Add (C);
                        // Removing the middle vertex B cuts off the ear, and A is then followed
                        // directly by C.
                        indiceList.Remove (B);
                        loopBreak = 100;
                        currentVCount = indiceList.Count;
                        i--;
                        break;
                    }
                }
            }
            loopBreak--;
            if(loopBreak < 0){
                break;
            }
        }
        tris.Add(indiceList[0]);
        tris.Add(indiceList[1]);
        tris.Add(indiceList[2]);
        // Reversing the whole list flips every triangle's winding as well as the triangle order.
        tris.Reverse();
        return tris.ToArray();
    }
    static bool IntersectsTriangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P)
    {
        bool b1, b2, b3;

        b1 = Sign(P, A, B) < 0.0f;
        b2 = Sign(P, B, C) < 0.0f;
        b3 = Sign(P, C, A) < 0.0f;

        return ((b1 == b2) && (b2 == b3));
    }

    static float Sign (Vector2 p1, Vector2 p2, Vector2 p3)
    {
        return (p1.x - p3.x) * (p2.y - p3.y) - (p2.x - p3.x) * (p1.y - p3.y);
    }

    static bool IntersectsTriangle2(Vector2 A, Vector2 B, Vector2 C, Vector2 P) {
        var s1 = (A.x - P.x) * (B.y - P.y) - (B.x - P.x) * (A.y - P.y);
        var s2 = (B.x - P.x) * (C.y - P.y) - (C.x - P.x) * (B.y - P.y);
        var s3 = (C.x - P.x)*(A.y - P.y) - (A.x - P.x)*(C.y - P.y);
        // P counts as inside when all three edge cross products share a sign; Sign(float) maps
        // each nonzero value to 1 or -1.
        return Sign(s1) == Sign(s2) && Sign(s2) == Sign(s3);
    }

    static int Sign(float n)
    {
        return (int)(Mathf.Abs(n) / n);
    }
}
