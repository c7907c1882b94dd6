using System.Collections.Generic;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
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

	internal static bool HasEntries<T>(List<T> collect)
	{
		if (collect == null)
		{
			throw new System.ArgumentNullException();
		}

		return collect.Count > 0;
	}

	internal static T GetFirstOrDefault<T>(List<T> collect)
	{
		if (collect == null)
		{
			throw new System.ArgumentNullException();
		}

		if (collect.Count > 0)
		{
			return collect[0];
		}

		return default(T);
	}
}
