/*
 * Runs the download custom action against a local HTTP server and checks which files it fetches,
 * where they land and what it reports. Each run passes CustomActionData as the user folder,
 * install folder, base address and a semicolon-separated file list, joined by bars. The server
 * thread records every request path, so the test can show that a file already in the user folder
 * is never fetched.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;

namespace tests
{
    public class DownloadTests
    {
        [Fact]
        public void DownloadsEachListedFileNotInTheUserFolder()
        {
            string user = Installer.NewFolder(), install = Installer.NewFolder();
            // This file sits in the user folder, so the asserts require that the action neither
            // requests it nor copies it to the install folder.
            File.WriteAllText(user + "skipped.txt", "user copy");
            byte[] served = Encoding.UTF8.GetBytes("served bytes");
            List<string> requested = new List<string>();

            // Binding port 0 lets the system pick a free port, and stopping the probe at once
            // frees that port for the HttpListener.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            HttpListener server = new HttpListener();
            server.Prefixes.Add(address);
            server.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    // Closing the server in the finally below makes GetContext throw, which ends
                    // this loop.
                    try { context = server.GetContext(); } catch { return; }
                    lock (requested) requested.Add(context.Request.Url.AbsolutePath);
                    // Every path except /data.pak gets 404, so the missing.pak run must report
                    // Failure.
                    if (context.Request.Url.AbsolutePath != "/data.pak") context.Response.StatusCode = 404;
                    else
                    {
                        context.Response.ContentLength64 = served.Length;
                        context.Response.OutputStream.Write(served, 0, served.Length);
                    }
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();

            string messages;
            ActionResult result, missing;
            try
            {
                result = Installer.Run(download.CustomActions.download,
                    user + "|" + install + "|" + address + "|data.pak;skipped.txt;", out messages);
                // An error status from the server is a failure, not a completed download.
                string failedMessages;
                missing = Installer.Run(download.CustomActions.download, user + "|" + install + "|" + address + "|missing.pak", out failedMessages);
            }
            finally { server.Close(); }

            Assert.Equal(ActionResult.Success, result);
            Assert.Equal(served, File.ReadAllBytes(install + "data.pak"));
            Assert.False(File.Exists(install + "skipped.txt"));
            // Order matters here, and neither skipped.txt nor the empty entry after the trailing
            // semicolon may add a request.
            Assert.Equal(new[] { "/data.pak", "/missing.pak" }, requested);
            Assert.Contains("Download completed", messages);
            Assert.Equal(ActionResult.Failure, missing);
        }

        [Fact]
        public void ABaseThatIsNotAnAddressFails()
        {
            string user = Installer.NewFolder(), install = Installer.NewFolder();
            string messages;
            Assert.Equal(ActionResult.Failure,
                Installer.Run(download.CustomActions.download, user + "|" + install + "|not an address|data.pak", out messages));
        }
    }
}
