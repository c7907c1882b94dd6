/*
 * Parses a delimited record line into fields. The whole line becomes the identity, the line is
 * split into items on one resource-defined character set, and each item is split into key and
 * value on another. Matching keys set EventId, Priority, the timestamp, ServerName and Label, with
 * Label also becoming the mailbox. For event 1029 a second pass overrides Label from another key
 * but leaves the mailbox unchanged.
 */
using System;
using EllaVanLib;

internal sealed class ServerConfig : AuditRecord
{
    public string ServerName;
    public string Label;
    public string TimestampText;
    public string Comment = null;

    public ServerConfig(string line, string source)
        : base(line, source)
    {
    }
    public ServerConfig()
    {
    }

    protected override void InitializeRecord()
    {
        SetIdentity(Line);
        // Splitting on a char array breaks on any one of the characters, so adjacent separators
        // give empty items, which are skipped below.
        string[] items = Line.Split(ResourceStrings.GetString(884600921).ToCharArray());
        foreach (string item in items)
        {
            if (item.Length > 0)
            {
                string[] pair = item.Split(ResourceStrings.GetString(884600929).ToCharArray());
                // An item whose value itself contains a separator splits into more than two parts
                // and is ignored.
                if (pair.Length == 2)
                {
                    if (pair[0].CompareTo(ResourceStrings.GetString(884591388)) == 0)
                    {
                        // A non-numeric value makes Convert.ToInt32 throw FormatException out of
                        // the parse.
                        EventId = System.Convert.ToInt32(pair[1]);
                    }

                    if (pair[0].CompareTo(ResourceStrings.GetString(884591397)) == 0)
                    {
                        // Parsed as hex, so "1A" gives 26; on failure TryParse leaves Priority at
                        // 0.
                        Int32.TryParse(pair[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out Priority);
                    }

                    if (pair[0].CompareTo(ResourceStrings.GetString(884591407)) == 0)
                    {
                        TimestampText = pair[1];
                        SetTimestamp(Repository_Utils.ParseDateTime(TimestampText));
                    }

                    if (pair[0].CompareTo(ResourceStrings.GetString(884602795)) == 0)
                    {
                        ServerName = pair[1];
                    }

                    if (pair[0].CompareTo(ResourceStrings.GetString(884591416)) == 0)
                    {
                        Label = pair[1];
                        // The mailbox is what AuditEventExtensions uses to look up the last stored
                        // entry.
                        SetMailbox(Label);
                    }
                }
            }
        }

        if (EventId == 1029)
        {
            foreach (string item in items)
            {
                if (item.Length > 0)
                {
                    string[] pair = item.Split(ResourceStrings.GetString(884600929).ToCharArray());
                    if (pair[0].CompareTo(ResourceStrings.GetString(884591427)) == 0)
                    {
                        // Only Label changes here; the mailbox keeps the first-pass value.
                        Label = pair[1];
                    }
                }
            }
        }
    }
}
