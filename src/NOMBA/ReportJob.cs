/*
 * Runs one external report process for a host and signals a shared ManualResetEvent when done. The
 * constructor resolves the host to an IP address and fixes the log index path. Run writes a
 * parameter document to a temp file and a log index naming the output file. It then starts a
 * helper executable from the application's folder with the temp file as argument and waits for it
 * under a time limit. Errors are traced, never thrown, and the done event is set in every case.
 */
using EllaVanLib;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

internal sealed class ReportJob
{
	private string m_IPAddress;

	private string m_computerName;

	private AppSettings m_settings;

	private ManualResetEvent m_doneEvent = null;

	private string m_filePath = string.Empty;

	private string m_powerShellScriptPath = string.Empty;

	public ReportJob(string hostName, AppSettings settings, ManualResetEvent manualResetEvent, string powerShellScriptPath)
	{
		m_settings = settings;
		m_computerName = hostName;
		string ipAddress = string.Empty;
		// When resolution fails, the host name itself is used wherever the IP address is needed.
		if (AD_Utils.ResolveIP(hostName, out ipAddress))
		{
			m_IPAddress = ipAddress;
		}
		else
		{
			m_IPAddress = hostName;
		}

		m_doneEvent = manualResetEvent;

		// A fresh AuditContext is created only to derive the index path for this host.
		m_filePath = new AuditContext(m_settings).GetLogIndexPath(m_computerName, false);
		m_powerShellScriptPath = powerShellScriptPath;
	}

	public string GetReportPath()
	{
		return m_filePath;
	}

	/// <summary>
	/// The object argument is not read.
	/// </summary>
	internal void Run(object objectData)
	{
		Trace.TraceInformation(ResourceStrings.GetString(884597814) + m_IPAddress);
		string tempFilePath = Path.GetTempFileName();

		// The output file name is built from the host name, a resource tag and the current time,
		// and is placed inside the host folder.
		string pathForSaveFiles = Path.Combine(new AuditContext(m_settings).GetHostFolder(m_computerName, false), FileTimeUtils.FormatRecord(m_computerName, ResourceStrings.GetString(884597839), 1u, DateTime.Now, 1u, DateTime.Now));

		try
		{
			try
			{
				ReportDocument document = new ReportDocument();
				document.SetParameter(ResourceStrings.GetString(884597863), ResourceStrings.GetString(884597884), ResourceStrings.GetString(884599689), m_IPAddress);
				document.SetParameter(ResourceStrings.GetString(884597863), ResourceStrings.GetString(884599700), ResourceStrings.GetString(884599711), m_settings.GetScopeSettings().ContainerId.ToString(ResourceStrings.GetString(884597700)));
				document.SetParameter(ResourceStrings.GetString(884597863), ResourceStrings.GetString(884599700), ResourceStrings.GetString(884599729), m_settings.GetScopeSettings().Id.ToString(ResourceStrings.GetString(884597700)));
				document.SetParameter(ResourceStrings.GetString(884599743), ResourceStrings.GetString(884599765), ResourceStrings.GetString(884599780), pathForSaveFiles);

				// The index lists the output file by name plus a second, resource-named entry. It
				// is closed here, before its path goes into the document and before the child
				// process starts.
				LogIndexWriter archive = new LogIndexWriter(m_filePath);
				archive.AddFile(Path.GetFileName(pathForSaveFiles), false);
				archive.AddFile(ResourceStrings.GetString(884598128), true);
				archive.Close();

				document.SetParameter(ResourceStrings.GetString(884599743), ResourceStrings.GetString(884599765), ResourceStrings.GetString(884599791), archive.FilePath);
				document.SetParameter(ResourceStrings.GetString(884599743), ResourceStrings.GetString(884599765), ResourceStrings.GetString(884599805), pathForSaveFiles + ResourceStrings.GetString(884598052));
				document.SetParameter(ResourceStrings.GetString(884599743), ResourceStrings.GetString(884599765), ResourceStrings.GetString(884599567), m_powerShellScriptPath);
				document.SetParameter(ResourceStrings.GetString(884599743), ResourceStrings.GetString(884599588), ResourceStrings.GetString(884599604), ConfigDefaults.GetThreadCount().ToString());
				document.SetParameter(ResourceStrings.GetString(884599743), ResourceStrings.GetString(884599588), ResourceStrings.GetString(884599618), ConfigDefaults.GetPageSize().ToString());
				document.SetParameter(ResourceStrings.GetString(884599743), ResourceStrings.GetString(884599588), ResourceStrings.GetString(884599644), StartupConfigurator.GetContainerCode(m_settings.GetUserSettings().ContainerId).ToString());
				document.SetParameter(ResourceStrings.GetString(884599743), ResourceStrings.GetString(884599588), ResourceStrings.GetString(884599672), TraceConfigurator.LastTracePath);
				document.SetParameter(ResourceStrings.GetString(884599743), ResourceStrings.GetString(884599588), ResourceStrings.GetString(884599432), m_IPAddress + ResourceStrings.GetString(884597708) + m_settings.GetScopeSettings().Id.ToString(ResourceStrings.GetString(884597700)));

				// The delay parameter is written only when the configured delay is positive; zero
				// or less leaves it out of the document.
				if (ConfigDefaults.GetDelaySeconds() > 0)
				{
					document.SetParameter(ResourceStrings.GetString(884599743), ResourceStrings.GetString(884599588), ResourceStrings.GetString(884599450), ConfigDefaults.GetDelaySeconds().ToString());
				}

				Trace.TraceInformation(ResourceStrings.GetString(884599467) + pathForSaveFiles);
				Trace.TraceInformation(ResourceStrings.GetString(884599481) + document.GetParameter(ResourceStrings.GetString(884599743), ResourceStrings.GetString(884599765), ResourceStrings.GetString(884599791)));
				Trace.TraceInformation(ResourceStrings.GetString(884599498) + document.GetParameter(ResourceStrings.GetString(884599743), ResourceStrings.GetString(884599765), ResourceStrings.GetString(884599805)));
				Trace.TraceInformation(ResourceStrings.GetString(884599520) + document.GetParameter(ResourceStrings.GetString(884599743), ResourceStrings.GetString(884599765), ResourceStrings.GetString(884599567)));

				// The document must be saved before the process starts, because the process
				// receives only the temp file path.
				document.Save(tempFilePath);
				Trace.TraceInformation(ResourceStrings.GetString(884599545) + tempFilePath);

				bool failed = false;
				// The helper executable is looked up in the folder of the running program.
				string executablePath = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), ResourceStrings.GetString(884599312));
				int totalSessionProcessingTime = ConfigDefaults.GetMaxAgeSeconds();
				Trace.TraceInformation(ResourceStrings.GetString(884599351) + totalSessionProcessingTime.ToString());

				// Blocks this thread for up to GetMaxAgeSeconds seconds; failed reports whether
				// the watchdog judged the run a failure.
				Ellavan.Threading.WatchDog.StartProcessAndWait(executablePath, ResourceStrings.GetString(884599382) + tempFilePath + ResourceStrings.GetString(884599400), totalSessionProcessingTime, out failed);

				// An empty output file is created when the process wrote none, so the file exists
				// after every run that reaches this point.
				if (File.Exists(pathForSaveFiles) == false)
				{
					Trace.TraceInformation(ResourceStrings.GetString(884599408));
					File.WriteAllText(pathForSaveFiles, string.Empty);
				}

				// On failure the error text is appended to the index file rather than thrown.
				if (failed)
				{
					string error = ResourceStrings.GetString(884599202) + m_IPAddress + ResourceStrings.GetString(884599253);

					using (StreamWriter sw = new StreamWriter(archive.FilePath, true, ActiveDirectoryHelper.ReadEncoding))
					{
						sw.Write(error);
					}
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError(ResourceStrings.GetString(884599202) + m_IPAddress + ResourceStrings.GetString(884599253) + Environment.NewLine + ex.ToString());
			}
		}
		finally
		{
			// Errors while deleting the temp file are ignored, so the done event below is still
			// set.
			try
			{
				if (File.Exists(tempFilePath))
				{
					File.Delete(tempFilePath);
				}
			}
			catch (Exception)
			{
			}

			// Set whether or not the run succeeded, so any thread waiting on this event is
			// released.
			m_doneEvent.Set();
		}

		Trace.TraceInformation(ResourceStrings.GetString(884599268) + m_IPAddress);
	}
}
