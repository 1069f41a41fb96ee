/*
 * Extension that lets any IDisposable be wrapped as value.Share(allocator), passing both arguments
 * to the SharedDisposable constructor.
 */
using SolbeDex.NativeCollections;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

public static class IDisposableExtensions
{
    public static SharedDisposable<TDisposable> Share<TDisposable>(
        this TDisposable disposable,
        Allocator allocator
    )
        where TDisposable : System.IDisposable
    {
        return new SharedDisposable<TDisposable>(disposable, allocator);
    }
}
