/*
 * Null-checked helpers for arrays and lists: a null argument throws ArgumentNullException with no
 * parameter name, while an empty collection gives false or default.
 */
using System.Collections.Generic;

internal static class CollectionHelpers
{
	internal static bool HasElements<T>(T[] collection)
	{
		if (collection == null)
		{
			throw new System.ArgumentNullException();
		}

		return collection.Length > 0;
	}

	internal static bool HasEntries<T>(List<T> collection)
	{
		if (collection == null)
		{
			throw new System.ArgumentNullException();
		}

		return collection.Count > 0;
	}

	internal static T GetFirstOrDefault<T>(List<T> collection)
	{
		if (collection == null)
		{
			throw new System.ArgumentNullException();
		}

		if (collection.Count > 0)
		{
			return collection[0];
		}

		// An empty list yields default(T): null for reference types, zero for numbers.
		return default(T);
	}
}
