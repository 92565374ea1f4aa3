using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Valmebex.Communications.FTP.Http;
using Xunit;

namespace FTPOverHttpServer.Tests
{
    public class FtpOverHttpServerTests : IClassFixture<PyFtpServer>, IDisposable
    {
        private readonly PyFtpServer m_Ftp;
        private readonly FtpOverHttpServer m_Server;
        private readonly HttpClient m_Http;
        private readonly List<bool> m_Completed = new List<bool>();
        private int m_Received = 0;

        public FtpOverHttpServerTests(PyFtpServer ftp)
        {
            int port = PyFtpServer.FreePort();
            m_Ftp = ftp;
            m_Server = new FtpOverHttpServer("ftp", port, ftp.Uri);
            m_Server.RequestReceived += (s, e) => m_Received++;
            m_Server.ResponseComplete += (s, e) => m_Completed.Add(e.Succeeded);
            m_Server.Start();
            m_Http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port + "/ftp/") };
        }

        public void Dispose()
        {
            m_Server.Close();
        }

        private HttpResponseMessage Ftp(string command, string body = "")
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("FTP"), "") { Content = new StringContent(body) };
            request.Headers.Add("FtpCommand", command);
            request.Headers.Add("FtpUsername", PyFtpServer.User);
            request.Headers.Add("FtpPassword", PyFtpServer.Password);
            return m_Http.Send(request);
        }

        /// <summary>
        ///     Requests are served one at a time, so once a GET is answered, every request before it
        ///     has raised ResponseComplete.
        /// </summary>
        private Task<string> Get()
        {
            return m_Http.GetStringAsync("");
        }

        [Fact]
        public async Task RelaysCommandsWithTheirData()
        {
            HttpResponseMessage list = Ftp("LIST sub dir");
            Assert.Equal(HttpStatusCode.OK, list.StatusCode);
            Assert.Equal("226", list.Headers.GetValues("FtpReplyCode").Single());
            Assert.Contains("b.txt", await list.Content.ReadAsStringAsync());

            Assert.Equal("alpha", await Ftp("RETR a.txt").Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.OK, Ftp("STOR up.txt", "uploaded").StatusCode);
            Assert.Equal("uploaded", File.ReadAllText(Path.Combine(m_Ftp.Folder, "up.txt")));

            await Get();
            Assert.Equal(4, m_Received);
            Assert.Equal(new[] { true, true, true }, m_Completed);
        }

        [Fact]
        public async Task RefusedOrMissingCommandsFail()
        {
            HttpResponseMessage missing = Ftp("RETR missing.txt");
            Assert.Equal(HttpStatusCode.BadGateway, missing.StatusCode);
            Assert.Equal("550", missing.Headers.GetValues("FtpReplyCode").Single());

            HttpResponseMessage none = Ftp("");
            Assert.Equal(HttpStatusCode.BadRequest, none.StatusCode);
            Assert.Contains("FtpCommand", none.Headers.GetValues("FtpReplyMessage").Single());

            await Get();
            Assert.Equal(new[] { false, false }, m_Completed);
        }

        [Fact]
        public async Task GetNamesTheFtpServer()
        {
            Assert.Contains(m_Ftp.Uri.ToString(), await Get());
        }
    }
}
