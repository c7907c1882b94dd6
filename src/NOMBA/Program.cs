/*
 * Entry point of a Windows Forms program: it sets up tracing, the event-log source, thread pool
 * limits and the scheduler job name, then chooses a GUI or non-GUI run from the first command-line
 * argument. A license helper is built from the product code and that choice, and in the full
 * version a failed license check ends the program. With a GUI, FillAbout fills the About data from
 * the license helper, scheduled-task parameters are parsed into the shared TaskInfo, and either
 * the report viewer or the main dialog runs. Without a GUI, a notifier handles the arguments.
 * Exceptions are traced, and shown only when a GUI was chosen.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using EllaVanLib;
using System.Diagnostics;
using EllaVanLib.TaskScheduler;
using Microsoft.Win32;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

using System.DirectoryServices;

namespace NOMBA
{
    static class Program
    {
        public static int ProductId = 4;
        public static int DBVersion = 2;

        public static string ProductCode = "Non-owner Mailbox Access Reporter for Exchange";
        public static ProductType m_ProductType = ProductType.ptNOMBA;
        public static bool m_bFullVersion = false;
        /// <summary>
        /// Single shared task description; Main fills it from the scheduler's command-line
        /// parameters before handing it to a dialog.
        /// </summary>
        public static CTaskInfo TaskInfo = new CTaskInfo();

        /// <summary>
        /// Assigned in Main before FillAbout runs, which reads it twice, so FillAbout must not be
        /// called earlier.
        /// </summary>
        public static LicenseHelper m_lh;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main( string[] args )
        {
            // Declared outside the try so the catch can use it; an exception thrown before the
            // argument check leaves it false, so such errors are only traced.
            bool bShowGUI = false;

            try
            {
                //-----------------------------------------------------------
                // Logging.
                //-----------------------------------------------------------
                TraceHelper.InitTracing();
                Trace.TraceInformation( "" );                    
                Trace.TraceInformation( "" );
                Trace.TraceInformation( "Program start." );                
                Trace.TraceInformation( "args=" + args.ToString() );


                //-----------------------
                // Init CEventLog.
                //-----------------------
                CEventLog.SetSourceId("Northwind Non-owner Mailbox Access Reporter for Exchange");
                Trace.TraceInformation("CEventLog.SetSourceId done.");

                // Caps the pool at 10 worker and 10 I/O threads and keeps at least 5 of each
                // ready.
                ThreadPool.SetMaxThreads(10, 10);
                ThreadPool.SetMinThreads(5, 5);

                Trace.TraceInformation("ThreadPool.SetMinThreads done.");
                
                //-----------------------
                string strBaseSchedulerNameForEvents = "Northwind Non-owner Mailbox Access Reporter for Exchange";
                // Passed to LicenseHelper together with the base name above.
                string[] strArrayBaseSchedulerNameForEvents = { "NOMBA" };

                CScheduledTaskMaster.SetJobName(strBaseSchedulerNameForEvents);
                Trace.TraceInformation("CScheduledTaskMaster.SetJobName done.");

                // Decides below whether the license is checked and whether "/import" skips the
                // dialogs.
                m_bFullVersion = AD_Utils.IsFullVersion(ProductCode);
                Trace.TraceInformation("EllaVanLib.AD_Utils.IsFullVersion done.");

                //-------------------
                Application.EnableVisualStyles();
                Trace.TraceInformation("Application.EnableVisualStyles done.");

                Application.SetCompatibleTextRenderingDefault(false);
                Trace.TraceInformation("Application.SetCompatibleTextRenderingDefault done.");
                //-------------------
                
                if (args.Length == 0 || args[0].CompareTo("/nomba") == 0 || args[0].CompareTo("/setupnomba") == 0 || args[0].CompareTo("/viewer") == 0 || args[0].CompareTo("//test") == 0 || args[0].CompareTo("/import") == 0)
                {
                    // CompareTo is a case-sensitive culture comparison, so "/viewer" sets this but
                    // "/VIEWER" does not and goes to the notifier path.
                    bShowGUI = true;
                }

                // The GUI flag is stored in the helper and read back below as m_lh.bShowGUI.
                m_lh = new LicenseHelper(
                                         ProductCode,
                                         strBaseSchedulerNameForEvents,
                                         strArrayBaseSchedulerNameForEvents,
                                         bShowGUI,
                                         m_bFullVersion
                                        );
                Trace.TraceInformation("new EllaVanLib.LicenseHelper done.");

                if (m_bFullVersion == true)
                {
                    // The non-full version skips the license check entirely.
                    if (m_lh.CheckLicense() == false)
                    {
                        // An evaluation-finished mail is sent only for non-GUI runs, since GUI
                        // runs have no interactive user to inform otherwise.
                        if (m_lh.bShowGUI == false && m_lh.IsEval() == true)
                        {
                            CNotifier notifier = new CNotifier();
                            notifier.SendMail_EvalFinished(args);
                        }
                        
                        // Ends the program without running any dialog or notifier.
                        return;
                    }
                }

                if (bShowGUI == true)
                {
                    Trace.TraceInformation("bShowGUI=True");

                    FillAbout();
                    Trace.TraceInformation("FillAbout() done.");

                    CTaskInfo ti = TaskInfo;
                    Trace.TraceInformation("CTaskInfo done.");

                    // Parameters come from the scheduler, not from args; ti is the same object as
                    // TaskInfo, so the dialogs see the parsed values.
                    CmdLineParser.ParseParams(CScheduledTaskMaster.GetCmdLineParameters(), ti);
                    Trace.TraceInformation("CmdLineParser.ParseParams done.");

                    //-------------------
                    if (args.Length > 0 && args[0].StartsWith("/setup") == true)
                    {
                        // Among the GUI switches only "/setupnomba" has this prefix, so only it
                        // makes the dialog topmost.
                        ti.bTopmost = true;
                    }
                    //-------------------

                    if (args.Length >0 && args[0].CompareTo("/viewer") == 0)
                    {
                        ReportDlg rd = new ReportDlg(ti);

                        if (rd != null && rd.m_ti != null)
                            Application.Run(rd);
                    }
                    else
                    {
                        // In the full version "/import" runs nothing here; in the non-full version
                        // it falls to the message below.
                        if (!(m_bFullVersion == true && args.Length > 0 && args[0].CompareTo("/import") == 0))
                        {
                            if (args.Length > 0 && (args[0].CompareTo("/nomba") == 0 || args[0].CompareTo("/setupnomba") == 0))
                            {
                                Trace.TraceInformation("befor Application.Run(new MainDlg(ti));.");
                                
                                Application.Run(new MainDlg(ti));

                                Trace.TraceInformation("Application.Run(new MainDlg(ti)); done.");
                            }
                            else
                            {
                                // Reached with no arguments, with "//test", or with "/import"
                                // outside the full version.
                                if (args.Length == 0)
                                {
                                    MessageBox.Show(NOMBA.Properties.Resources.STR_NO_CMDLINE, NOMBA.Properties.Resources.STR_ERROR_WORD, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                                else
                                {
                                    MessageBox.Show(NOMBA.Properties.Resources.STR_NO_CMDLINE, NOMBA.Properties.Resources.STR_ERROR_WORD, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                        }
                    }
                }
                else
                {
                    Trace.TraceInformation("bShowGUI=False");
                    
                    CNotifier notifier = new CNotifier();
                    // Handles every first argument not in the GUI list, such as scheduler-launched
                    // runs.
                    notifier.Run(args);
                }
            }
            catch (Exception e)
            {
                // Combines the exception message and stack trace so the trace log and the message
                // box carry the same text.
                string stError = "Error occured. Please send this information to Northwind technical support at http://www.northwind.example/support: " + e.Message + "\n" + e.StackTrace + "\n";
                Trace.TraceInformation(stError);

                if (bShowGUI == true)
                    MessageBox.Show(stError, NOMBA.Properties.Resources.STR_ERROR_WORD, MessageBoxButtons.OK, MessageBoxIcon.Error);

                return;
            }
        }

        /// <summary>
        /// Fills the About dialog data from the assembly, embedded resources and the license
        /// helper, logging each step so a failure can be located in the trace.
        /// </summary>
        public static void FillAbout()
        {
            About.SetProductInfoByAssembly();
            Trace.TraceInformation("About.SetProductInfoByAssembly done.");

            About.iconImage = NOMBA.Properties.Resources.nomba.ToBitmap();
            Trace.TraceInformation("About.iconImage done.");
            
            // Reads m_lh, which Main assigns before calling this method.
            About.SetProductTypeAndStatus(Program.m_lh);
            Trace.TraceInformation("About.SetProductTypeAndStatus done.");

            About.SetUrlsDefault("nomba");
            Trace.TraceInformation("About.SetUrlsDefault done.");

            About.SetTechSupportDefault();
            Trace.TraceInformation("About.SetTechSupportDefault done.");

            About.SetCheckLicenseInfo(Program.m_lh);
            Trace.TraceInformation("About.SetCheckLicenseInfo done.");
        }        
    }
}
