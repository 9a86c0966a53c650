// The host's part, in short: builds the host around the plug-in, runs one service of the system
// device by its id (or shows the confirmation dialog) and prints each element of the reply.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ATV32SystemServices.Loader;
using DD.FM.Architecture;
using GUILibraryInterfaces.DialogBox;
using HostStandIn;

namespace Example
{
    public static class Program
    {
        private const string Usage =
            "usage: Example DRIVE_FILE [--no-project] SERVICE_ID [ARGUMENT...]\n" +
            "       Example DRIVE_FILE --confirm LINE1 LINE2 STYLE TITLE\n" +
            "An argument @FILE stands for that file's text. Dialog answers are read from standard input.";

        /// <summary>
        /// Returns 2 when too few words are given, 1 when the reply is null, and 0 after it prints
        /// the reply.
        /// </summary>
        public static int Main(string[] args)
        {
            List<string> words = args.ToList();
            // List.Remove drops only the first "--no-project", wherever it stands, so the
            // positions below count without it. The project exists unless the flag was given.
            bool projectExists = !words.Remove("--no-project");
            // The words needed are the drive file and either a service id or "--confirm".
            if (words.Count < 2)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            Host host = Host.Build(typeof(LoaderGetProtocolID).Assembly, words[0], projectExists, Console.In, Console.Out);
            // Every word after the service id becomes an argument. A word such as "@in.txt"
            // becomes the whole text of in.txt, and any other word is passed as a string.
            object[] arguments = words.Skip(2).Select(w => (object)(w.StartsWith("@") ? File.ReadAllText(w.Substring(1)) : w)).ToArray();
            // With --confirm, the four arguments are taken in order as LINE1, LINE2, STYLE and
            // TITLE. STYLE is parsed by its DialogBoxStyle name, for example "YesNo".
            object[] reply = words[1] == "--confirm"
                ? host.FunctionManager.DisplayComplexDialogBox("ServiceAuthorizationAttentionMessageBox",
                    new List<string> { (string)arguments[0], (string)arguments[1] }, Enum.Parse(typeof(DialogBoxStyle), (string)arguments[2]), arguments[3])
                : host.SystemDevice.ExecuteSynchronousDeviceService(words[1], arguments);
            if (reply == null)
            {
                Console.WriteLine("null");
                return 1;
            }
            foreach (object element in reply)
            {
                // Each element of the reply is printed on its own line, with arrays in brackets
                // and other objects as their public properties.
                Console.WriteLine(FunctionsManagerBrick.Describe(element));
            }
            return 0;
        }
    }
}
