using System;
using System.IO;
using ActivationClientLibrary;
using Xunit;

namespace Tests
{
    public class IniParserTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "IniParserTests" + Guid.NewGuid().ToString("N"));

        public IniParserTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ActivationDescIsWrittenAndReadBack()
        {
            // as SaveRegDescription does: an empty file, settings added, one of them replaced, saved
            string desc = Path.Combine(folder, MainWindow.ACTIVATION_DESC);
            File.Create(desc).Close();
            IniParser writer = new IniParser(desc, true);
            writer.AddSetting("Activation", "RegQuantity", "3");
            writer.AddSetting("Activation", "ActError", "5");
            writer.AddSetting("Activation", "ActErrorMsg", "Maximum reached: max=2");
            writer.AddSetting("Activation", "ActError", "0");
            writer.SaveSettings();

            IniParser reader = new IniParser(desc, true);
            Assert.Equal("3", reader.GetSetting("Activation", "RegQuantity"));
            Assert.Equal("0", reader.GetSetting("Activation", "ActError"));
            Assert.Equal("Maximum reached: max=2", reader.GetSetting("Activation", "ActErrorMsg"));
            Assert.Null(reader.GetSetting("Activation", "RegEmail"));
        }

        [Fact]
        public void ActivationIniGivesWhatTheSilentActivationReads()
        {
            string ini = Path.Combine(folder, MainWindow.ACTIVATION_INI);
            File.WriteAllText(ini, "; silent activation\r\n[Activation]\r\nKey = 0123-4567-89AB-CDEF-0123-4567-89AB-CDEF\r\nQuantity=2\r\n" +
                "Email=user@example.com\r\n\r\n[Proxy]\r\nUseProxy=1\r\nServer=proxy.example.com\r\nPort=8080\r\nPassword=p=w\r\n");

            IniParser parser = new IniParser(ini, false);
            Assert.Equal("0123-4567-89AB-CDEF-0123-4567-89AB-CDEF", parser.GetSetting("Activation", "Key"));
            Assert.Equal("2", parser.GetSetting("Activation", "Quantity"));
            Assert.Equal("user@example.com", parser.GetSetting("Activation", "Email"));
            Assert.Equal("1", parser.GetSetting("Proxy", "UseProxy"));
            Assert.Equal("8080", parser.GetSetting("Proxy", "Port"));
            Assert.Equal("p=w", parser.GetSetting("Proxy", "Password"));
            Assert.Null(parser.GetSetting("Activation", "Server"));
        }
    }
}
