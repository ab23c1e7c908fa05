// Stand-in for DevExpress (utilities and collection extensions), written from this program's calls.
using System;
using System.Collections.Generic;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
}

namespace DevExpress.Xpf.Editors.Helpers
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}

namespace DevExpress.Xpf.Ribbon.Customization
{
    public static class CollectionExtensions
    {
        /// <summary>Adds the items one by one, in order.</summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
