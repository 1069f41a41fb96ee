// Stand-in for Unity's Collections package (Unity.Collections, .LowLevel.Unsafe): NativeArray over pinned managed memory and raw native allocations; written from the game's calls.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }
    public enum NativeArrayOptions { UninitializedMemory, ClearMemory }

    // Elements live in a pinned managed array, so pointers taken from it stay valid until Dispose.
    // Copies of the struct share the same memory, as in the engine; a sub-array is a view (offset, length).
    public partial struct NativeArray<T> : IDisposable where T : struct
    {
        internal T[] buffer;
        internal int offset;
        int length;

        /// <summary>
        /// Unity throws for Allocator.Invalid and None, frees Temp memory at the end of the frame
        /// and rejects element types that hold references. This stub ignores the allocator and the
        /// options, so UninitializedMemory still gives zeroed elements, and it accepts such types,
        /// leaving their array unpinned.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length));
            buffer = GC.AllocateArray<T>(length, pinned: !RuntimeHelpers.IsReferenceOrContainsReferences<T>());
            offset = 0;
            this.length = length;
        }

        public NativeArray(T[] array, Allocator allocator) : this(array.Length, allocator)
        {
            Array.Copy(array, buffer, array.Length);
        }

        NativeArray(T[] buffer, int offset, int length) { this.buffer = buffer; this.offset = offset; this.length = length; }

        public int Length => length;
        public bool IsCreated => buffer != null;

        public T this[int index]
        {
            get { Check(index); return buffer[offset + index]; }
            set { Check(index); buffer[offset + index] = value; }
        }

        void Check(int index)
        {
            if (buffer == null) throw new ObjectDisposedException("NativeArray");
            if ((uint)index >= (uint)length) throw new IndexOutOfRangeException("Index " + index + " is out of range of '" + length + "' Length.");
        }

        /// <summary>
        /// Only this copy drops the buffer: other copies and sub-arrays keep reading it. With
        /// Unity's safety checks those would throw ObjectDisposedException, and disposing a
        /// sub-array would itself throw.
        /// </summary>
        public void Dispose()
        {
            buffer = null;
            length = 0;
        }

        public T[] ToArray()
        {
            var result = new T[length];
            Array.Copy(buffer, offset, result, 0, length);
            return result;
        }

        public void CopyFrom(T[] array)
        {
            if (array.Length != length) throw new ArgumentException("source and destination length must be the same");
            Array.Copy(array, 0, buffer, offset, length);
        }

        public NativeArray<T> GetSubArray(int start, int length)
        {
            if (start < 0 || length < 0 || start + length > this.length) throw new ArgumentOutOfRangeException(nameof(start));
            return new NativeArray<T>(buffer, offset + start, length);
        }

        public static void Copy(NativeArray<T> src, NativeArray<T> dst, int length)
        {
            if (length > src.length || length > dst.length) throw new ArgumentOutOfRangeException(nameof(length));
            Array.Copy(src.buffer, src.offset, dst.buffer, dst.offset, length);
        }

        // For the other stand-ins (e.g. Mesh) that read or fill the elements.
        internal Span<T> AsSpan() => buffer == null ? Span<T>.Empty : new Span<T>(buffer, offset, length);
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe partial class UnsafeUtility
    {
        public static void* Malloc(long size, int alignment, Allocator allocator)
            => NativeMemory.AlignedAlloc((nuint)Math.Max(size, 1), (nuint)Math.Max(alignment, 1));
        public static void Free(void* memory, Allocator allocator) { if (memory != null) NativeMemory.AlignedFree(memory); }
        public static void MemCpy(void* destination, void* source, long size) => Buffer.MemoryCopy(source, destination, size, size);
        public static void MemClear(void* destination, long size) => NativeMemory.Clear(destination, (nuint)size);
    }

    public static unsafe partial class NativeArrayUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(this NativeArray<T> nativeArray) where T : struct
        {
            if (nativeArray.buffer == null) throw new ObjectDisposedException("NativeArray");
            if (nativeArray.buffer.Length == 0) return null;
            return System.Runtime.CompilerServices.Unsafe.AsPointer(ref nativeArray.buffer[nativeArray.offset]);
        }

        public static void* GetUnsafeReadOnlyPtr<T>(this NativeArray<T> nativeArray) where T : struct => GetUnsafePtr(nativeArray);
    }
}

namespace Unity.Mathematics
{
    public partial struct half
    {
        public ushort value;
        public half(float v) { value = BitConverter.HalfToUInt16Bits((Half)v); }
        public static explicit operator half(int v) => new half(v);
        public static explicit operator half(float v) => new half(v);
        public static implicit operator float(half h) => (float)BitConverter.UInt16BitsToHalf(h.value);
    }

    public partial struct half2
    {
        public half x, y;
        public half2(UnityEngine.Vector2 v) { x = new half(v.x); y = new half(v.y); }
    }
}

namespace Unity.Jobs
{
    // Placeholder: the game imports the namespace but schedules no jobs.
    public interface IJob { void Execute(); }
}
