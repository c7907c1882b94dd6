using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Ellavan.Powershell;
using Ellavan.Powershell.PowershellHelpers;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Security;

internal static class ProcessRunner
{
    [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
    static extern uint TerminateProcess(IntPtr hProcess, uint uExitCode);

    /// <summary>
    /// The command line repeats the executable as its first token, followed by the arguments, and
    /// isTimeout reports whether the process had to be killed. A 30-second timeout becomes 30000
    /// ms; the infinite marker maps to the process library's Infinite value.
    /// </summary>
    public static uint RunProcessWithLogon(string command, IEnumerable<string> arguments, string adminNameAndDomain, System.Security.SecureString adminPassword, bool loadUserProfile, TimeSpan timeout, ref bool isTimeout)
    {
        string admin, adminDomain;
        SplitUsernameIntoDomainAndAdmin(adminNameAndDomain, out admin, out adminDomain);

        string arguments2 = WrapIfNeeded(command) + " " + Combine(arguments);
        var rc = LaunchProcessWithLogon(command
              , arguments2
              , adminDomain
              , admin
              , adminPassword
              , loadUserProfile
              , timeout == Ellavan.Common.Services.Threading.TimeSpanTimeout.InfiniteTimeSpan
                    ? EllaVanLib.ProcessCreator.ProcessCreator.Infinite
                    : (uint)timeout.TotalMilliseconds,
              ref isTimeout);

        return rc;
    }

    public static uint RunProcessWithLogonInfinite(string command, IEnumerable<string> arguments, string adminNameAndDomain, System.Security.SecureString adminPassword, bool loadUserProfile)
    {
        bool isTimeout = false;
        uint rc = ProcessRunner.RunProcessWithLogon(command, arguments, adminNameAndDomain, adminPassword, loadUserProfile, Ellavan.Common.Services.Threading.TimeSpanTimeout.InfiniteTimeSpan, ref isTimeout);

        return rc;
    }

    /// <summary>
    /// Wraps each argument in quotes only when it contains a space and joins them with single
    /// spaces, so "-f" and "C:\My Dir" become -f "C:\My Dir".
    /// </summary>
    private static string Combine(IEnumerable<string> parameters)
    {
        string result = String.Empty;
        parameters.ToList().ForEach(p => result += WrapIfNeeded(p) + " ");
        return result.TrimEnd(' ');
    }

    private static string WrapIfNeeded(string command)
    {
        return (!command.Contains(" ")) ? command : "\"" + command + "\"";
    }

    /// <summary>
    /// Without a backslash the whole string is the user name and the domain is null. "CORP\bob"
    /// gives domain "CORP" and user "bob"; with "a\b\c" only "a" and "b" are used.
    /// </summary>
    private static void SplitUsernameIntoDomainAndAdmin(string adminNameAndDomain, out string admin, out string adminDomain)
    {
        admin = adminNameAndDomain;
        adminDomain = null;
        if (adminNameAndDomain.Contains(@"\"))
        {
            string[] adminNameParts = adminNameAndDomain.Split(new[] { @"\" }, StringSplitOptions.None);
            adminDomain = adminNameParts[0];
            admin = adminNameParts[1];
        }
    }

    /// <summary>
    /// Maps loadUserProfile to the profile logon flag and passes no creation flags, a null
    /// environment pointer and a null current directory.
    /// </summary>
    internal static uint LaunchProcessWithLogon(string executable, string commandLine, string domain, string admin, System.Security.SecureString password, bool loadUserProfile, uint executionTimeout, ref bool isTimeout)
    {
        return LaunchProcessWithLogon(executable, commandLine, domain, admin, password
            , loadUserProfile
            ? EllaVanLib.ProcessCreator.LogonFlags.WithProfile
            : EllaVanLib.ProcessCreator.LogonFlags.None
            , EllaVanLib.ProcessCreator.CreationFlags.None
            , IntPtr.Zero
            , null
            , executionTimeout
            , ref isTimeout);
    }

    internal static uint LaunchProcessWithLogon(string executable, string commandLine, string domain, string admin, System.Security.SecureString password, EllaVanLib.ProcessCreator.LogonFlags logonFlag, EllaVanLib.ProcessCreator.CreationFlags createFlag, IntPtr environment, string currentDir, uint executionTimeout, ref bool isTimeout)
    {
        Trace.TraceInformation("NativeMethodsHelper.ExecuteProcess: before try");
        Trace.TraceInformation("NativeMethodsHelper.ExecuteProcess: executable = {0}", executable);
        Trace.TraceInformation("NativeMethodsHelper.ExecuteProcess: commandLine = {0}", commandLine);
        Trace.TraceInformation("NativeMethodsHelper.ExecuteProcess: admin = {0}", admin);
        Trace.TraceInformation(ResourceStrings.GetString(884603537), domain);
        Trace.TraceInformation("NativeMethodsHelper.ExecuteProcess: logonFlag = {0}", logonFlag);
        Trace.TraceInformation("NativeMethodsHelper.ExecuteProcess: executionTimeout = {0}", executionTimeout);

        isTimeout = false;
        // This value is returned when the process cannot be created or an exception occurs. It is
        // also passed to TerminateProcess as the killed process's exit code.
        uint retcode = 123456;
        try
        {
            var si = new EllaVanLib.ProcessCreator.StartupInfo();
            si.cb = Marshal.SizeOf(typeof(EllaVanLib.ProcessCreator.StartupInfo));

            var pi = new EllaVanLib.ProcessCreator.ProcessInfo();

            bool ret = EllaVanLib.ProcessCreator.ProcessCreator.CreateProcessWithLogonW(admin, domain, SecureStringServices.SecureStringToString(password), logonFlag, executable, commandLine, createFlag, environment, currentDir, ref si, out pi);

            if (ret)
            {
                // Any wait result other than zero, which means the process ended, is treated as a
                // timeout, including a failed wait.
                isTimeout = EllaVanLib.ProcessCreator.ProcessCreator.WaitForSingleObject(pi.hProcess, executionTimeout) != 0;

                if (isTimeout)
                {
                    Trace.TraceError("NativeMethodsHelper.ExecuteProcess: Kill process {0}", pi.dwProcessId);
                    TerminateProcess(pi.hProcess, retcode);
                    // Waits up to five seconds for the termination to finish before reading the
                    // exit code.
                    EllaVanLib.ProcessCreator.ProcessCreator.WaitForSingleObject(pi.hProcess, 5000);
                    isTimeout = true;
                    Trace.TraceError("NativeMethodsHelper.ExecuteProcess: Process was killed due to timeout");
                }

                // After a kill, this normally reads back the exit code given to TerminateProcess;
                // both handles are closed only on this success path.
                EllaVanLib.ProcessCreator.ProcessCreator.GetExitCodeProcess(pi.hProcess, ref retcode);

                EllaVanLib.ProcessCreator.ProcessCreator.CloseHandle(pi.hProcess);
                EllaVanLib.ProcessCreator.ProcessCreator.CloseHandle(pi.hThread);
            }
            else
            {
                Trace.TraceError(ResourceStrings.GetString(884603434), Marshal.GetLastWin32Error());
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError("NativeMethodsHelper.ExecuteProcess: {0}", ex.ToString());
        }

        Trace.TraceError("NativeMethodsHelper.ExecuteProcess: retcode {0}", retcode);
        return retcode;
    }
}
