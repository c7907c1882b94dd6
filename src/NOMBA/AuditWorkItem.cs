/*
 * Runs one audit pass for a scope. It finds the servers to audit from directory accounts, records
 * service findings as context entries, then asks the shared AuditContext to collect logs and to
 * save and clean up for each collected server. Process is the only entry point. GetExchangeServers
 * and AddAutoAuditInformation fill a local entry list, and that list is added to the context
 * before log collection starts, so those entries are kept even when collection fails. Failures are
 * logged and stored on the context rather than thrown.
 */
using Ellavan.Auditing.Workflow;
using NOMBA.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using static AuditContext;

internal sealed class AuditWorkItem : IWorkItem
{
	public AuditWorkItem(AppSettings settings, AuditContext context, ResultSink resultSink)
	{
		this.m_settings = settings;
		m_context = context;
		m_resultSink = resultSink;
	}

	public string Name
	{
		get
		{
			// Built on first read and cached afterwards; the text is a resource prefix followed by
			// the scope Id formatted with a resource format string.
			if (string.IsNullOrEmpty(m_name))
			{
				m_name = ResourceStrings.GetString(884590762) + m_settings.GetScopeSettings().Id.ToString(ResourceStrings.GetString(884597700));
			}
			return m_name;
		}
	}

	public void Process()
	{
		Trace.TraceInformation(ResourceStrings.GetString(884590784));

		var contextEntries = new List<ContextEntry>();

		List<NameMapEntry> servers = GetExchangeServers(m_settings, contextEntries);
		Trace.TraceInformation(ResourceStrings.GetString(884590812) + m_settings.GetUserSettings().AutoAudit.ToString());

		if (m_settings.GetUserSettings().AutoAudit)
		{
			AddAutoAuditInformation(servers, contextEntries, m_settings);
		}

		// Entries are pushed before CollectLogs so that service findings survive a collection
		// failure.
		m_context.GetEntries().AddRange(contextEntries);
		
		try
		{
			m_context.CollectLogs(servers, m_resultSink);

			// The count is read again from the context on every pass, after CollectLogs has filled
			// the collected-server list.
			for (int i = 0; i < m_context.GetCollectedServers().Count; i++)
			{
				// A failure for one server is reported to the health log and to trace, and the
				// loop moves on to the next server.
				try
				{
					m_context.SaveLastRecordsAndCleanUp(m_context.GetCollectedServers()[i], 30, m_settings.IsEnabled(), m_settings.GetUserSettings().Agents);
				}
				catch (Exception ex)
				{
					HealthLog.ReportError(string.Format(AuditPaths.GetFailedStatusFormat(), ex.Message), m_settings.GetScopeSettings().Name);

					Trace.TraceError(string.Format(AuditPaths.GetFailedStatusFormat(), ex));
				}
			}
		}
		catch (Exception ex)
		{
			// Any failure in collection ends the pass without rethrowing, so callers learn of it
			// only through the context's ErrorMessage.
			m_context.ErrorMessage = ResourceStrings.GetString(884590838) + ex.Message;

			Trace.TraceError(ResourceStrings.GetString(884590634) + ex.Message + ResourceStrings.GetString(884590659) + ex.StackTrace);
		}
	}

	private List<NameMapEntry> GetExchangeServers(AppSettings settings, List<ContextEntry> contextEntries)
	{
		Ellavan.Auditing.Services.Lists.IOmitContainer omitContainer = OmitContainerFactory.CreateOmitContainer(m_settings.GetScopeSettings(), m_settings.GetCommonSettings().AuditArchive.ShortTermArchivePath);

		var serviceRecords = new List<ServiceRecord>();

		List<MailboxInfo> mailboxes = InstanceFactory<DirectoryAccountReader>.Create().QueryAccounts(settings.GetScopeSettings().Name, settings.GetScopeSettings().AccountInfo);

		// Keeps only accounts with the mailbox role and turns each into an entry keyed by its
		// formatted key, with its version as source. Any key listed in the omit container is then
		// dropped.
		List<NameMapEntry> entries = mailboxes.Where(mailbox => mailbox.HasMailboxRole()).ToList().ConvertAll(mailbox => { var entry = new NameMapEntry(); entry.SetValue(mailbox.FormatKey()); entry.SetSource(mailbox.GetExchangeVersion()); return entry; }).Where(entry => !omitContainer.Contains(entry.GetValue())).ToList();

		// ApplyCredentials may return a different list and adds service records for what it found;
		// those records become context entries below.
		entries = HostResolver.ApplyCredentials(entries, serviceRecords, settings);

		contextEntries.AddRange(ConvertServiceRecordsToContextEntries(serviceRecords));

		return entries;
	}

	private void AddAutoAuditInformation(List<NameMapEntry> servers, List<ContextEntry> contextEntries, AppSettings settings)
	{
		try
		{
			// Only servers whose source is at or above ExchangeVersion.Exchange2013 go through
			// auto-audit; an empty result ends the method with a trace line.
			List<NameMapEntry> filteredEntries = servers.Where(entry => entry.GetSource() >= ExchangeVersion.Exchange2013).ToList();
			if (!CollectionHelpers.HasEntries(filteredEntries))
			{
				Trace.TraceInformation(ResourceStrings.GetString(884590674));
				return;
			}

			var records = new List<ServiceRecord>();
			records.AddRange(ReportLauncher.ConvertPaths(filteredEntries, m_settings));

			contextEntries.AddRange(ConvertServiceRecordsToContextEntries(records));
		}
		catch (Exception ex)
		{
			// Errors here are traced and swallowed, so an auto-audit failure does not stop log
			// collection in Process.
			Trace.TraceError(ResourceStrings.GetString(884590707), ex.ToString());
		}
	}

	private List<ContextEntry> ConvertServiceRecordsToContextEntries(IList<ServiceRecord> records)
	{
		var contextEntries = new List<ContextEntry>();

		foreach (ServiceRecord record in records)
		{
			// Records map one to one onto entries. An entry is flagged critical only for
			// CriticalError status, so Error records are not marked critical.
			var entry = new ContextEntry(record.Message, true, 1, record.Location, record.Registered);
			entry.SetIsCritical(record.Status == NOMBA.Logging.Status.CriticalError);
			contextEntries.Add(entry);
		}

		return contextEntries;
	}
	private AppSettings m_settings;
	private AuditContext m_context;
	private readonly ResultSink m_resultSink;
	private string m_name;

}
