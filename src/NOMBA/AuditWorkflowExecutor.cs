/*
 * Runs the audit workflow for one scope under its base executor's synchronization, with an
 * instance id that joins the scope Id with a resource string. It picks hooked log generation when
 * settings are enabled and agents are on, and simple generation otherwise. A timeout while
 * entering is traced before being thrown again.
 */
using Ellavan.Auditing.Workflow;
using NOMBA;
using System;
using System.Diagnostics;

internal sealed class AuditWorkflowExecutor : SynchronizedWorkflowExecutor
{
	private AppSettings m_settings;
	private AuditContext m_context;


	public AuditWorkflowExecutor(AppSettings settings, AuditContext context) : base(CreateInstanceId(settings.GetScopeSettings().Id, ResourceStrings.GetString(884592758)))
	{
		this.m_settings = settings;
		m_context = context;
	}

	protected override IWorkflow CreateWorkflow()
	{
		LogGeneration logGeneration = LogGeneration.Simple;
		bool autoConfigureAgents = m_settings.IsEnabled() && m_settings.GetUserSettings().Agents;
		if (autoConfigureAgents)
		{
			logGeneration = LogGeneration.Hooked;
		}
		var builder = new WorkflowBuilder(logGeneration, m_settings, m_context);

		return builder.BuildWorkflow();
	}

	protected override void EnterCore(TimeSpan timeout)
	{
		try
		{
			base.EnterCore(timeout);
		}
		catch (TimeoutException)
		{
			string error = ResourceStrings.GetString(884594593);

			Trace.TraceError(error);
			// A new TimeoutException carrying the same resource text replaces the caught one.
			throw new TimeoutException(ResourceStrings.GetString(884594593));
		}
	}
}
