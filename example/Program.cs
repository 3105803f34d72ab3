// The host's part: loads the power switch plug-in, creates one block "PowerSwitch#1" through the
// host stand-in and runs the commands given as arguments, in order.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using torneTec.HostStandIn;

namespace Example
{
    public static class Program
    {
        private const string PluginFile = "torneTec.Hcs.IOFcnLib.Plugin.TypeA.PowerSwitch.dll";

        public static int Main(string[] args)
        {
            // The plug-in is loaded from the program's own base directory rather than the working
            // directory, so the command line works from any folder; a load failure here happens
            // before the try block and ends the program.
            Host host = new Host(Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, PluginFile)));
            FunctionBlock block = host.CreateBlock("PowerSwitch#1");
            // The commands and their operands share one queue: each command below takes its
            // operands off the same queue it was read from.
            Queue<string> words = new Queue<string>();
            foreach (string arg in args)
            {
                // Each argument is split at its first space only, so the rest of the argument
                // stays one word; for example "set A=b c" becomes "set" and "A=b c", and the value
                // keeps its space.
                foreach (string word in arg.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries))
                {
                    words.Enqueue(word);
                }
            }
            // An operand that is missing makes Dequeue throw InvalidOperationException, which the
            // catch below prints as a refusal.
            while (words.Count > 0)
            {
                string command = words.Dequeue();
                Console.WriteLine("== " + command);
                try
                {
                    switch (command)
                    {
                        case "show":
                            Console.Write(host.Show(block));
                            break;
                        case "set":
                            // The split stops at the first '=', so a value may itself contain '=';
                            // for example "Mode=a=b" gives the name "Mode" and the value "a=b".
                            string[] assignment = words.Dequeue().Split('=', 2);
                            Host.Set(block, assignment[0], assignment[1]);
                            Console.WriteLine(assignment[0] + " set to " + assignment[1]);
                            break;
                        case "check":
                            Console.Write(Host.Checkout(block));
                            break;
                        case "save":
                            string saveFile = words.Dequeue();
                            Host.Save(block, saveFile);
                            Console.WriteLine(block.Name + " saved to " + saveFile);
                            break;
                        case "open":
                            string openFile = words.Dequeue();
                            // The variable is replaced, so every later command works on the block
                            // read from the file.
                            block = host.Open(openFile, block);
                            Console.WriteLine(block.Name + " opened from " + openFile);
                            break;
                        case "link":
                            string signal = words.Dequeue();
                            Host.Link(block, signal);
                            Console.WriteLine(signal + " linked to a model port");
                            break;
                        case "build":
                            Console.Write(host.Build());
                            break;
                        case "migrate":
                            // The file and its stored version may come as one word, "file 5", or
                            // as two words; the version is parsed with the invariant culture, so
                            // the result does not depend on the machine's locale.
                            string[] fileAndVersion = words.Dequeue().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                            string storedVersion = fileAndVersion.Length > 1 ? fileAndVersion[1] : words.Dequeue();
                            Console.WriteLine(host.Migrate(fileAndVersion[0], int.Parse(storedVersion, CultureInfo.InvariantCulture)));
                            break;
                        default:
                            Console.Error.WriteLine("Unknown command: " + command);
                            // An unknown command ends the run with exit code 2, and any words
                            // still in the queue are never run.
                            return 2;
                    }
                }
                catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException || ex is KeyNotFoundException)
                {
                    Console.WriteLine("Refused: " + ex.Message);
                }
            }
            // The exit code is 0 even when some commands were refused.
            return 0;
        }
    }
}
