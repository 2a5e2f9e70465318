/*
 * Checks the extract custom action on real 7z archives built with the 7zz command. It must unpack
 * data.pak.7z into the extract folder and prefer the user folder's copy over the install folder's.
 * It must also delete the installed archive after unpacking it, and fail without writing anything
 * when neither folder holds the archive.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;

namespace tests
{
    public class ExtractTests
    {
        // Makes a 7z archive with Debian's 7zz that holds sub/inner.txt with the given text.
        private static void MakeArchive(string archive, string text)
        {
            string source = Installer.NewFolder();
            Directory.CreateDirectory(source + "sub");
            File.WriteAllText(source + "sub/inner.txt", text);
            // Running in the source folder stores the entry as sub/inner.txt, and -bd turns off
            // 7zz's progress indicator.
            Process zip = Process.Start(new ProcessStartInfo("7zz", "a -bd \"" + archive + "\" sub") { WorkingDirectory = source, UseShellExecute = false, RedirectStandardOutput = true });
            // Draining the redirected output before WaitForExit keeps 7zz from blocking on a full
            // pipe.
            zip.StandardOutput.ReadToEnd();
            zip.WaitForExit();
            Assert.Equal(0, zip.ExitCode);
        }

        private static ActionResult Extract(string user, string install, string extractFolder, out string messages)
        {
            // The third field is left empty, in the slot where the download test passes its base
            // address.
            return Installer.Run(extract.CustomActions.extract, user + "|" + install + "||" + extractFolder + "|data.pak.7z;", out messages);
        }

        [Fact]
        public void ExtractsTheInstalledArchiveAndDeletesIt()
        {
            string user = Installer.NewFolder(), install = Installer.NewFolder();
            // The data/ subfolder does not exist beforehand, so the action has to create it.
            string extractFolder = Installer.NewFolder() + "data/";
            MakeArchive(install + "data.pak.7z", "installed");

            string messages;
            Assert.Equal(ActionResult.Success, Extract(user, install, extractFolder, out messages));
            Assert.Equal("installed", File.ReadAllText(extractFolder + "sub/inner.txt"));
            Assert.False(File.Exists(install + "data.pak.7z"));
            Assert.Contains("Extracting data", messages);
        }

        [Fact]
        public void TheUserFolderCopyComesFirstAndAMissingArchiveFails()
        {
            string user = Installer.NewFolder(), install = Installer.NewFolder();
            string extractFolder = Installer.NewFolder();
            MakeArchive(user + "data.pak.7z", "user");
            MakeArchive(install + "data.pak.7z", "installed");
            string messages;

            Assert.Equal(ActionResult.Success, Extract(user, install, extractFolder, out messages));
            Assert.Equal("user", File.ReadAllText(extractFolder + "sub/inner.txt"));

            string empty = Installer.NewFolder(), nothingExtracted = Installer.NewFolder();
            // One empty folder serves as both the user and install folder, so no archive can be
            // found.
            Assert.Equal(ActionResult.Failure, Extract(empty, empty, nothingExtracted, out messages));
            Assert.Empty(Directory.GetFileSystemEntries(nothingExtracted));
        }
    }
}
