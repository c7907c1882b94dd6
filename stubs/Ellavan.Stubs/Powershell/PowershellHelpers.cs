// Stand-in for Ellavan.Powershell.PowershellHelpers: quoting for PowerShell scripts and reading PSObject properties.
using System.Management.Automation;

namespace Ellavan.Powershell.PowershellHelpers
{
    public static class CommonHelper
    {
        // For use inside a single-quoted PowerShell string.
        public static string EscapeString(string text) => (text ?? string.Empty).Replace("'", "''");
    }

    public static class PSObjectHelper
    {
        public static string GetAttribute(PSObject item, string name) => item?.Properties[name]?.Value?.ToString();
    }
}
