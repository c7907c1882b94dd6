// Stand-in for Ellavan.Auditing.Services.Lists: lists of objects to omit, read from text files of wildcard patterns.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ellavan.Auditing.Services.Lists
{
    public interface IOmitContainer
    {
        bool Contains(string value);
    }

    // Both lists must contain the value when requireBoth, else either.
    public sealed class CompositeOmitContainer : IOmitContainer
    {
        private readonly IOmitContainer first;
        private readonly IOmitContainer second;
        private readonly bool requireBoth;

        public CompositeOmitContainer(IOmitContainer first, IOmitContainer second, bool requireBoth)
        {
            this.first = first;
            this.second = second;
            this.requireBoth = requireBoth;
        }

        public bool Contains(string value) => requireBoth ? first.Contains(value) && second.Contains(value) : first.Contains(value) || second.Contains(value);
    }

    internal sealed class WildcardOmitContainer : IOmitContainer
    {
        private readonly List<Regex> patterns;

        public WildcardOmitContainer(IEnumerable<string> patterns)
        {
            this.patterns = patterns.Select(p => new Regex("^" + Regex.Escape(p).Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)).ToList();
        }

        public bool Contains(string value) => value != null && patterns.Any(p => p.IsMatch(value));
    }

    public static class OmitContainersLoader
    {
        // One wildcard pattern (* ?) a line; blank lines and lines starting with '#' are skipped; a missing file omits nothing.
        public static IOmitContainer LoadOmitPathContainer(string path) =>
            new WildcardOmitContainer(File.Exists(path)
                ? File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#"))
                : Enumerable.Empty<string>());
    }
}
