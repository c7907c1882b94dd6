/*
 * Launches a converter executable for a template and records a failure as an XML file of service
 * records. ConvertToBase64 wraps free text for the command line. ConvertPaths builds the argument
 * string and waits on the process under a time limit. GetConvertedFilePath makes a unique file
 * name inside a converted-files folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using NOMBA.Logging;
using System.Text;

internal sealed partial class ReportLauncher
{
	private static string ConvertToBase64(string text)
	{
		// UTF-8 followed by Base64 turns any text, spaces and quotes included, into letters,
		// digits, '+', '/' and '='.
		byte[] bytes = Encoding.UTF8.GetBytes(text);
		return Convert.ToBase64String(bytes);
	}

	private static void ConvertPaths(ReportOptions options)
	{
		try
		{
			// The wait limit is the configured hour interval, in seconds.
			int timeoutSeconds = ConfigDefaults.GetHourIntervalSeconds();
			string fileName = Path.Combine(options.GetSender(), AuditPaths.GetConverterFileName());
			string arguments = string.Format(ResourceStrings.GetString(884597746), new object[]
			{
				ConvertToBase64(options.GetTemplate().GetValue()),
				ConvertToBase64(options.GetSubject()),
				options.GetFooter(),
				options.GetGreeting(),
				options.GetHeader(),
				options.GetSignature(),
				options.GetDisclaimer(),
				options.GetBatchSize()
			});
			bool failed = false;
			global::Ellavan.Common.Services.Threading.WatchDog.StartProcessAndWait(fileName, arguments, timeoutSeconds, out failed);
			if (failed)
			{
				List<ServiceRecord> records = new List<ServiceRecord>();
				records.Add(new ServiceRecord
				{
					Message = string.Format(ResourceStrings.GetString(884597609), options.GetTemplate().GetValue()),
					Location = options.GetTemplate().GetValue(),
					Status = Status.Error
				});
				// The header value from options is used as the target path of the XML file.
				XmlFile.WriteXmlFile<List<ServiceRecord>>(options.GetHeader(), records);
			}
		}
		catch (Exception ex)
		{
			Trace.TraceError(ResourceStrings.GetString(884597404), new object[]
			{
				ex.ToString()
			});
		}
	}

	private static string GetConvertedFilePath(string folder, string name)
	{
		string directory = Path.Combine(folder, AuditPaths.GetConvertedFolderName());
		if (!Directory.Exists(directory))
		{
			Directory.CreateDirectory(directory);
		}

		// A new Guid in each name keeps repeated calls from colliding; the folder is created first
		// if it is missing.
		return Path.Combine(directory, string.Format(AuditPaths.GetConvertedFileNameFormat(), name, Guid.NewGuid().ToString(ResourceStrings.GetString(884597430))));
	}
}
