// Stand-in for Ellavan.Powershell: an Exchange remote PowerShell connection. It opens only when the connection string's
// computer name resolves on this machine; its commands run in a local runspace.
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Threading;

namespace Ellavan.Powershell
{
    public interface IPowershellCommand : IDisposable
    {
        Collection<PSObject> Execute(string script);
    }

    public sealed class PowershellConnection : IDisposable
    {
        private readonly string connectionString;
        private readonly int attempts;
        private readonly int shortInterval;
        private Runspace runspace;

        public PowershellConnection(string connectionString, string userName, SecureString password, int attempts, int interval, int shortInterval)
        {
            this.connectionString = connectionString;
            this.attempts = Math.Max(1, attempts);
            this.shortInterval = Math.Max(0, shortInterval);
        }

        private string ComputerName => Uri.TryCreate(connectionString, UriKind.Absolute, out Uri uri) ? uri.Host : connectionString;

        public void Open(string applicationName)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    IPAddress[] addresses = Dns.GetHostAddresses(ComputerName);
                    if (addresses.Length == 0) throw new InvalidOperationException("no address");
                    break;
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TryAgain && attempt < attempts)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(shortInterval));
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Connecting to the Exchange server " + ComputerName + " failed: the name does not resolve (" + ex.Message + ").", ex);
                }
            }
            runspace = RunspaceFactory.CreateRunspace(InitialSessionState.CreateDefault2());
            runspace.Open();
            Trace.TraceInformation("PowerShell connection to {0} opened ({1}, local runspace).", ComputerName, applicationName);
        }

        public IPowershellCommand CreateCommand()
        {
            if (runspace == null) throw new InvalidOperationException("The connection to " + ComputerName + " is not open.");
            return new PowershellCommand(runspace);
        }

        public void Dispose()
        {
            runspace?.Dispose();
            runspace = null;
        }

        private sealed class PowershellCommand : IPowershellCommand
        {
            private readonly PowerShell shell;

            public PowershellCommand(Runspace runspace)
            {
                shell = PowerShell.Create();
                shell.Runspace = runspace;
            }

            // The script's output; when it failed without output, its first error is thrown.
            public Collection<PSObject> Execute(string script)
            {
                shell.Commands.Clear();
                shell.Streams.Error.Clear();
                Collection<PSObject> results = shell.AddScript(script).Invoke();
                if (results.Count == 0 && shell.Streams.Error.Count > 0)
                {
                    ErrorRecord error = shell.Streams.Error.First();
                    throw new InvalidOperationException(error.ToString(), error.Exception);
                }
                return results;
            }

            public void Dispose() => shell.Dispose();
        }
    }
}
