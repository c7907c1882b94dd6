// Stand-in for Ellavan.Powershell.Exchange: the connection string of an Exchange server's remote PowerShell endpoint.
namespace Ellavan.Powershell.Exchange
{
    public sealed class Exchange2010ConnectionStringBuilder
    {
        // useKerberos: Kerberos authentication, else Basic.
        public Exchange2010ConnectionStringBuilder(bool useKerberos)
        {
            UseKerberos = useKerberos;
        }

        public bool UseKerberos { get; }
        public string ComputerName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        public string ConnectionString => "http://" + ComputerName + "/PowerShell/?auth=" + (UseKerberos ? "Kerberos" : "Basic");
    }
}
