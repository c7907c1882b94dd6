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
		string[] splitedData = data.Split(new char[] { '/', '\\' });

		if (splitedData.Length >= 3)
		{
			bool.TryParse(splitedData[0], out m_agentsDataParsing);
			bool.TryParse(splitedData[1], out m_agentsRegistration);
			bool.TryParse(splitedData[2], out m_isContinue);
		}
		else
		{
			Trace.TraceWarning(ResourceStrings.GetString(884599102), data);
		}
	}

	public bool GetFirstFlag()
	{
		return m_agentsDataParsing;
	}

	public bool GetSecondFlag()
	{
		return m_agentsRegistration;
	}

	public bool GetThirdFlag()
	{
		return m_isContinue;
	}
}
