/// <summary>
/// Unknown comes first, so it is the zero default of any unset value.
/// </summary>
public enum ExchangeVersion
{
    Unknown,
    Exchange2007,
    Exchange2010,
    Exchange2013,
    Exchange2016,
    Exchange2019
}
