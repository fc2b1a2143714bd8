using System.IO;
using ServiceClient;
using Xunit;

namespace Tests
{
    public class ServiceClientUtilsTests
    {
        [Fact]
        public void WriteLogAppendsALineWithLevelAndMessage()
        {
            string logFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Client.log");

            Utils.WriteLog(logFile, "Cryptography.cs", 42, "ERROR", "GetHash: failed");

            string[] lines = File.ReadAllLines(logFile);
            Assert.Single(lines);
            Assert.Contains("\tERROR\tCryptography.cs:42\tGetHash: failed", lines[0]);
        }

        [Fact]
        public void ModuleWriteLogWritesOnlyWhenTheModuleIsEnabled()
        {
            string logFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Client.log");

            Utils.WriteLog(6, 2, false, logFile, "Workspace.xaml.cs", 1, "TRACE", "disabled", null);
            Utils.WriteLog(6, 1, true, logFile, "Workspace.xaml.cs", 2, "TRACE", "other module", null);
            Assert.False(File.Exists(logFile));

            Utils.WriteLog(6, 2, true, logFile, "Workspace.xaml.cs", 3, "TRACE", "enabled", "details");
            Utils.WriteLog(6, 4, true, logFile, "Workspace.xaml.cs", 4, "INFO", "eight arguments");

            string[] lines = File.ReadAllLines(logFile);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("\tTRACE\tWorkspace.xaml.cs:3\tenabled details", lines[0]);
            Assert.EndsWith("\tINFO\tWorkspace.xaml.cs:4\teight arguments", lines[1]);
        }
    }
}
