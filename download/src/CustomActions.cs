/*
 * Downloads each file named in the installer's CustomActionData into a target folder, unless a
 * copy already sits in a separate folder. The download action splits that data on '|', fetches the
 * files one at a time with WebClient, and blocks on an event until the completion handler signals.
 * Progress goes through StatusMessage, which sends ActionStart records through the session held in
 * the static AISession field. Because download sets that field first, StatusMessage must not run
 * before it. Any failure shows a message box and returns Failure, so later files are not fetched.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Threading;

namespace download
{
    public class CustomActions
    {
        public static Session AISession;    // value will get passed in to the download custom action on CA execution
        
        // this routine is used to set the extra message that is displayed with the progress bar
        public static void StatusMessage(string status)
        {
            Record record = new Record(3);
            record[1] = "callAddProgressInfo";
            record[2] = status;
            record[3] = "Incrementing tick [1] of [2]";
            CustomActions.AISession.Message(InstallMessage.ActionStart, record);
            Application.DoEvents();
        }

        [CustomAction]
        public static ActionResult download(Session session)
        {
            CustomActions.AISession = session;
            string customActionData = CustomActions.AISession["CustomActionData"];
            // Field 0 is the folder checked for an existing copy, field 1 the folder written to,
            // field 2 the base URL and field 3 the ';'-separated file names. Each is joined to a
            // name by plain concatenation, so fields 0 to 2 need a trailing separator.
            string[] customActionDataParts = customActionData.Split('|');

            string[] filesToDownload = customActionDataParts[3].Split(';');
            foreach (string fileName in filesToDownload)
            {
                if (fileName.Length <= 0) continue;
                string path = customActionDataParts[0] + fileName;
                // A copy already in the field-0 folder means this file is not downloaded again.
                if (File.Exists(path)) continue;
                try
                {
                    string address = customActionDataParts[2] + fileName;
                    string fileLocation = customActionDataParts[1] + fileName;
                    // Clears any earlier file at the target before the new download writes there.
                    File.Delete(fileLocation);
                    WebClient webClient = new WebClient();
                    Uri url = new Uri(address);

                    AutoResetEvent notifier = new AutoResetEvent(false);
                    webClient.Encoding = System.Text.Encoding.UTF8;

                    DateTime lastUpdateTime = DateTime.MinValue;
                    Exception downloadError = null;

                    // when the download progress changes, call our routine which updates the status message
                    webClient.DownloadProgressChanged += delegate(object sender, DownloadProgressChangedEventArgs e)
                    {
                        // Status updates are limited to about one per second, and the first event
                        // always updates. For example, with the first event at t0, an event at
                        // t0+1.3s passes and moves lastUpdateTime to t0+1s. The next update is
                        // then allowed from t0+2s, which keeps a one-second grid.
                        if (lastUpdateTime == DateTime.MinValue || DateTime.Now >= lastUpdateTime.AddSeconds(1))
                        {
                            if (lastUpdateTime == DateTime.MinValue)
                                lastUpdateTime = DateTime.Now;
                            else
                                lastUpdateTime = lastUpdateTime.AddSeconds(1);

                            string[] fileNameParts = fileName.Split('.');
                            // 1048576 is 2^20 bytes; "0.##" shows 1572864 bytes as 1.5.
                            string progressStatus = (e.BytesReceived / 1048576.0).ToString("0.##"); // convert from bytes to Mb
                            string totalBytes = (e.TotalBytesToReceive / 1048576.0).ToString("0.##");
                            string message = "Downloading " + fileNameParts[0] + ": " + e.ProgressPercentage + "% "
                                + "(" + progressStatus + "MB" + " of " + totalBytes + "MB)";
                            StatusMessage(message);
                        }
                    };

                    webClient.DownloadFileCompleted += delegate(object sender, AsyncCompletedEventArgs e)
                    {
                        downloadError = e.Error;
                        notifier.Set();
                    };

                    webClient.DownloadFileAsync(url, fileLocation);

                    notifier.WaitOne();      // wait for the download to happen
                    // Rethrows the error captured by the completion handler so the catch below
                    // reports it.
                    if (downloadError != null) throw downloadError;

                    StatusMessage("Download completed");
                }
                catch (Exception ex)
                {
                    // something bad happened
                    MessageBox.Show("Download Error: " + ex.Message, "Starry Night");
                    return ActionResult.Failure;
                }
            }
  
            // everything went according to plan
            return ActionResult.Success;
        }
    }
}
