using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FTPOverHttpServer.Tests
{
    /// <summary>
    ///     A real FTP server (pyftpdlib) on a free loopback port, serving a temporary folder with
    ///     files and two levels of directories.
    /// </summary>
    public class PyFtpServer : IDisposable
    {
        public const string User = "tester", Password = "secret";

        public readonly string Folder = Directory.CreateTempSubdirectory().FullName;
        public readonly Uri Uri = new Uri("ftp://127.0.0.1:" + FreePort());
        private readonly Process m_Process;

        public PyFtpServer()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "sub dir", "deep"));
            File.WriteAllText(Path.Combine(Folder, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(Folder, "sub dir", "b.txt"), "beta");
            File.WriteAllText(Path.Combine(Folder, "sub dir", "deep", "c.txt"), "gamma");

            m_Process = Process.Start("/usr/bin/python3", new[] { "-m", "pyftpdlib", "-i", "127.0.0.1", "-p", Uri.Port.ToString(),
                "-d", Folder, "-u", User, "-P", Password, "-w" });

            for (int i = 0; ; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", Uri.Port).Close();
                    return;
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            m_Process.Kill();
            m_Process.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }
}
