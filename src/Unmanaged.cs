/*
 * Thin wrappers over UnsafeUtility for Persistent unmanaged allocation, copying and clearing, plus
 * process-wide byte counters. New and both NewAndInit overloads add the requested size to the
 * counters, and Free subtracts whatever size the caller passes. UnmanagedBytesAllocated therefore
 * stays accurate only when Free receives the size used at allocation. Interlocked updates keep the
 * sums consistent when several threads allocate.
 */
using System.Threading;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using Unity.Collections;

internal static unsafe class Unmanaged
{
    /// <summary>
    /// The lifetime totals only grow; UnmanagedBytesAllocated is their running difference.
    /// </summary>
    public static long UnmanagedBytesAllocatedLifetime;
    public static long UnmanagedBytesDeallocatedLifetime;
    public static long UnmanagedBytesAllocated;

    public static void CopyMemory(void* dest, void* src, ulong count)
    {
        UnsafeUtility.MemCpy(dest, src, (long)count);
    }

    public static void ClearMemory(void* dest, long count)
    {
        UnsafeUtility.MemClear(dest, count);
    }

    public static void* New(int elementCount, int tSize, int alignment = 4)
    {
        // The size is computed in int, so elementCount times tSize must fit in an int.
        int elementsTotalSize = tSize * elementCount;
        Interlocked.Add(ref UnmanagedBytesAllocatedLifetime, elementsTotalSize);
        Interlocked.Add(ref UnmanagedBytesAllocated, elementsTotalSize);
        return UnsafeUtility.Malloc(elementsTotalSize, alignment, Allocator.Persistent);
    }

    public static void* NewAndInit(int elementCount, int tSize, int alignment = 4)
    {
        int elementsTotalSize = tSize * elementCount;
        byte* byteString = (byte*)UnsafeUtility.Malloc(elementsTotalSize, alignment, Allocator.Persistent);

        // Zeroes the block byte by byte, so all of it reads as zero when returned.
        for (int c = 0; c < elementsTotalSize; c++)
            byteString[c] = 0;

        Interlocked.Add(ref UnmanagedBytesAllocatedLifetime, elementsTotalSize);
        Interlocked.Add(ref UnmanagedBytesAllocated, elementsTotalSize);
        return byteString;
    }

    public static void* NewAndInit(int elementCount, int tSize, int clearStart, int alignment = 4)
    {
        int elementsTotalSize = tSize * elementCount;
        byte* byteString = (byte*)UnsafeUtility.Malloc(elementsTotalSize, alignment, Allocator.Persistent);

        // clearStart is a byte offset: with 4 elements of 8 bytes and clearStart 16, bytes 16 to
        // 31 are zeroed and bytes 0 to 15 keep whatever Malloc returned.
        for (int c = clearStart; c < elementsTotalSize; c++)
            byteString[c] = 0;

        Interlocked.Add(ref UnmanagedBytesAllocatedLifetime, elementsTotalSize);
        Interlocked.Add(ref UnmanagedBytesAllocated, elementsTotalSize);
        return byteString;
    }

    public static void Free(void* pointerToUnmanagedMemory, int numBytes)
    {
        UnsafeUtility.Free(pointerToUnmanagedMemory, Allocator.Persistent);
        Interlocked.Add(ref UnmanagedBytesDeallocatedLifetime, numBytes);
        Interlocked.Add(ref UnmanagedBytesAllocated, -numBytes);
    }

    public static NativeArray<T> CopyData<T>(T[] array, int offset,int count, Allocator allocator) where T : unmanaged
    {
        // Uninitialized memory is enough here because MemCpy overwrites all count elements; the
        // caller owns the returned array and must dispose it.
        var nativeArray = new NativeArray<T>(count, allocator, NativeArrayOptions.UninitializedMemory);
        // MemCpy does not bounds-check offset or count, so offset + count must stay within array.
        fixed (T* pArray = array)
            UnsafeUtility.MemCpy(nativeArray.GetUnsafePtr(), pArray + offset, sizeof(T) * count);
        return nativeArray;
    }

    public static void CopyDataTo<T>(NativeArray<T> nativeArray, T[] array, int offset,int count) where T : unmanaged
    {
        // Copies count elements from array, starting at offset, into the start of nativeArray.
        fixed (T* pArray = array)
            UnsafeUtility.MemCpy(nativeArray.GetUnsafePtr(), pArray + offset, sizeof(T) * count);
    }
}
