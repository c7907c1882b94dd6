/// <summary>
/// Holds the text pieces and the template entry that make up a report email, plus a batch size.
/// Each sits behind a plain get/set pair that stores the value exactly as given, with no check. The
/// batch size starts at 200 and is unsigned, so it can never be negative, though zero is accepted.
/// Every reference field stays null until its setter runs, so readers must handle missing values.
/// </summary>
internal sealed class ReportOptions
{
    private NameMapEntry m_template;

    private string m_subject;

    private string m_sender;

    private string m_header;

    private string m_footer;

    private string m_greeting;

    private string m_signature;

    private string m_disclaimer;

    private uint m_batchSize = 200u;

    public NameMapEntry GetTemplate()
    {
        return m_template;
    }

    public void SetTemplate(NameMapEntry value)
    {
        m_template = value;
    }

    public string GetSubject()
    {
        return m_subject;
    }

    public void SetSubject(string value)
    {
        m_subject = value;
    }

    public string GetSender()
    {
        return m_sender;
    }

    public void SetSender(string value)
    {
        m_sender = value;
    }

    public string GetHeader()
    {
        return m_header;
    }

    public void SetHeader(string value)
    {
        m_header = value;
    }

    public string GetFooter()
    {
        return m_footer;
    }

    public void SetFooter(string value)
    {
        m_footer = value;
    }

    public string GetGreeting()
    {
        return m_greeting;
    }

    public void SetGreeting(string value)
    {
        m_greeting = value;
    }

    public string GetSignature()
    {
        return m_signature;
    }

    public void SetSignature(string value)
    {
        m_signature = value;
    }

    public string GetDisclaimer()
    {
        return m_disclaimer;
    }

    public void SetDisclaimer(string value)
    {
        m_disclaimer = value;
    }

    public uint GetBatchSize()
    {
        return m_batchSize;
    }

    public void SetBatchSize(uint value)
    {
        m_batchSize = value;
    }
}
