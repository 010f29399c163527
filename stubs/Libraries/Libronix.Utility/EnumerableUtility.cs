// Stand-in for Libronix.Utility: the enumerable extensions its callers use (nothing that .NET 10 already has).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Libronix.Utility
{
	public static class EnumerableUtility
	{
		public static ReadOnlyCollection<T> ToReadOnlyCollection<T>(this IEnumerable<T> items) => items.ToList().AsReadOnly();

		public static ReadOnlyCollection<T> CreateReadOnlyCollection<T>(this T[] items) => Array.AsReadOnly(items);

		public static IReadOnlyList<T> AsReadOnlyList<T>(this List<T> items) => items.AsReadOnly();

		public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> items) => items ?? Enumerable.Empty<T>();

		public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> items)
			where T : class => items.Where(x => x != null);

		public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> items)
			where T : struct => items.Where(x => x.HasValue).Select(x => x.Value);

		public static ReadOnlyCollection<T> NullIfEmpty<T>(this ReadOnlyCollection<T> items) => items == null || items.Count == 0 ? null : items;

		public static IEnumerable<ReadOnlyCollection<T>> EnumerateBatches<T>(this IEnumerable<T> items, int batchSize) =>
			items.Chunk(batchSize).Select(x => Array.AsReadOnly(x));

		public static IEnumerable<(T1 First, T2 Second)> ZipTruncate<T1, T2>(this IEnumerable<T1> first, IEnumerable<T2> second) => first.Zip(second, (x, y) => (x, y));

		/// <summary>
		/// Groups each run of consecutive items that have the same key.
		/// </summary>
		public static IEnumerable<IGrouping<TKey, T>> GroupConsecutiveBy<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keySelector)
		{
			var comparer = EqualityComparer<TKey>.Default;
			Grouping<TKey, T> group = null;
			foreach (var item in items)
			{
				var key = keySelector(item);
				if (group == null || !comparer.Equals(group.Key, key))
				{
					if (group != null)
						yield return group;
					group = new Grouping<TKey, T>(key);
				}
				group.Add(item);
			}
			if (group != null)
				yield return group;
		}

		private sealed class Grouping<TKey, T> : List<T>, IGrouping<TKey, T>
		{
			public Grouping(TKey key) => Key = key;

			public TKey Key { get; }
		}
	}
}
