/*
 * Plain holder for a key, value, label and ExchangeVersion source; TranslationTable reads only the
 * key and value. The fields are hidden from debugger views, so inspect them through the getters.
 */
using System.Diagnostics;

public sealed class NameMapEntry
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private string value;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private string key;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private string label;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private ExchangeVersion exchangeVersion;

	public string GetValue()
	{
		return value;
	}

	public void SetValue(string value)
	{
		this.value = value;
	}

	public string GetKey()
	{
		return key;
	}

	public void SetKey(string value)
	{
		key = value;
	}

	public string GetLabel()
	{
		return label;
	}

	public void SetLabel(string value)
	{
		label = value;
	}

	public ExchangeVersion GetSource()
	{
		return exchangeVersion;
	}

	public void SetSource(ExchangeVersion value)
	{
		exchangeVersion = value;
	}
}
