/*
 * Holds one dump file's name, category and timestamp, converts them to an audit context entry, and
 * orders entries by category first and timestamp second.
 */
using System;

internal sealed class DumpFileEntry : IComparable
{
    private DateTime m_timestamp;
    private string m_fileName;
    private string m_category;

    public DateTime GetTimestamp()
    {
        return m_timestamp;
    }

    public void SetTimestamp(DateTime value)
    {
        m_timestamp = value;
    }

    public string GetFileName()
    {
        return m_fileName;
    }

    public void SetFileName(string value)
    {
        m_fileName = value;
    }

    public string GetCategory()
    {
        return m_category;
    }

    public void SetCategory(string value)
    {
        m_category = value;
    }

    public AuditContext.ContextEntry ToRecord()
    {
        return new AuditContext.ContextEntry(m_fileName, false, 0, m_category, m_timestamp);
    }

    /// <summary>
    /// For example, category A at 10:00 sorts before category B at 09:00, and within one category
    /// the earlier time comes first; both categories must be non-null and obj must be a
    /// DumpFileEntry, or this throws.
    /// </summary>
    public int CompareTo(object obj)
    {
        var other = (DumpFileEntry)obj;

        int categoryComparison = m_category.CompareTo(other.GetCategory());

        if (categoryComparison != 0)
        {
            return categoryComparison;
        }

        return m_timestamp.CompareTo(other.GetTimestamp());
    }
}
