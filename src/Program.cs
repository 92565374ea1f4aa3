/*
 * Runs a console host for an FtpOverHttpServer built from the Settings values, logging to a file
 * under the user's application data folder. Main sets up the log, prints the key menu and may run
 * an FTP test that must pass before the server is created. It then attaches console handlers to
 * the server's events, starts the server and loops reading keys. Test and TestDirectory connect an
 * FtpClient with the test credentials and print directory listings a limited depth down. A test
 * started by key runs on the thread pool and shares the static m_CancelTest flag with the S key,
 * while MessageLog serves both server and test client.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using FTPOverHttpServer.Properties;
using Valmebex.Communications.FTP;
using Valmebex.Communications.FTP.Http;
using Valmebex.Communications.FTP.Storage;
using System.Linq;

namespace FTPOverHttpServer
{
    class Program
    {
        /// <summary>
        /// Stays null until the server is constructed, so a failure before then leaves nothing for
        /// the finally block to close.
        /// </summary>
        static FtpOverHttpServer Server = null;
        /// <summary>
        /// Set by AssignLogFile; PrintWelcome, LogMessage and the L key all read it, so
        /// AssignLogFile must run first.
        /// </summary>
        static FileInfo LogFile = null;
        
        /// <summary>
        /// Set by the S key on the main thread and read by TestDirectory on a pool thread; Test
        /// clears it at start and end so one cancel affects one run.
        /// </summary>
        static bool m_CancelTest = false;
        static bool m_KeepAlive = true;

        static void Main(string[] args)
        {
            try
            {
                try
                {
                    #region Preliminary

                    try
                    {

                        // AssignLogFile creates the file, then ClearLog deletes it, so each run
                        // starts with an empty log that the first LogMessage recreates.
                        AssignLogFile();
                        ClearLog();

                        LogMessage(DateTime.Now + " Started.");

                    }
                    catch (Exception e)
                    {
                        // If the log location can't be created, exit after a key press; the outer
                        // finally still runs, but Server is null and LogMessage swallows its own
                        // error.
                        Console.WriteLine("Failed to create log file.");
                        Console.WriteLine(e.Message);
                        Console.Write(e.StackTrace);
                        Console.ReadKey();
                        return;
                    }

                    PrintWelcome();

                    // The && short-circuits, so the startup test runs only when TestFTP is set; it
                    // runs before the server exists, so Test skips its error report.
                    if (Settings.Default.TestFTP && !Test())
                    {
                        Console.WriteLine("Press any key to exit.");
                        Console.ReadKey();
                        return;
                    }

                    #endregion

                    #region Server

                    // Create server.
                    Server = new FtpOverHttpServer(Settings.Default.Path,
                                                        Settings.Default.ListenPort,
                                                        new Uri(Settings.Default.FtpServerURI));

                    Server.RequestReceived += Server_RequestReceived;
                    Server.ResponseComplete += Server_ResponseComplete;
                    Server.MessageLog += MessageLog;

                    // Starts server in a background thread.
                    Server.Start();

                    Console.WriteLine();
                    Console.WriteLine("Server started successfully.");
                    Console.WriteLine();

                    // Keep alive for user input.
                    while (m_KeepAlive)
                    {
                        // wait for key press.
                        ConsoleKeyInfo key = Console.ReadKey();
                        Console.WriteLine();

                        switch (key.Key)
                        {
                            // Clear the console.
                            case ConsoleKey.C:

                                Console.Clear();
                                PrintWelcome();

                                break;

                            // Test server.
                            case ConsoleKey.T:

                                // Running the test on the thread pool keeps this loop reading
                                // keys, which is what lets S cancel a test in progress.
                                ThreadPool.QueueUserWorkItem((p) =>
                                {
                                    Test();
                                });

                                break;

                            // Open log.
                            case ConsoleKey.L:

                                // UseShellExecute hands the path to the shell so the log opens in
                                // the program associated with .txt files.
                                Process.Start(new ProcessStartInfo(LogFile.FullName) { UseShellExecute = true });

                                break;

                            // Stop Test.
                            case ConsoleKey.S:

                                m_CancelTest = true;

                                break;

                            case ConsoleKey.R:

                                Restart();

                                break;
                        }
                    }

                    #endregion
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception occured.");
                    Console.WriteLine(e.Message);
                    Console.Write(e.StackTrace);
                    Console.ReadKey();
                }
            }
            finally
            {
                // Runs after normal exit and after the handler above; Server is checked because it
                // may never have been created.
                if (Server != null)
                    Server.Close();

                LogMessage(DateTime.Now + " Closed.");
            }
        }

        #region Utility Methods

        private static void PrintWelcome()
        {
            Console.Write("-- Valmebex FTP-over-HTTP Server v");
            Console.Write(Assembly.GetExecutingAssembly().GetName().Version.ToString());
            Console.WriteLine(" --");
            Console.WriteLine();

            Console.WriteLine("Local address is http://127.0.0.1:" + Settings.Default.ListenPort);
            Console.WriteLine();

            Console.WriteLine(string.Format("Log file avalible at '{0}'.", LogFile.FullName));
            Console.WriteLine();

            Console.WriteLine("You may perform the following actions at any time by pressing the corresponding key.");
            Console.WriteLine("C - clear the console.");
            Console.WriteLine("T - test the server.");
            Console.WriteLine("S - stop test.");
            Console.WriteLine("L - open log file.");
            Console.WriteLine("R - restart server.");
        }

        private static bool Test()
        {
            m_CancelTest = false;

            Console.WriteLine("Starting FTP Server Test.");

            FtpClient client = new FtpClient(new FtpClientSettings(new Uri(Settings.Default.FtpServerURI), 
                                             new System.Net.NetworkCredential(Settings.Default.TestUsername, Settings.Default.TestPassword)));
            client.MessageLog += MessageLog;

            bool result = false;

            // Only the TestFTP setting controls this message, so a test started with T prints
            // nothing here when that setting is false.
            if (Settings.Default.TestFTP)
                Console.WriteLine("Attempting to connect to FTP Server");

            // Starting at the root ("") with depth 2 lists the root, its subdirectories and
            // theirs.
            result = TestDirectory(client, "", 2);

            client.MessageLog -= MessageLog;

            if (!result)
                Console.WriteLine("FTP Server Test failed.");
            else
                Console.WriteLine("FTP Server Test succeeded.");

            client.Close();

            // A cancelled test also returns false, so m_CancelTest keeps cancellations out of the
            // server's error log; Server is null during the startup test.
            if (!result && !m_CancelTest && Server != null)
                Server.LogError(client.GetLastException(), client.Settings);

            m_CancelTest = false;

            return result;
        }

        private static bool TestDirectory(FtpClient client, string path, int recurseDepth)
        {
            // Returning false on cancel makes each enclosing call break its loop and report
            // failure.
            if (m_CancelTest)
                return false;

            bool result = true;

            if ((result = client.Connect(0)))
            {
                string listing;
                DirectoryListingType listingType;

                // At depth 0 this raw listing's outcome is the result; at higher depths the
                // ListDirectory result below replaces it.
                result = client.ListDirectoryRaw(path, out listing, out listingType);

                Console.WriteLine(listing);

                // Example from Test with depth 2: the root recurses with 1 into each subdirectory,
                // and each of those recurses with 0 into its own, which only print raw listings.
                if (recurseDepth > 0)
                {
                    List<FtpStorage> items;

                    if ((result = client.ListDirectory(path, out items)))
                    {
                        foreach (FtpStorage f in items.Where(p => p.IsDirectory))
                        {
                            // The first failing subdirectory stops the loop and its false is
                            // returned.
                            if (!(result = TestDirectory(client, f.FullPath, recurseDepth - 1)))
                                break;
                        }
                    }
                }
            }

            return result;
        }

        private static void Restart()
        {
            // ProcessPath names the program's own executable, not the dll that CommandLine names.
            Process.Start(Environment.ProcessPath);
            // Killing the current process skips Main's finally, so Server.Close and the "Closed."
            // line do not run; the new instance clears the log when it starts.
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Creates and assigns the log file.
        /// </summary>
        private static void AssignLogFile()
        {
            LogFile = new FileInfo(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
                "Valmebex" + Path.DirectorySeparatorChar + "FtpOverHttpServer" + Path.DirectorySeparatorChar + "Log.txt"));

            if (!LogFile.Directory.Exists)
                LogFile.Directory.Create();

            // Append mode creates the file if missing; Close releases the handle at once.
            LogFile.Open(FileMode.Append, FileAccess.Write).Close();
        }

        /// <summary>
        /// Clears the log file.
        /// </summary>
        private static void ClearLog()
        {
            try
            {
                // A failed delete is ignored, leaving the old log to be appended to.
                if (LogFile.Exists)
                    LogFile.Delete();
            }
            catch
            { }
        }

        /// <summary>
        /// Logs a message to the log file.
        /// </summary>
        /// <param name="message">Message content.</param>
        private static void LogMessage(string message)
        {
            try
            {
                // Each message opens, appends and closes the file, so no handle is held between
                // writes; any I/O error drops the message silently.
                using (StreamWriter sw = new StreamWriter(LogFile.Open(FileMode.Append, FileAccess.Write)))
                {
                    sw.WriteLine(message);
                }
            }
            catch
            { }
        }

        #endregion

        #region Server Handlers

        static void Server_ResponseComplete(object sender, HttpResponseCompleteArgs e)
        {
            // The Replace calls turn literal backslash-r and backslash-n sequences in the reply
            // message header into real CR and LF characters before printing.
            Console.WriteLine(string.Format("Request complete- '{0} {1}'.",
                e.Response.Headers["FtpReplyCode"], e.Response.Headers["FtpReplyMessage"].Replace(@"\r", "\r").Replace(@"\n", "\n")));
            
            Console.Write(DateTime.Now + " ");

            if (e.Succeeded)
                Console.WriteLine(string.Format("Success - {0}", e.Response.StatusDescription));
            else
                Console.WriteLine(string.Format("Failed - {0}", e.Response.StatusDescription));

            Console.WriteLine();
        }

        static void Server_RequestReceived(object sender, HttpRequestArgs e)
        {
            // "FTP" is a custom HTTP method; requests with methods other than FTP and GET print
            // nothing.
            if (e.Request.HttpMethod == "FTP")
                Console.WriteLine(string.Format("Command received - '{0}'.", e.Request.Headers["FtpCommand"]));
            else if (e.Request.HttpMethod == "GET")
                Console.WriteLine(DateTime.Now + " Http request received, sending server information.");

        }

        static void MessageLog(FtpClientSettings settings, FtpClient.MessageState state, DateTime dt, string message)
        {
            Console.WriteLine(message);

            // Every message reaches the console, but only TransferInformation messages are
            // appended to the log file.
            if (state == FtpClient.MessageState.TransferInformation)
                LogMessage(message);
        }

        #endregion
    }
}
