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

	public ChangeSummaryHandler(AppSettings config, AuditContext auditDataReader)
	{
		settings = config;
		auditContext = auditDataReader;
	}

	public override void Process(IBookmarkBasedBatch<Change> currentBatch)
	{
		Trace.TraceInformation(ResourceStrings.GetString(884590370));
		List<Change> list = new List<Change>();
		List<IACNode> list2 = null;
		Bookmark bookmark = null;
		while (!currentBatch.BatchReader.EndOfContext)
		{
			BookmarkedItem<Change> bookmarkedItem = currentBatch.BatchReader.Read();
			bookmark = bookmarkedItem.Bookmark;
			list.Add(bookmarkedItem.Item);
		}
		Trace.TraceInformation(ResourceStrings.GetString(884596528));
		if (!settings.GetUserSettings().GetCopyEnabled())
		{
			list = ChangeBatchHelper.FilterDuplicates(list, 1800);
			ChangeBatchHelper.MarkAsRead(list);
		}
		IEnumerable<string> enumerable = settings.GetUserSettings().SummaryReportRecipients.Where((MailAddressInfo t) => t.Checked).Select((MailAddressInfo t) => t.Mail);
		Ellavan.Common.Reporting.MailNotification.Common.CollectionState collectionState = NotificationEvaluator.GetCollectionState(auditContext);
		string configurationChangedBy = ReportBuilder.GetModeLabel(settings.GetUserSettings());
		ReportMetaInfo reportMetaInfo = ReportBuilder.CreateReportMetaInfo(settings.GetUserSettings());
		list2 = new List<IACNode>();
		XsltPack xsltPack = settings.GetUserSettings().GetCopyEnabled() ? XsltPack.Summary : XsltPack.Simple;
		Trace.TraceInformation(ResourceStrings.GetString(884596559));
		try
		{
			list2 = ReportBuilder.BuildIacNodes(settings.GetUserSettings(), list);
			using (MailSender mailSender = new MailSender(xsltPack, settings.GetUserSettings().ContainerId, settings.GetUserSettings().Id, enumerable, null))
			{
				mailSender.Init(reportMetaInfo, configurationChangedBy, false, collectionState);
				if (list2.Count > 0)
				{
					mailSender.AddChanges(list2);
				}
				mailSender.Send();
			}
		}
		catch (Exception value)
		{
			Trace.TraceInformation(ResourceStrings.GetString(884592496) + value);
		}
		finally
		{
			ReportBuilder.DisposeAndClear(list2);
		}
		if (bookmark != null)
		{
			currentBatch.BatchReader.Commit(bookmark);
		}
		Trace.TraceInformation(ResourceStrings.GetString(884596373));
	}
}
