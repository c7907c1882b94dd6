using Ellavan.Auditing.Services.EllaVanEventLog;
using Ellavan.Auditing.Services.EllavanLogging;

internal static class HealthLog
{
	private static string sourceName = ResourceStrings.GetString(884591185);

	private static string m_JournalName = string.Empty;

	private static Status m_status = Status.Information;

	public static void SetContextName(string journalName)
	{
		m_JournalName = journalName;
	}

	public static void ReportError(string error, string location)
	{
		SystemHealthLogEvents messageId = SystemHealthLogEvents.GeneralError;
		if (location == null)
		{
			location = ResourceStrings.GetString(884591214);
			messageId = SystemHealthLogEvents.GeneralErrorJIRA;
		}

		WriteEvent(messageId, new string[]
		{
			m_JournalName,
			location,
			error
		});

		RaiseStatus(Status.Error);
	}

	public static void ReportWarning(string warningMessage, string location)
	{
		SystemHealthLogEvents messageId = SystemHealthLogEvents.GeneralWarning;
		if (location == null)
		{
			location = ResourceStrings.GetString(884591214);
			messageId = SystemHealthLogEvents.GeneralWarningJIRA;
		}

		WriteEvent(messageId, new string[]
		{
			m_JournalName,
			location,
			warningMessage
		});

		RaiseStatus(Status.Warning);
	}

	public static void Flush()
	{
	}

	public static void WriteSummary()
	{
		SystemHealthEventLogger.WriteEvent(sourceName, GetMessageStatus(), new string[]
		{
			m_JournalName
		});
	}

	private static void WriteEvent(SystemHealthLogEvents messageId, string[] parameters)
	{
		SystemHealthEventLogger.WriteEvent(sourceName, messageId, parameters);
	}

	public static void RaiseStatus(Status newStatus)
	{
		if (newStatus > m_status)
		{
			m_status = newStatus;
		}
	}

	private static SystemHealthLogEvents GetMessageStatus()
	{
		SystemHealthLogEvents result;

		switch (m_status)
		{
			case Status.Warning:
				result = SystemHealthLogEvents.GeneralFinishWithWarnings;
				break;
			case Status.CriticalError:
				result = SystemHealthLogEvents.GeneralCriticalError;
				break;
			case Status.Error:
				result = SystemHealthLogEvents.GeneralCriticalError;
				break;
			default:
				result = SystemHealthLogEvents.GeneralFinish;
				break;
		}

		return result;
	}
}
