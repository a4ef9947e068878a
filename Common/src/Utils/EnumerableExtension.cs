/*
 * Adds pass-through iteration and all/any style checks over sequences.
 */
using System;
using System.Collections.Generic;

namespace Common.Utils
{
	public static class EnumerableExtension
	{
		/// <summary>
		/// Runs lazily: action runs for each item only as the returned sequence is enumerated, so
		/// discarding the result runs nothing.
		/// </summary>
		public static IEnumerable<TSource> ForEach<TSource>(this IEnumerable<TSource> source, Action<TSource> action)
		{
			foreach (TSource obj in source)
			{
				action(obj);
				yield return obj;
			}
		}

		public static IEnumerable<TSource> ForEach2<TSource>(this IList<TSource> source, Action<TSource> action)
		{
			foreach (TSource obj in source)
			{
				action(obj);

				yield return obj;
			}
		}

		/// <summary>
		/// Walks the whole sequence even after a false, though func is no longer called once the
		/// result is false. An empty sequence gives true, and Or below works the same way with
		/// false.
		/// </summary>
		public static bool And<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> func)
		{
			bool result = true;

			foreach (TSource source2 in source)
			{
				result = (result && func(source2));
			}

			return result;
		}

		public static bool Or<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> func)
		{
			bool result = false;

			foreach (TSource source2 in source)
			{
				result = (result || func(source2));
			}

			return result;
		}
	}
}
