/*
 * Pairs a hull callback with its computed points; the worker queues it so ActivateCallbacks can
 * invoke it on the main thread.
 */
using System;
using TriangulationLibrary.Geometry.Topology;
using UnityEngine;

namespace SelraFen.TriangulationForUnity {

    public class ThreadingResult
    {
        public Action<Vector3[]> Callback;
        public Vector3[] Output;
        public ThreadingResult(Action<Vector3[]> callback, Vector3[] output)
        {
            Callback = callback;
            Output = output;
        }

    }
}
