/*
 * Holds three boolean flags parsed from text split on '/' or '\\'. The default constructor sets
 * only the continue flag to true.
 */
using System.Diagnostics;

internal sealed class FeatureFlags
{
	private bool m_agentsDataParsing;
	private bool m_agentsRegistration;
	private bool m_isContinue;
	public FeatureFlags()
	{
		m_isContinue = true;
	}

	public FeatureFlags(string data)
	{
		string[] parts = data.Split(new char[] { '/', '\\' });

		// For "true/false/true" the flags become true, false and true. Extra parts are ignored,
		// and a part that fails to parse leaves its flag false.
		if (parts.Length >= 3)
		{
			bool.TryParse(parts[0], out m_agentsDataParsing);
			bool.TryParse(parts[1], out m_agentsRegistration);
			bool.TryParse(parts[2], out m_isContinue);
		}
		else
		{
			// With fewer than three parts every flag stays false, the continue flag included.
			Trace.TraceWarning(ResourceStrings.GetString(884599102), data);
		}
	}

	public bool GetAgentsDataParsing()
	{
		return m_agentsDataParsing;
	}

	public bool GetAgentsRegistration()
	{
		return m_agentsRegistration;
	}

	public bool GetIsContinue()
	{
		return m_isContinue;
	}
}
