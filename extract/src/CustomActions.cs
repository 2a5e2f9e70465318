/*
 * A Windows Installer custom action that reads a pipe-separated CustomActionData string and, for
 * each semicolon-separated archive name, finds the archive in one of two folders and extracts it
 * into a target folder. It reports progress as installer status text. Extraction runs
 * asynchronously, and the action thread blocks on an event until the finished handler signals it.
 * A missing archive or any exception shows a message box and fails the action, while archives
 * extracted earlier stay in place.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Deployment.WindowsInstaller;
using SevenZip;
using System.Threading;

namespace extract
{
    public class CustomActions
    {
        /// <summary>
        /// Set by extract, and it must be set before StatusMessage runs. Progress events call
        /// StatusMessage, which reaches the session through this field.
        /// </summary>
        public static Session AISession; // Need to be able to access the AISession object from static class functions

        /// <summary>
        /// Sends one ActionStart message per call, whose description (field 2) becomes the
        /// installer status text.
        /// </summary>
        public static void StatusMessage(string status)
        {
            // Show status message
            Record record = new Record(3);
            record[1] = "callAddProgressInfo";
            record[2] = status;
            // Field 3 is the template that ActionData records for this action would fill.
            record[3] = "Incrementing tick [1] of [2]";

            AISession.Message(InstallMessage.ActionStart, record);
            Application.DoEvents();
        }

        [CustomAction]
        public static ActionResult extract(Session session)
        {
            // Set up the static AISession object to be able to update messages/status
            AISession = session;

            // Field 0 is a user-mode folder and field 1 is the installation folder, which also
            // holds 7z.dll. Field 3 is the extract folder and field 4 lists the file names. Paths
            // are joined by plain concatenation, so the folder fields need trailing separators.
            string CustomActionData = AISession["CustomActionData"];
            string[] values = CustomActionData.Split('|');

            string[] filenames = values[4].Split(';');

            string userMessage = "";
            string archivePath = "";

            foreach (string filename in filenames)
            {
                string UserModeDatPath;
                string InstallationDatPath;
                string ExtractFolder;

                // Empty entries, such as the one after a trailing semicolon in "a.7z;", are
                // skipped.
                if (0 == filename.Length) continue;

                // Calculate file paths
                UserModeDatPath = values[0] + filename;
                InstallationDatPath = values[1] + filename;
                ExtractFolder = values[3];

                // Create File Directory if it doesn't exist
                Directory.CreateDirectory(ExtractFolder);

                // When both copies exist, the user-mode copy is used.
                if (File.Exists(UserModeDatPath))
                {
                    archivePath = UserModeDatPath;
                }
                else if (File.Exists(InstallationDatPath))
                {
                    archivePath = InstallationDatPath;
                }
                else
                {
                    MessageBox.Show("Extraction Error: Cannot find archive file", "Starry Night");
                    return ActionResult.Failure;
                }
                var archiveNameParts = filename.Split('.');
                // For "data.part1.7z" the displayed name is "data".
                userMessage = "Extracting " + archiveNameParts[0];

                StatusMessage(userMessage);
                try
                {
                    
                    SevenZipBase.SetLibraryPath(values[1] + "7z.dll");

                    SevenZipExtractor archive_extractor = new SevenZipExtractor(archivePath);
                    AutoResetEvent notifier = new AutoResetEvent(false);
                    
                    EventHandler<EventArgs> extractComplete =
                        (object sender, EventArgs args) =>
                        {
                            // After the pause, setting the event releases WaitOne below. Until
                            // then the extractor must not be disposed.
                            Thread.Sleep(1000);
                            notifier.Set();
                        };

                    archive_extractor.ExtractionFinished += extractComplete;

                    var extractProgress =
                        new EventHandler<ProgressEventArgs>((object sender, ProgressEventArgs e) =>
                        {
                            userMessage = "Extracting " + archiveNameParts[0] + ": " + e.PercentDone + "% completed";
                            StatusMessage(userMessage);
                        });


                    archive_extractor.Extracting += extractProgress;
                    archive_extractor.BeginExtractArchive(ExtractFolder);

                    notifier.WaitOne();
                    archive_extractor.Dispose();

                    // Only the installation-folder copy is deleted, even when the user-mode copy
                    // was the one extracted.
                    if (File.Exists(InstallationDatPath))
                    {
                        File.Delete(InstallationDatPath);
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("Extraction Error: " + e.Message, "Starry Night");
                    return ActionResult.Failure;
                }
            }

            return ActionResult.Success;
        }
    }
}
