using System;
using System.Collections.Generic;

namespace AppConfigurator
{
    /// <summary>
    /// ForEach over a sequence (Castle.Core 5 made its own one internal).
    /// </summary>
    internal static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}
