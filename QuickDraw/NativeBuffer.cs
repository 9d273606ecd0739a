/*
 * Grows a contiguous block of unmanaged memory that holds T values, tracked by a start pointer and
 * a one-past-the-end pointer whose difference is Count. Appends reserve room through
 * EnsureExtraSpace, which doubles the capacity and moves the data to a new block when needed, so
 * pointers and NativeArray views taken earlier refer to freed memory after any growth. Clear only
 * rewinds the end pointer, and Dispose must be called to release the block.
 */
using UnityEngine;
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace QuickDraw
{
    internal class NativeBuffer<T> where T : unmanaged
    {
        unsafe T* first;
        internal unsafe T* firstFree;

        /// <summary>
        /// Capacity is counted in elements, not bytes; the constructor allocates this many up
        /// front.
        /// </summary>
        private int internalCapacity = 1024;

        private const int ALIGNMENT = 4;
        private const int MinCapacity = 4;
        private const uint MaxCapacity = int.MaxValue;

        public unsafe NativeBuffer()
        {
            first = (T*)UnsafeUtility.Malloc(internalCapacity * sizeof(T), ALIGNMENT, Allocator.Persistent);
            firstFree = first;
        }

        /// <summary>
        /// The setter moves the end pointer without checking capacity, so the value must stay
        /// within the allocated elements.
        /// </summary>
        public unsafe int Count { get { return (int)(firstFree - first); } set { firstFree = first + value; } }

        public unsafe void Append(in T value)
        {
            EnsureExtraSpace(1);
            *firstFree++ = value;
        }

        /// <summary>
        /// Returns a pointer to one uninitialized slot that the caller fills in place.
        /// </summary>
        public unsafe T* Append()
        {
            EnsureExtraSpace(1);
            return firstFree++;
        }

        public unsafe T* Append(int count)
        {
            EnsureExtraSpace(count);
            T* result = firstFree;
            firstFree += count;
            return result;
        }

        public unsafe void Clear()
        {
            firstFree = first;
        }

        /// <summary>
        /// Wraps the live elements without copying; Allocator.None means the array neither owns nor
        /// frees the memory.
        /// </summary>
        public unsafe NativeArray<T> AsNativeArray()
        {
            return NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(first, Count, Allocator.None);
        }

        public unsafe NativeArray<T> Slice(int start, int length)
        {
            return NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(first + start, length, Allocator.None);
        }

        public void EnsureExtraSpace(int extraSpace)
        {
            var reqCapacity = Count + extraSpace;
            if (internalCapacity < reqCapacity)
            {
                EnsureCapacity(reqCapacity);
            }
        }

        void EnsureCapacity(int capacity)
        {
            if (internalCapacity >= capacity)
                return;

            // With capacity 1024, a requirement of 1025 gives 2048 and a requirement of 5000 gives
            // 5000; at 2^30 the doubling overflows int, and the uint comparison caps the result at
            // int.MaxValue.
            var newCapacity = internalCapacity == 0 ? MinCapacity : internalCapacity * 2;
            if ((uint)newCapacity > MaxCapacity) newCapacity = int.MaxValue;
            if (newCapacity < capacity)
                newCapacity = capacity;
            Allocate(newCapacity);
        }

        unsafe void Allocate(int capacity)
        {
            internalCapacity = capacity;

            var first = (T*)UnsafeUtility.Malloc(capacity * sizeof(T), ALIGNMENT, Allocator.Persistent);

            // The old data is copied before the old block is freed.
            if (Count > 0)
            {
                UnsafeUtility.MemCpy(first, this.first, Count * sizeof(T));
            }

            UnsafeUtility.Free(this.first, Allocator.Persistent);

            // This is only pointer arithmetic on the old addresses; it keeps the element count so
            // firstFree can be rebuilt relative to the new block.
            var size = this.firstFree - this.first;

            this.first = first;
            this.firstFree = first + size;
        }

        public unsafe void Dispose()
        {
            UnsafeUtility.Free(this.first, Allocator.Persistent);
        }
    }
}
