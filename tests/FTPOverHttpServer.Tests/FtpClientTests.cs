using System;
using System.IO;
using System.Reflection;
using FTPOverHttpServer.Properties;
using Valmebex.Communications.FTP;
using Valmebex.Communications.FTP.Http;
using Xunit;

namespace FTPOverHttpServer.Tests
{
    public class FtpClientTests : IClassFixture<PyFtpServer>
    {
        private readonly PyFtpServer m_Ftp;

        public FtpClientTests(PyFtpServer ftp)
        {
            m_Ftp = ftp;
        }

        /// <summary>
        ///     Runs Program's own T job with the given password; <c>output</c> is what it printed.
        /// </summary>
        private bool Test(string password, out string output)
        {
            Settings.Default["FtpServerURI"] = m_Ftp.Uri.ToString();
            Settings.Default["TestUsername"] = PyFtpServer.User;
            Settings.Default["TestPassword"] = password;

            StringWriter console = new StringWriter();
            Console.SetOut(console);
            bool result = (bool)typeof(Program).GetMethod("Test", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            output = console.ToString();
            return result;
        }

        [Fact]
        public void TestListsTwoLevelsOfDirectories()
        {
            string output;
            Assert.True(Test(PyFtpServer.Password, out output));
            Assert.Contains("b.txt", output);
            Assert.Contains("c.txt", output);
        }

        [Fact]
        public void TestWithAWrongPasswordLogsTheRefusal()
        {
            // With a server to log to, Program.Test hands it the client's last exception.
            FieldInfo field = typeof(Program).GetField("Server", BindingFlags.NonPublic | BindingFlags.Static);
            FtpOverHttpServer server = new FtpOverHttpServer("ftp", 0, m_Ftp.Uri);
            string error = null, output;
            server.MessageLog += (settings, state, dt, message) => error = message;
            field.SetValue(null, server);

            Assert.False(Test("wrong", out output));
            field.SetValue(null, null);
            Assert.Contains("530", error);
        }

        [Fact]
        public void ParseListingReadsUnixAndWindowsLines()
        {
            DirectoryListingType type;
            var items = FtpClient.ParseListing("pub", "total 8\r\ndrwxr-xr-x 2 owner group 4096 Jan 01 12:00 .\r\n"
                + "drwxr-xr-x 2 owner group 4096 Jan 01 12:00 my dir\r\n-rw-r--r-- 1 owner group 12 Mar 5  2020 a.txt\r\n", out type);
            Assert.Equal(DirectoryListingType.Unix, type);
            Assert.Equal(new[] { "pub/my dir:True", "pub/a.txt:False" }, items.ConvertAll(f => f.FullPath + ":" + f.IsDirectory));

            items = FtpClient.ParseListing("", "01-01-20  12:00PM       <DIR>          my dir\r\n02-03-2021  09:15AM  1024 a.txt\r\n", out type);
            Assert.Equal(DirectoryListingType.Windows, type);
            Assert.Equal(new[] { "my dir:True", "a.txt:False" }, items.ConvertAll(f => f.FullPath + ":" + f.IsDirectory));
        }
    }
}
