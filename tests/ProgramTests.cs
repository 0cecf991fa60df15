/*
 * Runs the built program as a separate process to check its command-line behaviour. One test
 * covers the "hash" mode, which prints one line per password and fails without any. The other
 * starts the program in a temporary folder, first with no config, then with configs that name a
 * missing share folder or a missing guest, and finally with logging enabled and a clean stop.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DearFTP.Utils;
using Xunit;

namespace DearFTP.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void Hash_PrintsOneSaltedHashPerPassword()
        {
            using (var run = new ProgramRun(Path.GetTempPath(), "hash", "secret", "other"))
            {
                Assert.Equal(0, run.Exit());
                var hashes = run.Output.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                Assert.StartsWith("810a83884b99bf99", hashes[0]);
                // Each printed hash must equal the lowercase hex SHA-512 of "DearFTP" followed by
                // the UTF-8 password, one per argument and in the same order.
                Assert.Equal(new[] { "secret", "other" }.Select(x => Convert.ToHexStringLower(SHA512.HashData(Encoding.UTF8.GetBytes("DearFTP" + x)))), hashes);
                // Sessions hash the passwords they are sent on several threads at once.
                Assert.All(ParallelEnumerable.Range(0, 2000).Select(_ => PasswordHash.GetHash("secret")).ToArray(), x => Assert.Equal(hashes[0], x));
            }

            using (var run = new ProgramRun(Path.GetTempPath(), "hash"))
            {
                // With no passwords after "hash", the program exits with code 1.
                Assert.Equal(1, run.Exit());
                Assert.Equal("Invalid usage.", run.Output.Trim());
            }
        }

        [Fact]
        public void Start_WritesDefaultsChecksTheConfigLogsAndStops()
        {
            var folder = Directory.CreateTempSubdirectory("dearftp").FullName;
            // In a folder with no config.yml, the program writes the defaults checked below. It
            // gets no "stop" line, so disposing the run kills it.
            using (var run = new ProgramRun(folder))
                run.WaitFor("DearFTP started");
            Assert.Equal("Server:\n  Port: 21\n  MOTD: DearFTP v0.1\n  LoginMessage: Logged in as %user%\n  LogFileEnabled: false\n" +
                "  LogFilePath: log.txt\n  Guest: ''\nShares: []\nUsers: []\n", File.ReadAllText(Path.Combine(folder, "config.yml")));

            File.WriteAllText(Path.Combine(folder, "config.yml"), ProgramRun.Config(ProgramRun.FreePort(), "", $"[{{Path: '{folder}/gone', Group: g}}]"));
            using (var run = new ProgramRun(folder))
            {
                Assert.Equal(1, run.Exit());
                // The share is named after the last part of its path, here "gone".
                Assert.Contains("Path does not exist for 'gone' share!", run.Output);
            }

            // The guest must be one of the configured users, so "bob" makes startup fail.
            File.WriteAllText(Path.Combine(folder, "config.yml"), ProgramRun.Config(ProgramRun.FreePort(), "bob", "[]", "[{Name: alice, Password: '', Groups: []}]"));
            using (var run = new ProgramRun(folder))
            {
                Assert.Equal(1, run.Exit());
                Assert.Contains("Guest user does not exist: bob", run.Output);
            }

            var port = ProgramRun.FreePort();
            using (var run = ProgramRun.Serve(folder, ProgramRun.Config(port, "", "[]", logFile: true)))
                Assert.Equal(0, run.Stop());
            // The log file holds the same startup lines as the console, including the port taken
            // from the config.
            Assert.Equal($"DearFTP started\n\nListening on: 0.0.0.0:{port}\n", File.ReadAllText(Path.Combine(folder, "server.log")));
            Directory.Delete(folder, true);
        }
    }
}
