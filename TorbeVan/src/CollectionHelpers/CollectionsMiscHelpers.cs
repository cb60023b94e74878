/*
 * Splits a sequence into consecutive lists of at most sublistLength items, in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace TorbeVan.CollectionHelpers
{
    public static class CollectionsMiscHelpers
    {
        public static List<List<T>> SplitToSublists<T>( IEnumerable<T> source, int sublistLength = 50)
        {
            // Index / sublistLength picks the group: 120 items at 50 give sublists of 50, 50 and
            // 20.
            return source.Select((x, i) => new { Index = i, Value = x }).
                GroupBy(x => x.Index / sublistLength).
                Select(x => x.Select(v => v.Value).ToList()).ToList();
        }
    }
}
