// Replacement for DisruptorUnity3d's RingBuffer<T> (DisruptorUnity3d): a lock-free ring buffer for one producer thread and one consumer thread.
using System;
using System.Threading;

namespace DisruptorUnity3d
{
    public class RingBuffer<T>
    {
        private readonly T[] entries;
        private readonly int mask;

        // Count of items taken, written only by the consumer; count of items put, written only by
        // the producer. Each side reads the other's with Volatile.Read, so an item's slot is
        // written before tail is published and read before head is published.
        private long head;
        private long tail;

        // The capacity is rounded up to a power of two, as in the library.
        public RingBuffer(int capacity)
        {
            if (capacity < 1)
            {
                throw new ArgumentOutOfRangeException("capacity");
            }
            int size = 1;
            while (size < capacity)
            {
                size <<= 1;
            }
            entries = new T[size];
            mask = size - 1;
        }

        // As in the library, waits while the buffer is full until the consumer takes an item.
        public void Enqueue(T item)
        {
            long next = Volatile.Read(ref tail);
            SpinWait spin = new SpinWait();
            while (next - Volatile.Read(ref head) >= entries.Length)
            {
                spin.SpinOnce();
            }
            entries[next & mask] = item;
            Volatile.Write(ref tail, next + 1);
        }

        public bool TryDequeue(out T obj)
        {
            long next = Volatile.Read(ref head);
            if (next >= Volatile.Read(ref tail))
            {
                obj = default(T);
                return false;
            }
            long slot = next & mask;
            obj = entries[slot];
            entries[slot] = default(T);
            Volatile.Write(ref head, next + 1);
            return true;
        }
    }
}
