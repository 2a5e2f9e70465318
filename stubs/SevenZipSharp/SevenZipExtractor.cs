// Replacement for the members of SevenZipSharp (namespace SevenZip) that the extract action calls.
// SevenZipSharp drives the native Windows 7z.dll; here SharpCompress reads the 7z archive in managed code.
using System;
using System.Linq;
using System.Threading;
using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Common;

namespace SevenZip
{
    public abstract class SevenZipBase
    {
        // Kept only: SharpCompress needs no native library.
        private static string libraryPath;

        public static void SetLibraryPath(string libraryPath)
        {
            SevenZipBase.libraryPath = libraryPath;
        }
    }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(byte percentDone)
        {
            PercentDone = percentDone;
        }

        public byte PercentDone { get; private set; }
    }

    public class SevenZipExtractor : IDisposable
    {
        private readonly SevenZipArchive archive;

        public event EventHandler<ProgressEventArgs> Extracting;
        public event EventHandler<EventArgs> ExtractionFinished;

        public SevenZipExtractor(string archiveFullName)
        {
            archive = SevenZipArchive.Open(archiveFullName);
        }

        // Unpacks every entry into directory on another thread, raising Extracting after each entry
        // and ExtractionFinished at the end.
        public void BeginExtractArchive(string directory)
        {
            new Thread(() =>
            {
                var entries = archive.Entries.ToList();
                for (int i = 0; i < entries.Count; i++)
                {
                    entries[i].WriteToDirectory(directory, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
                    if (Extracting != null) Extracting(this, new ProgressEventArgs((byte)((i + 1) * 100 / entries.Count)));
                }
                if (ExtractionFinished != null) ExtractionFinished(this, EventArgs.Empty);
            }).Start();
        }

        // Closes the archive file, as the caller does once extraction has finished.
        public void Dispose()
        {
            archive.Dispose();
        }
    }
}
