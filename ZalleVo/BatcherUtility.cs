/*
 * Lazily splits any sequence into consecutive read-only chunks of a fixed size, with a shorter
 * last chunk for leftover items; because it is an iterator, a bad size throws only when
 * enumeration starts.
 */
using System;
using System.Collections.Generic;

namespace ZalleVo
{
    public static class BatcherUtility
    {
        public static IEnumerable<IEnumerable<T>> Partition<T>(this IEnumerable<T> source, Int32 size)
        {
            if (size < 1)
                throw new ArgumentOutOfRangeException("size");

            T[] array = null;
            int count = 0;
            foreach (T item in source)
            {
                if (array == null)
                    array = new T[size];

                array[count] = item;
                count++;

                if (count == size)
                {
                    // Each chunk gets its own array, so dropping the reference here keeps later
                    // items out of the chunk already handed out.
                    yield return new System.Collections.ObjectModel.ReadOnlyCollection<T>(array);
                    array = null;
                    count = 0;
                }
            }

            if (array != null)
            {
                // Only a partial chunk reaches here; for example, 7 items with size 3 give chunks
                // of 3, 3 and 1.
                Array.Resize(ref array, count);
                yield return new System.Collections.ObjectModel.ReadOnlyCollection<T>(array);
            }
        }
    }
}
