/*
 * Keeps a binary min-heap of LevelGenBHInt items in an unmanaged array, so Peek and Remove give
 * the lowest priority first. Add writes at the end and sifts up, and Remove moves the last item to
 * the root and sifts down, both through the index maths in Parent, Child1 and Child2. The
 * constructor allocates the array, the Capacity setter grows it by doubling, and Dispose or the
 * finalizer must release it.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using UnityEngine;

[StructLayout(LayoutKind.Sequential)]
public class BinaryHeapLevelGen : IDisposable
{
    public const int Default_Size = 4096;

    private unsafe LevelGenBHInt* data;

    private bool hasData = false;
    private int count;
    public int Count => count;

    private bool sorted;

    public unsafe int Capacity
    {
        get => capacity;
        set
        {
            int oldCapacity = capacity;
            // Capacity never drops below count, so a shrink cannot cut off live items; the new
            // block is filled from the old one up to the smaller size, then the old block is freed
            // by its old byte size.
            capacity = Math.Max(value, this.count);

            if (capacity != oldCapacity)
            {
                UnityEngine.Debug.Log("BinaryHeapLevelGen resizing data from " + oldCapacity + " to " + capacity);

                int elementSize = sizeof(LevelGenBHInt);

                void* newData = Unmanaged.NewAndInit(capacity, elementSize, 4);
                Unmanaged.CopyMemory(newData, data, (ulong)(Math.Min(oldCapacity, capacity) * elementSize));

                Unmanaged.Free(data, oldCapacity * elementSize);

                data = (LevelGenBHInt*)newData;
            }
        }
    }

    private int capacity = Default_Size;

    public BinaryHeapLevelGen()
    {
        Init();
    }

    public unsafe LevelGenBHInt Peek() 
    {
        return data[0];
    }

    public unsafe void Init()
    {
        hasData = true;

        data = (LevelGenBHInt*)Unmanaged.NewAndInit(capacity, sizeof(LevelGenBHInt), 4);
    }

    public unsafe void Clear()
    {
        count = 0;
        // Zeroes the whole block but keeps its size.
        Unmanaged.ClearMemory(data, sizeof(LevelGenBHInt) * capacity);
    }

    public unsafe void Add(LevelGenBHInt item) // O(log(count)) operation;
    {
        // Doubles when full, e.g. the 4097th add grows 4096 slots to 8192.
        if (count == capacity)
        {
            Capacity *= 2;
        }

        // The item goes in at index count and UpHeap reads it from there, so count is raised only
        // after the sift.
        data[count] = item;
        UpHeap();
        count++;
    }

    public unsafe LevelGenBHInt Remove() // O(log(count)) operation;
    {
        // An empty heap returns a default item instead of throwing.
        if (count == 0) return new LevelGenBHInt();

        LevelGenBHInt top = data[0];
        count--;
        // The last item fills the hole at the root and its old slot is reset before DownHeap
        // restores order.
        data[0] = data[count];
        data[count].Reset();
        DownHeap();
        return top;
    }

    private unsafe void UpHeap()
    {
        sorted = false;

        int pos = count;
        LevelGenBHInt i = data[pos];
        int pPos = Parent(pos);

        // Parent(0) is -1 because the right shift keeps the sign, which ends the climb at the
        // root; e.g. Parent(5) = 2. Equal priorities stop the climb.
        while (pPos > -1 && i.priority - data[pPos].priority < 0)
        {
            data[pos] = data[pPos];
            pos = pPos;
            pPos = Parent(pos);
        }

        data[pos] = i;
    }

    private unsafe void DownHeap()
    {
        sorted = false;

        int i = 0;
        int childa;

        LevelGenBHInt iItem = data[0];

        while (true)
        {
            int childb1 = Child1(i);

            if (childb1 >= count) break;

            int childb2 = Child2(i);

            if (childb2 >= count)
            {
                childa = childb1;
            }
            else
            {
                // Picks the smaller child, and on a tie the second; e.g. the children of 2 are 5
                // and 6.
                childa = data[childb1].priority - data[childb2].priority < 0 ? childb1 : childb2;
            }

            // The item sinks only while it is strictly larger than its smaller child.
            if (iItem.priority - data[childa].priority > 0)
            {
                data[i] = data[childa];
                i = childa;
            }
            else
            {
                break;
            }
        }

        data[i] = iItem;
    }

    static int Parent(int index)
    {
        return (index - 1) >> 1;
    }

    static int Child1(int index)
    {
        return (index << 1) + 1;
    }

    static int Child2(int index)
    {
        return (index << 1) + 2;
    }

    #region IDisposable Support
    private bool disposedValue = false;

    protected virtual unsafe void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (hasData)
            {
                Unmanaged.Free(data, sizeof(LevelGenBHInt) * capacity);
                hasData = false;
            }

            disposedValue = true;
        }
    }

    ~BinaryHeapLevelGen()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion
}
