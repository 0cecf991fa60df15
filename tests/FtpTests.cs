using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using DearFTP.Utils;
using Xunit;

namespace DearFTP.Tests
{
    /// <summary>
    /// One server with three shares: music (alice writes), docs (alice reads) and hidden (not hers).
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public string Root { get; } = Directory.CreateTempSubdirectory("dearftp").FullName;
        public int Port { get; } = ProgramRun.FreePort();
        public byte[] Song { get; } = Enumerable.Range(0, 10000).Select(x => (byte) (x * 7)).ToArray();
        internal ProgramRun Server { get; }

        public ServerFixture()
        {
            foreach (var folder in new[] { "music/sub", "music/two words", "docs/keep", "hidden" })
                Directory.CreateDirectory(Path.Combine(Root, folder));
            File.WriteAllBytes(Path.Combine(Root, "music/song.bin"), Song);
            File.WriteAllText(Path.Combine(Root, "music/sub/inner.txt"), "inner");
            File.WriteAllText(Path.Combine(Root, "music/two words/spaced.txt"), "spaced");
            File.WriteAllText(Path.Combine(Root, "docs/a.txt"), "hello docs");

            Server = ProgramRun.Serve(Root, ProgramRun.Config(Port, "guest",
                $"[{{Path: '{Root}/music', Group: media}}, {{Path: '{Root}/docs', Group: docs}}, {{Path: '{Root}/hidden', Group: secret}}]",
                $"[{{Name: alice, Password: '{PasswordHash.GetHash("secret")}', Groups: ['+media', docs]}}, {{Name: guest, Password: '', Groups: [docs]}}]"));
        }

        public void Dispose()
        {
            using (Server)
                Server.Stop();
            Directory.Delete(Root, true);
        }
    }

    public class FtpTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public FtpTests(ServerFixture server)
        {
            _server = server;
        }

        private FtpClient Login()
        {
            var ftp = new FtpClient(_server.Port);
            ftp.Send("USER alice");
            Assert.Equal("230 Welcome alice", ftp.Send("PASS secret"));
            return ftp;
        }

        private string At(string path) => Path.Combine(_server.Root, path);

        private static string[] Names(byte[] listing) =>
            Encoding.UTF8.GetString(listing).Split("\r\n", StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split(' ').Last()).ToArray();

        [Fact]
        public void Login_ChecksThePasswordAndFallsBackOnTheGuest()
        {
            using (var ftp = new FtpClient(_server.Port))
            {
                Assert.Equal("220 Hi", ftp.Greeting);
                Assert.Equal("331 Please specify the password.", ftp.Send("USER alice"));
                Assert.Equal("230 Welcome alice", ftp.Send("PASS secret"));
            }

            using (var ftp = new FtpClient(_server.Port))
            {
                ftp.Send("USER alice");
                Assert.Equal("430 Invalid password.", ftp.Send("PASS wrong"));
                Assert.Null(ftp.Reply());
            }

            using (var ftp = new FtpClient(_server.Port))
                Assert.Equal("230 Welcome guest", ftp.Send("USER nobody"));

            // Without a guest, an unknown name is refused.
            var port = ProgramRun.FreePort();
            var folder = Directory.CreateTempSubdirectory("dearftp").FullName;
            using var run = ProgramRun.Serve(folder, ProgramRun.Config(port, "", "[]"));
            using (var ftp = new FtpClient(port))
            {
                Assert.Equal("430 Invalid username.", ftp.Send("USER nobody"));
                Assert.Null(ftp.Reply());
            }
            Assert.Equal(0, run.Stop());
            Directory.Delete(folder, true);
        }

        [Fact]
        public void Navigation_MovesThroughTheUsersShares()
        {
            using var ftp = Login();
            Assert.Equal("257 \"/\" is the current working directory", ftp.Send("PWD"));
            Assert.StartsWith("550", ftp.Send("CWD hidden"));
            Assert.StartsWith("250", ftp.Send("CWD music"));
            Assert.StartsWith("250", ftp.Send("XCWD sub"));
            Assert.StartsWith("257 \"/music/sub\"", ftp.Send("XPWD"));
            Assert.StartsWith("250", ftp.Send("CWD .."));
            Assert.StartsWith("550", ftp.Send("CWD nosuch"));
            Assert.StartsWith("257 \"/music\"", ftp.Send("PWD"));
            // A failed move through the root keeps the share it started from.
            Assert.StartsWith("550", ftp.Send("CWD ../nosuch"));
            Assert.StartsWith("250", ftp.Send("CWD sub"));
            Assert.StartsWith("250", ftp.Send("CWD /docs/keep"));
            Assert.StartsWith("250", ftp.Send("CDUP"));
            Assert.StartsWith("257 \"/docs\"", ftp.Send("PWD"));
            Assert.StartsWith("250", ftp.Send("XCUP"));
            Assert.StartsWith("257 \"/\"", ftp.Send("PWD"));

            // The root holds only the shares of the user's groups.
            ftp.Pasv();
            Assert.Equal(new[] { ".", "..", "music", "docs" }, Names(ftp.Download("LIST").Data));
        }

        [Fact]
        public void List_SendsLongLinesOverThePassiveConnection()
        {
            using var ftp = Login();
            Assert.StartsWith("425", ftp.Send("LIST"));
            Assert.StartsWith("425", ftp.Send("RETR /music/song.bin"));

            ftp.Send("CWD music");
            ftp.Pasv();
            var (start, data, end) = ftp.Download("LIST");
            Assert.Equal(("150 Listing coming.", "226 Listing complete."), (start, end));
            var text = Encoding.UTF8.GetString(data);
            Assert.Matches(@"(?m)^-rw-r--r-- 1 DearFTP DearFTP        10000 \w{3} \d\d [ :\d]{5} song\.bin\r$", text);
            Assert.Matches(@"(?m)^drwxr-xr-x 1 DearFTP DearFTP            0 .{13}sub\r$", text);

            ftp.Pasv();
            Assert.Matches(@"(?m)^-rw-r--r-- 1 DearFTP DearFTP          10K .{13}song\.bin\r$", Encoding.UTF8.GetString(ftp.Download("NLST -h").Data));

            ftp.Pasv();
            Assert.Equal(new[] { ".", "..", "spaced.txt" }, Names(ftp.Download("LIST -h two words").Data));
        }

        [Fact]
        public void MachineListing_GivesFactsWithWriteAccess()
        {
            using var ftp = Login();
            ftp.Send("CWD music");
            Assert.Matches(@"^250-Listing\.\n Type=file;Modify=\d{14};Perm=rdfaw;Size=10000; song\.bin\n250 End$", ftp.Send("MLST song.bin"));
            Assert.Matches(@"^250-Listing\.\n Type=file;Modify=\d{14};Perm=r;Size=10; a\.txt\n250 End$", ftp.Send("MLST /docs/a.txt"));
            Assert.StartsWith("550", ftp.Send("MLST nosuch"));

            ftp.Pasv();
            var (start, data, end) = ftp.Download("MLSD sub");
            Assert.Equal(("150 Listing coming.", "226 Listing complete."), (start, end));
            Assert.Equal("Type=cdir;Modify=*;Perm=eldfcmp; sub\r\nType=pdir;Modify=*;Perm=eldfcmp; music\r\nType=file;Modify=*;Perm=rdfaw;Size=5; inner.txt\r\n",
                Regex.Replace(Encoding.UTF8.GetString(data), @"Modify=\d{14}", "Modify=*"));

            ftp.Pasv();
            Assert.Equal("Type=cdir;Modify=*;Perm=el; docs\r\nType=dir;Modify=*;Perm=el; keep\r\nType=file;Modify=*;Perm=r;Size=10; a.txt\r\n",
                Regex.Replace(Encoding.UTF8.GetString(ftp.Download("MLSD /docs").Data), @"Modify=\d{14}", "Modify=*"));
        }

        [Fact]
        public void Retrieve_SendsTheFileBytes()
        {
            using var ftp = Login();
            ftp.Pasv();
            var (start, data, end) = ftp.Download("RETR /music/song.bin");
            Assert.Equal(("150 File coming.", "226 File sent."), (start, end));
            Assert.Equal(_server.Song, data);

            ftp.Pasv();
            Assert.Equal("550 Requested file is a directory.", ftp.Send("RETR /music/sub"));
        }

        [Fact]
        public void Store_WritesIntoWritableSharesOnly()
        {
            using var ftp = Login();
            var bytes = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("upload ", 1000)));
            ftp.Pasv();
            Assert.Equal(("150 Waiting file.", "226 File received."), ftp.Upload("STOR /music/up.txt", bytes));
            Assert.Equal(bytes, File.ReadAllBytes(At("music/up.txt")));

            ftp.Pasv();
            Assert.StartsWith("550", ftp.Send("STOR /docs/up.txt"));
            Assert.False(File.Exists(At("docs/up.txt")));
        }

        [Fact]
        public void Changes_WorkInWritableSharesButNeverOnAShare()
        {
            using var ftp = Login();
            Assert.StartsWith("550", ftp.Send("RMD music"));
            Assert.StartsWith("550", ftp.Send("RNFR music"));
            Assert.StartsWith("550", ftp.Send("MKD newshare"));
            Assert.True(Directory.Exists(At("music")));

            ftp.Send("CWD /music");
            Assert.StartsWith("250", ftp.Send("MKD made"));
            Assert.StartsWith("250", ftp.Send("XMKD made/deeper"));
            Assert.True(Directory.Exists(At("music/made/deeper")));
            File.WriteAllText(At("music/made/f.txt"), "f");
            Assert.Equal("501 Path is a directory and not a file.", ftp.Send("DELE made"));
            Assert.Equal("501 Path is a file and not a directory.", ftp.Send("RMD made/f.txt"));
            Assert.StartsWith("350", ftp.Send("RNFR made/f.txt"));
            Assert.StartsWith("250", ftp.Send("RNTO made/g.txt"));
            Assert.True(File.Exists(At("music/made/g.txt")));
            Assert.StartsWith("350", ftp.Send("RNFR made/g.txt"));
            Assert.StartsWith("503", ftp.Send("NOOP"));
            Assert.StartsWith("250", ftp.Send("DELE made/g.txt"));
            Assert.StartsWith("250", ftp.Send("XRMD made/deeper"));
            Assert.StartsWith("250", ftp.Send("RMD made"));
            Assert.False(Directory.Exists(At("music/made")));

            ftp.Send("CWD /docs");
            Assert.StartsWith("550", ftp.Send("MKD new"));
            Assert.Equal("550 Invalid destination path.", ftp.Send("MKD /nosuch/x"));
            Assert.StartsWith("550", ftp.Send("DELE a.txt"));
            Assert.StartsWith("550", ftp.Send("XRMD keep"));
            Assert.StartsWith("550", ftp.Send("RNFR a.txt"));
            Assert.False(Directory.Exists(At("docs/new")));
            Assert.True(File.Exists(At("docs/a.txt")) && Directory.Exists(At("docs/keep")));
        }

        [Fact]
        public void SizeAndModificationTime()
        {
            using var ftp = Login();
            Assert.Equal("213 10000", ftp.Send("SIZE /music/song.bin"));
            Assert.StartsWith("501", ftp.Send("SIZE"));
            Assert.StartsWith("550", ftp.Send("SIZE /music/nosuch"));
            // "/song.bin" is looked up at the root, which holds only shares.
            ftp.Send("CWD /music");
            Assert.StartsWith("550", ftp.Send("SIZE /song.bin"));
            // Neither a missing folder nor ".." falls back on the current folder or leaves it.
            Assert.StartsWith("550", ftp.Send("SIZE nosuch/song.bin"));
            Assert.StartsWith("550", ftp.Send("SIZE .."));

            var stamp = At("music/stamp.txt");
            File.WriteAllText(stamp, "stamp");
            Assert.Equal("213 " + File.GetLastWriteTimeUtc(stamp).ToString("yyyyMMddHHmmss"), ftp.Send("MDTM /music/stamp.txt"));
            Assert.StartsWith("200", ftp.Send("MDTM 20200102030405 /music/stamp.txt"));
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), File.GetLastWriteTimeUtc(stamp));
            Assert.StartsWith("550", ftp.Send("MDTM 20200102030405 /docs/a.txt"));
            Assert.NotEqual(2020, File.GetLastWriteTimeUtc(At("docs/a.txt")).Year);
        }

        [Fact]
        public void OtherCommands_AnswerWithTheirCodes()
        {
            using var ftp = Login();
            Assert.Equal("211-Features:\n MDTM\n MLST\n PASV\n REST STREAM\n SIZE\n TVFS\n UTF8\n211 End", ftp.Send("FEAT"));
            Assert.Matches(@"^214-Commands:\n( [A-Z]{3,4}\n){42}214 End$", ftp.Send("HELP SITE"));
            Assert.StartsWith("504", ftp.Send("HELP LIST"));
            Assert.Equal("215 UNIX Type: L8", ftp.Send("SYST"));
            // A command may come in two parts, and two commands in one part.
            ftp.Write("SY");
            Thread.Sleep(200);
            Assert.Equal("215 UNIX Type: L8", ftp.Send("ST\r\nTYPE I"));
            Assert.StartsWith("200", ftp.Reply());
            Assert.StartsWith("200", ftp.Send("TYPE I"));
            Assert.StartsWith("200", ftp.Send("CLNT tests"));
            Assert.StartsWith("502", ftp.Send("SITE CHMOD 777 x"));
            Assert.StartsWith("502", ftp.Send("BOGUS"));
            Assert.Equal("221 Goodbye.", ftp.Send("QUIT"));
        }
    }
}
