using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LibraryManager.Tests.InstallScriptExecutor
{
    [TestClass]
    public class ProgramTests
    {
        private static readonly string LogPath = Path.Combine(Path.GetTempPath(), "InstallScriptExecutor.log");

        private static string WriteInstaller(string body)
        {
            var script = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".sh");
            File.WriteAllText(script, body);
            return script;
        }

        private static string LogAfter(long start)
        {
            var text = File.Exists(LogPath) ? File.ReadAllText(LogPath) : string.Empty;
            return text.Length > start ? text.Substring((int)start) : string.Empty;
        }

        [TestMethod]
        public void RunsInstallerAndReturnsResultCodeFromResponseFile()
        {
            var ini = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".log");
            // The installer is /bin/sh with a script; like setup.exe it writes its status to the -f2 file.
            var script = WriteInstaller(
                "sleep 1\n" +
                "for a in \"$@\"; do case \"$a\" in -f2*) f=\"${a#-f2}\";; esac; done\n" +
                "printf '[InstallShield Silent]\\r\\nVersion=v7.00\\r\\nFile=Log File\\r\\n\\r\\n" +
                "[ResponseResult]\\r\\nResultCode=-3\\r\\n\\r\\n[Application]\\r\\nName=Library\\r\\n' > \"$f\"\n");
            long start = File.Exists(LogPath) ? File.ReadAllText(LogPath).Length : 0;

            int code = global::InstallScriptExecutor.Program.Main(
                new[] { "5", "/bin/sh", script, "-s", "-f1" + script + ".iss", "-f2" + ini, "/SMS" });

            Assert.AreEqual(-3, code);
            StringAssert.Contains(LogAfter(start), "Error Code = -3 : Required Data not found in the Setup.iss file");
        }

        [TestMethod]
        public void FewerThanSevenArgumentsReturnMinus100AndStartNothing()
        {
            var marker = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var script = WriteInstaller("touch '" + marker + "'\n");

            int code = global::InstallScriptExecutor.Program.Main(new[] { "5", "/bin/sh", script, "-s", "-f2x.log", "/SMS" });

            Assert.AreEqual(-100, code);
            System.Threading.Thread.Sleep(500);
            Assert.IsFalse(File.Exists(marker));
        }
    }
}
