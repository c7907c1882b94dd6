using System;
using System.Collections;
using System.Collections.Generic;

internal static class Iterators
{
    // The values ResourceStrings mixes into its key: eight xorshift32 steps from Seed. Shaped like a compiler-made
    // iterator: built with state -2 (not started); GetEnumerator on the creating thread starts this instance
    // (state 0), elsewhere a copy.
    internal sealed class TransformingIterator : IEnumerable<int>, IEnumerator<int>
    {
        private const int Count = 8;
        private readonly int initialThreadId;
        private int state;
        private int current;
        private int index;
        private uint value;

        public TransformingIterator(int state)
        {
            this.state = state;
            initialThreadId = Environment.CurrentManagedThreadId;
        }

        public int Seed { get; set; }

        public IEnumerator<int> GetEnumerator()
        {
            TransformingIterator iterator = this;
            if (state != -2 || initialThreadId != Environment.CurrentManagedThreadId)
            {
                iterator = new TransformingIterator(0) { Seed = Seed };
            }
            iterator.state = 0;
            return iterator;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public bool MoveNext()
        {
            if (state == 0)
            {
                value = (uint)Seed | 1u;
                index = 0;
                state = 1;
            }
            if (state != 1 || index == Count)
            {
                state = -1;
                return false;
            }
            value ^= value << 13;
            value ^= value >> 17;
            value ^= value << 5;
            current = (int)value;
            index++;
            return true;
        }

        public int Current => current;

        object IEnumerator.Current => current;

        public void Reset() => throw new NotSupportedException();

        public void Dispose() => state = -1;
    }
}
