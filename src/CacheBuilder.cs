/*
 * Merges the keyed records yielded by an EntrySource wrapped around the given ResultSink into one
 * map from key to CacheEntry, keeping for each key the config with the latest timestamp. A record
 * must carry both a timestamp string and a config string under two resource-named fields, and its
 * timestamp must parse as a DateTime, or it is skipped. Timestamps are converted to UTC before
 * they are stored or compared.
 */
using System;
using System.Collections.Generic;

internal sealed partial class CacheBuilder
{
    public static IDictionary<string, CacheEntry> BuildEntries(ResultSink resultSink)
    {
        var entrySource = new EntrySource();
        entrySource.Source = resultSink;

        const int GrowToCount = 32;
        var targetToInfoMap = new Dictionary<string, CacheEntry>(GrowToCount);

        bool configIsValid;
        bool timestampIsValid;
        var timestamp = new DateTime();
        foreach (var targets in entrySource.Enumerate())
        {
            foreach (var key in targets.Keys)
            {
                var hasTimestamp = targets[key].TryGetValue(ResourceStrings.GetString(884602584), out var timestampStr);
                var hasConfig = targets[key].TryGetValue(ResourceStrings.GetString(884602604), out var config);

                // A key already in the map is replaced only by a strictly later UTC timestamp, so
                // on a tie the first record enumerated wins.
                if (targetToInfoMap.TryGetValue(key, out var existingEntry))
                {
                    configIsValid = hasTimestamp && hasConfig;
                    if (configIsValid)
                    {
                        timestampIsValid = DateTime.TryParse(timestampStr, out timestamp);
                        if (timestampIsValid)
                        {
                            timestamp = timestamp.ToUniversalTime();
                            if (existingEntry.GetTimestamp() < timestamp)
                            {
                                var entry = new CacheEntry();
                                entry.SetTimestamp(timestamp);
                                entry.SetValue(config);
                                targetToInfoMap[key] = entry;
                            }
                        }
                    }
                }
                else
                {
                    configIsValid = hasTimestamp && hasConfig;
                    // TryParse only decides whether to add the entry; the stored timestamp comes
                    // from a second parse with Convert.ToDateTime.
                    configIsValid = configIsValid && DateTime.TryParse(timestampStr, out timestamp);
                    if (configIsValid)
                    {
                        var entry = new CacheEntry();
                        entry.SetTimestamp(Convert.ToDateTime(timestampStr).ToUniversalTime());
                        entry.SetValue(config);
                        targetToInfoMap.Add(key, entry);
                    }
                }
            }
        }

        return targetToInfoMap;
    }

    private sealed partial class EntrySource
    {
        public ResultSink Source;
    }
}
