/*
 * Splits a sequence lazily into read-only chunks of size items, with the last chunk holding the
 * remainder. Example: five items with size 2 give [a, b], [c, d], [e].
 */
using System.Collections.Generic;
namespace ZalleVo.Generics
{
    internal static class EnumerableExtenders
    {
        public static IEnumerable<IEnumerable<T>> Partition<T>(this IEnumerable<T> source, int size)
        {
            T[] array = null;
            int count = 0;
            foreach (T item in source)
            {
                if (array == null)
                {
                    // A fresh array for each chunk stops chunks already handed out from being
                    // overwritten.
                    array = new T[size];
                }
                array[count] = item;
                count++;
                if (count == size)
                {
                    yield return new System.Collections.ObjectModel.ReadOnlyCollection<T>(array);
                    array = null;
                    count = 0;
                }
            }
            if (array != null)
            {
                System.Array.Resize(ref array, count);
                yield return new System.Collections.ObjectModel.ReadOnlyCollection<T>(array);
            }
        }
    }

}
