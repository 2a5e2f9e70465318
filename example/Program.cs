/*
 * Runs one custom action from the command line, standing in for the installer. The first argument
 * picks download or extract, and the second becomes the session's CustomActionData. The exit code
 * is 2 for bad usage, 1 for a Failure result and 0 for Success.
 */
using System;
using Microsoft.Deployment.WindowsInstaller;

namespace example
{
    // Plays the installer's part: makes a Session with the given CustomActionData and calls one custom action.
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || (args[0] != "download" && args[0] != "extract"))
            {
                Console.Error.WriteLine("usage: example.exe download|extract \"CUSTOMACTIONDATA\"");
                return 2;
            }
            Session session = new Session();
            session["CustomActionData"] = args[1];
            ActionResult result = args[0] == "download"
                ? download.CustomActions.download(session)
                : extract.CustomActions.extract(session);
            Console.WriteLine(result);
            return result == ActionResult.Success ? 0 : 1;
        }
    }
}
