/*
 * Collects a batch of changes, emails a summary report of them to the selected recipients, and
 * then commits the batch's last bookmark. The copy setting steers two branches. When it is off,
 * duplicates are filtered out, the rest are marked as read, and the simple template is used; when
 * it is on, the summary template is used. Send failures are only traced, so the bookmark is still
 * committed.
 */
using NOMBA.DataModel;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Reporting.MailNotification;
using Ellavan.Common.Reporting.MailNotification.Common;
using Ellavan.Common.Services.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

internal sealed class ChangeSummaryHandler : AuditDataHandler<Change>
{
	private readonly AppSettings settings;

	private readonly AuditContext auditContext;

	public ChangeSummaryHandler(AppSettings settings, AuditContext auditContext)
	{
		this.settings = settings;
		this.auditContext = auditContext;
	}

	public override void Process(IBookmarkBasedBatch<Change> currentBatch)
	{
		Trace.TraceInformation(ResourceStrings.GetString(884590370));
		List<Change> changes = new List<Change>();
		List<IACNode> nodes = null;
		Bookmark bookmark = null;
		// Drains the reader completely and keeps only the last item's bookmark for the commit at
		// the end.
		while (!currentBatch.BatchReader.EndOfContext)
		{
			BookmarkedItem<Change> bookmarkedItem = currentBatch.BatchReader.Read();
			bookmark = bookmarkedItem.Bookmark;
			changes.Add(bookmarkedItem.Item);
		}
		Trace.TraceInformation(ResourceStrings.GetString(884596528));
		if (!settings.GetUserSettings().GetCopyEnabled())
		{
			changes = ChangeBatchHelper.FilterDuplicates(changes, 1800);
			ChangeBatchHelper.MarkAsRead(changes);
		}
		// Only entries with Checked set are mailed; the query is deferred, so it is evaluated only
		// when enumerated.
		IEnumerable<string> recipients = settings.GetUserSettings().SummaryReportRecipients.Where((MailAddressInfo t) => t.Checked).Select((MailAddressInfo t) => t.Mail);
		Ellavan.Common.Reporting.MailNotification.Common.CollectionState collectionState = NotificationEvaluator.GetCollectionState(auditContext);
		string modeLabel = ReportBuilder.GetModeLabel(settings.GetUserSettings());
		ReportMetaInfo reportMetaInfo = ReportBuilder.CreateReportMetaInfo(settings.GetUserSettings());
		// Starts as an empty list so the finally block has something to clear even if
		// BuildIacNodes throws.
		nodes = new List<IACNode>();
		XsltPack xsltPack = settings.GetUserSettings().GetCopyEnabled() ? XsltPack.Summary : XsltPack.Simple;
		Trace.TraceInformation(ResourceStrings.GetString(884596559));
		try
		{
			nodes = ReportBuilder.BuildIacNodes(settings.GetUserSettings(), changes);
			using (MailSender mailSender = new MailSender(xsltPack, settings.GetUserSettings().ContainerId, settings.GetUserSettings().Id, recipients, null))
			{
				mailSender.Init(reportMetaInfo, modeLabel, false, collectionState);
				// Send is called even when there are no nodes.
				if (nodes.Count > 0)
				{
					mailSender.AddChanges(nodes);
				}
				mailSender.Send();
			}
		}
		catch (Exception ex)
		{
			Trace.TraceInformation(ResourceStrings.GetString(884592496) + ex);
		}
		finally
		{
			ReportBuilder.DisposeAndClear(nodes);
		}
		// Null only when the batch had no items.
		if (bookmark != null)
		{
			currentBatch.BatchReader.Commit(bookmark);
		}
		Trace.TraceInformation(ResourceStrings.GetString(884596373));
	}
}
