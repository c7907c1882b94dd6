/*
 * Loads a text file of section=name lines once, at construction, into a case-insensitive two-level
 * lookup, and answers whether a given section and name pair was listed. Any listed name counts as
 * enabled, since every entry is stored as true. Problems in the file are reported through Trace
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

public sealed class FeatureFlagReader
{
	private readonly IDictionary<string, IDictionary<string, bool>> features = null;

	public FeatureFlagReader(string path)
	{
		this.features = FeatureFlagReader.Load(path);
	}

	public static string GetDefaultName()
	{
		return ResourceStrings.GetString(884591001);
	}

	private static IDictionary<string, IDictionary<string, bool>> Load(string path)
	{
		Dictionary<string, IDictionary<string, bool>> result = new Dictionary<string, IDictionary<string, bool>>(StringComparer.OrdinalIgnoreCase);
		// A missing file yields an empty lookup, so IsEnabled then returns false for every pair.
		if (!File.Exists(path))
		{
			Trace.TraceError(string.Format(ResourceStrings.GetString(884591033), path));
			return result;
		}
		using (StreamReader reader = new StreamReader(path))
		{
			while (!reader.EndOfStream)
			{
				string line = reader.ReadLine();
				if (line == null || line.Trim().StartsWith(ResourceStrings.GetString(884600921)))
				{
					continue;
				}
				// Exactly one '=' is required: "a=b=c" gives three parts and a blank line gives
				// one, and both are reported and skipped.
				string[] parts = line.Split(new char[] { '=' });
				if (parts.Length != 2)
				{
					Trace.TraceError(string.Format(ResourceStrings.GetString(884591078), path, line));
					continue;
				}
				string section = parts[0].Trim();
				string name = parts[1].Trim();
				IDictionary<string, bool> names = null;
				if (!result.TryGetValue(section, out names))
				{
					names = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
					result.Add(section, names);
				}
				else
				{
					Trace.TraceInformation(string.Format(ResourceStrings.GetString(884590888), name, section, path));
				}
				// A repeated pair keeps its first entry and only raises a warning.
				if (!names.ContainsKey(name))
				{
					names.Add(name, true);
				}
				else
				{
					string message = string.Format(ResourceStrings.GetString(884590953), section, name, path);
					Trace.TraceWarning(message);
				}
			}
		}
		return result;
	}

	public bool IsEnabled(string section, string name)
	{
		IDictionary<string, bool> names = null;
		bool found = this.features.TryGetValue(section, out names);
		if (found)
		{
			// The stored bool is never read; presence of the name alone decides the result.
			found = names.ContainsKey(name);
		}
		return found;
	}
}
