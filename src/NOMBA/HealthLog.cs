/*
 * Writes error and warning events to the system health event log and tracks the worst status seen,
 * so that WriteSummary can end a run with one summary event. All state is static and shared across
 * the process. The journal name set by SetContextName goes into every event, and the status only
 * rises. SetContextName should come before reporting, since events written earlier carry the empty
 * default name.
 */
using Ellavan.Auditing.Services.EllaVanEventLog;
using Ellavan.Auditing.Services.EllavanLogging;

internal static class HealthLog
{
	private static string sourceName = ResourceStrings.GetString(884591185);

	private static string m_JournalName = string.Empty;

	private static Ellavan.Auditing.Services.EllavanLogging.Status m_status = Ellavan.Auditing.Services.EllavanLogging.Status.Information;

	public static void SetContextName(string journalName)
	{
		m_JournalName = journalName;
	}

	public static void ReportError(string error, string location)
	{
		SystemHealthLogEvents messageId = Ellavan.Auditing.Services.EllaVanEventLog.SystemHealthLogEvents.GeneralError;
		// A null location is replaced with a resource string, and the alternate general error
		// message id is used instead.
		if (location == null)
		{
			location = ResourceStrings.GetString(884591214);
			messageId = Ellavan.Auditing.Services.EllaVanEventLog.SystemHealthLogEvents.GeneralErrorJIRA;
		}

		// Event parameters are always in the order journal name, location, message.
		WriteEvent(messageId, new string[]
		{
			m_JournalName,
			location,
			error
		});

		RaiseStatus(Ellavan.Auditing.Services.EllavanLogging.Status.Error);
	}

	public static void ReportWarning(string warningMessage, string location)
	{
		Ellavan.Auditing.Services.EllaVanEventLog.SystemHealthLogEvents messageId = Ellavan.Auditing.Services.EllaVanEventLog.SystemHealthLogEvents.GeneralWarning;
		if (location == null)
		{
			location = ResourceStrings.GetString(884591214);
			messageId = Ellavan.Auditing.Services.EllaVanEventLog.SystemHealthLogEvents.GeneralWarningJIRA;
		}

		WriteEvent(messageId, new string[]
		{
			m_JournalName,
			location,
			warningMessage
		});

		RaiseStatus(Ellavan.Auditing.Services.EllavanLogging.Status.Warning);
	}

	public static void Flush()
	{
	}

	public static void WriteSummary()
	{
		Ellavan.Auditing.Services.EllaVanEventLog.SystemHealthEventLogger.WriteEvent(sourceName, GetMessageStatus(), new string[]
		{
			m_JournalName
		});
	}

	private static void WriteEvent(Ellavan.Auditing.Services.EllaVanEventLog.SystemHealthLogEvents messageId, string[] parameters)
	{
		Ellavan.Auditing.Services.EllaVanEventLog.SystemHealthEventLogger.WriteEvent(sourceName, messageId, parameters);
	}

	public static void RaiseStatus(Ellavan.Auditing.Services.EllavanLogging.Status newStatus)
	{
		// Compares the enum's underlying values, so the status only moves up; a Warning reported
		// after an Error leaves Error.
		if (newStatus > m_status)
		{
			m_status = newStatus;
		}
	}

	private static Ellavan.Auditing.Services.EllaVanEventLog.SystemHealthLogEvents GetMessageStatus()
	{
		Ellavan.Auditing.Services.EllaVanEventLog.SystemHealthLogEvents result;

		// Error and CriticalError both map to the critical error summary and Warning maps to the
		// warnings summary. Anything else, including the starting Information, maps to the plain
		// finish event.
		switch (m_status)
		{
			case Ellavan.Auditing.Services.EllavanLogging.Status.Warning:
				result = Ellavan.Auditing.Services.EllaVanEventLog.SystemHealthLogEvents.GeneralFinishWithWarnings;
				break;
			case Ellavan.Auditing.Services.EllavanLogging.Status.CriticalError:
				result = Ellavan.Auditing.Services.EllaVanEventLog.SystemHealthLogEvents.GeneralCriticalError;
				break;
			case Ellavan.Auditing.Services.EllavanLogging.Status.Error:
				result = Ellavan.Auditing.Services.EllaVanEventLog.SystemHealthLogEvents.GeneralCriticalError;
				break;
			default:
				result = Ellavan.Auditing.Services.EllaVanEventLog.SystemHealthLogEvents.GeneralFinish;
				break;
		}

		return result;
	}
}
