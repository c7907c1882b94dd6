/*
 * Small text file helpers that trace errors instead of throwing. AppendLine appends one line,
 * opening and closing the file on each call. ReadLines returns trimmed, non-empty lines that do
 * not begin with a resource-string prefix.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

public sealed class TextFileHelper
{
	public static void AppendLine(string fileName, string message)
	{
		try
		{
			using (StreamWriter writer = new StreamWriter(fileName, true, ActiveDirectoryHelper.WriteEncoding))
			{
				writer.WriteLine(message);
			}
		}
		catch (Exception ex)
		{
			// A failed write is traced with the file, message and error, and the caller is not
			// told.
			Trace.TraceError(ResourceStrings.GetString(884593078), new object[]
			{
				fileName,
				message,
				ex.Message,
				ex.StackTrace
			});
		}
	}

	/// <summary>
	/// Дочитывает все неучтенные строки из файла
	/// </summary>
	/// <param name="path">Путь к файлу</param>
	public static List<string> ReadLines(string path)
	{
		List<string> output = new List<string>();

		try
		{
			// A missing file yields an empty list, not an error.
			if (!File.Exists(path))
			{
				Trace.TraceInformation(ResourceStrings.GetString(884593142));
				return output;
			}

			Trace.TraceInformation(ResourceStrings.GetString(884592929), path);
			using (StreamReader streamReader = new StreamReader(path))
			{
				while (!streamReader.EndOfStream)
				{
					string line = streamReader.ReadLine().Trim();
					// Lines are trimmed before the checks, so whitespace-only lines count as empty
					// and an indented prefix still matches.
					bool nonTrivialString = (line != string.Empty) && !line.StartsWith(ResourceStrings.GetString(884600921));

					if (nonTrivialString)
					{
						output.Add(line);
					}
				}
			}

		}
		catch (Exception ex)
		{
			// After a read error, the lines gathered so far are still returned.
			Trace.TraceWarning(ResourceStrings.GetString(884592965), path, ex.Message);
		}

		return output;
	}
}
