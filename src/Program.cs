/*
 * Entry point. With any command-line argument it runs a one-off tool and exits; otherwise it
 * starts the server on a background task and keeps the main thread reading console lines. When
 * "stop" is typed, it stops the server and exits.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DearFTP.Utils;

namespace DearFTP
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length != 0)
            {
                ProceedArguments(args);
            }

            // The invariant culture keeps number and date formatting the same on every machine.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            Console.WriteLine("Welcome to DearFTP !");
            Console.WriteLine();

            var server = new FtpServer();

            Task.Run(() => server.Start());

            do
            {
            } while (Console.ReadLine() != "stop");

            server.Stop();
            Environment.Exit(0);
        }

        private static void ProceedArguments(string[] args)
        {
            // Dashes are removed and case is ignored, so "hash", "-hash" and "--HASH" all match.
            var command = args[0].ToLower().Replace("-", "");
            var values = args.Skip(1).ToArray();

            switch (command)
            {
                case "hash" when values.Length != 0:
                {
                    foreach (var s in values)
                        Console.WriteLine(PasswordHash.GetHash(s));
                    break;
                }
                default:
                    Console.WriteLine("Invalid usage.");
                    Environment.Exit(1);
                    break;
            }

            // Reached only after a hash run; every path through this method ends the process.
            Environment.Exit(0);
        }
    }
}
