using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;

// Both actions keep their session in a static field and write to the one console.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    // Plays the installer's part as the example does, and reads what reached the session.
    public static class Installer
    {
        public static ActionResult Run(Func<Session, ActionResult> action, string customActionData, out string messages)
        {
            Session session = new Session();
            session["CustomActionData"] = customActionData;
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(output));
            // An error path shows a message box, which waits until it is closed.
            using (Timer closer = new Timer { Interval = 200 })
            {
                closer.Tick += (sender, e) => { foreach (Form box in Application.OpenForms.Cast<Form>().ToList()) box.Close(); };
                closer.Start();
                try { return action(session); }
                finally { Console.SetOut(console); messages = output.ToString(); }
            }
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
