using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text;
using Microsoft.Win32;
using CryptUtil;
using ServiceClient;
using ServiceClient.WAFService;

namespace Ops
{
    /// <summary>
    /// Licence, activation and registration helpers shared by the product's programs
    /// </summary>
    public static class UtilOps
    {
        /// <summary>
        /// The machine's hardware description, filled by GetHardwareId
        /// </summary>
        public static string ComputerCode;

        private const string ADDITIONAL_INFO_PASSWORD = "ADDITIONAL_INFO_PASSWORD_PLACEHOLDER";

        private static readonly string[] hardwareQueries =
        {
            "SELECT UUID FROM Win32_ComputerSystemProduct",
            "SELECT SerialNumber FROM Win32_BaseBoard",
            "SELECT ProcessorId FROM Win32_Processor"
        };

        #region Licence files

        /// <summary>
        /// Reads a key's value from one of the product's files
        /// </summary>
        /// <param name="oemID">The oem</param>
        /// <param name="code">The key</param>
        /// <param name="fileType">The file holding the key</param>
        /// <param name="path">Folder of the file; null for %ProgramData%\Prilaria\novaPDF major\oem\</param>
        /// <param name="logErrors">Log why no value was read</param>
        /// <returns>The value, or an empty string when the file is missing, does not verify or has no such key</returns>
        public static string GetKey(string oemID, string code, FileType fileType = FileType.License, string path = null, bool logErrors = false)
        {
            string file = GetFilePath(oemID, fileType, path);
            string content = fileType == FileType.Ctm ? ReadCtmFile(file, logErrors) : ReadSignedFile(file, logErrors);

            return GetValue(content, code);
        }

        /// <summary>
        /// Reads a key's value from a licence file chosen by the user
        /// </summary>
        public static string GetKeyFromCustomPath(string code, string licensePath)
        {
            return GetValue(ReadSignedFile(licensePath, true), code);
        }

        /// <summary>
        /// The licence file verifies and is made for this product version
        /// </summary>
        public static bool ValidLicense(string oemID, string path)
        {
            string content = ReadSignedFile(GetFilePath(oemID, FileType.License, path), true);

            return content != null && GetValue(content, "KPV") == Assembly.GetEntryAssembly().GetName().Version.Major.ToString();
        }

        /// <summary>
        /// The licence file verifies and its key is not in the black list
        /// </summary>
        public static bool ValidBlackListLicense(string oemID, string path)
        {
            string content = ReadSignedFile(GetFilePath(oemID, FileType.License, path), true);
            if (content == null)
            {
                return false;
            }

            // the key's 32 hex digits are the two numbers the black list holds
            string key = GetValue(content, "KLK").Replace("-", "");
            long first, second;
            if (key.Length != 32
                || !long.TryParse(key.Substring(0, 16), System.Globalization.NumberStyles.HexNumber, null, out first)
                || !long.TryParse(key.Substring(16), System.Globalization.NumberStyles.HexNumber, null, out second))
            {
                return true;
            }

            return !BlackListClass.Keys.Any(pair => pair.first == first && pair.second == second);
        }

        /// <summary>
        /// The activation file and the licence file verify and the activation is made for the licence's key
        /// </summary>
        public static bool ValidActivationLicense(string oemID, string path)
        {
            string activation = ReadSignedFile(GetFilePath(oemID, FileType.ACT, path), true);
            string license = ReadSignedFile(GetFilePath(oemID, FileType.License, path), true);
            if (activation == null || license == null)
            {
                return false;
            }

            string key = GetValue(license, "KLK");
            return key != string.Empty && GetValue(activation, "StickerCode") == key;
        }

        /// <summary>
        /// Puts the licence and activation files in oem.zip, beside them
        /// </summary>
        public static void UpdateZipLicFile(string oemID)
        {
            string folder = GetDataFolder(oemID);
            try
            {
                RemoveZipLicFile(oemID);
                using (ZipArchive zip = ZipFile.Open(folder + oemID + ".zip", ZipArchiveMode.Create))
                {
                    foreach (string extension in new[] { ".lic", ".act" })
                    {
                        if (File.Exists(folder + oemID + extension))
                        {
                            zip.CreateEntryFromFile(folder + oemID + extension, oemID + extension);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "UpdateZipLicFile: error writing the zip file - " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes oem.zip
        /// </summary>
        public static void RemoveZipLicFile(string oemID)
        {
            try
            {
                File.Delete(GetDataFolder(oemID) + oemID + ".zip");
            }
            catch (Exception ex)
            {
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "RemoveZipLicFile: error deleting the zip file - " + ex.Message);
            }
        }

        private static string GetDataFolder(string oemID)
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " +
                Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\" + oemID + "\\";
        }

        private static string GetFilePath(string oemID, FileType fileType, string path)
        {
            string fileName = oemID + (fileType == FileType.ACT ? ".act" : fileType == FileType.Ctm ? ".ctm" : ".lic");

            return path == null ? GetDataFolder(oemID) + fileName : Path.Combine(path, fileName);
        }

        /// <summary>
        /// Reads a SLIC#01 file: Base64 text, then its SHA1withRSA signature
        /// </summary>
        /// <returns>The text, or null when the file is missing or its signature does not verify</returns>
        private static string ReadSignedFile(string file, bool logErrors)
        {
            try
            {
                string[] lines = File.ReadAllLines(file, Encoding.Unicode);
                if (lines.Length < 2 || !lines[0].StartsWith("SLIC#01"))
                {
                    throw new InvalidDataException("the file does not start with SLIC#01");
                }

                string text = Encoding.UTF8.GetString(Convert.FromBase64String(lines[0].Substring(7)));
                byte[] clearContent = Encoding.UTF8.GetBytes(text);
                byte[] signature = Convert.FromBase64String(lines[1]);

                Org.BouncyCastle.Crypto.ISigner signer = Org.BouncyCastle.Security.SignerUtilities.GetSigner("Sha1WithRSAEncryption");
                signer.Init(false, Cryptography.DecodeRSAPublicKey());
                signer.BlockUpdate(clearContent, 0, clearContent.Length);
                if (!signer.VerifySignature(signature))
                {
                    throw new InvalidDataException("the signature does not verify");
                }

                return text;
            }
            catch (Exception ex)
            {
                if (logErrors)
                {
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ReadSignedFile: " + file + " - " + ex.Message);
                }
                return null;
            }
        }

        /// <summary>
        /// Reads a NCTM#01 file: text encrypted with NovaCryptUtil
        /// </summary>
        private static string ReadCtmFile(string file, bool logErrors)
        {
            try
            {
                string content = File.ReadAllText(file, Encoding.Unicode);
                if (!content.StartsWith("NCTM#01"))
                {
                    throw new InvalidDataException("the file does not start with NCTM#01");
                }

                return NovaCryptUtil.DecryptString(content.Substring(7), NovaCryptUtil.ENCRYPTION_PASSWORD);
            }
            catch (Exception ex)
            {
                if (logErrors)
                {
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ReadCtmFile: " + file + " - " + ex.Message);
                }
                return null;
            }
        }

        private static string GetValue(string content, string code)
        {
            if (content != null)
            {
                foreach (string line in content.Split('\n'))
                {
                    if (line.StartsWith(code) && line.Contains('='))
                    {
                        return line.Substring(line.IndexOf('=') + 1).Trim();
                    }
                }
            }
            return string.Empty;
        }

        #endregion

        #region Registration info in the registry

        /// <summary>
        /// Install\AdditionalInfo holds "registration date|hardware id|product key|quantity"
        /// </summary>
        public static bool HasRegistrationInfoInRegistry()
        {
            return GetRegistrationInfo() != null;
        }

        /// <summary>
        /// The registration info was made on this machine for the key
        /// </summary>
        public static bool ValidRegistrationInfoInRegistry(string key)
        {
            string[] info = GetRegistrationInfo();

            return info != null && !string.IsNullOrEmpty(key) && info[2] == key && info[1] == GetHardwareId();
        }

        public static string GetRegInfoFromRegistry(RegistrationRegInfo regInfo)
        {
            string[] info = GetRegistrationInfo();
            if (info == null)
            {
                return null;
            }

            return regInfo == RegistrationRegInfo.REG_QUANTITY ? info[3] : info[0];
        }

        /// <summary>
        /// Writes a value under HKLM\SOFTWARE\Prilaria\novaPDF major\Install
        /// </summary>
        public static void AddRegistryInfo(string name, string value)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(GetInstallKeyName()))
                {
                    key.SetValue(name, value);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "AddRegistryInfo: error writing " + name + " - " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the activation date (Install\Activation)
        /// </summary>
        public static void RemoveActivationDateKey()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(GetInstallKeyName(), true))
                {
                    if (key != null)
                    {
                        key.DeleteValue("Activation", false);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "RemoveActivationDateKey: error deleting the value - " + ex.Message);
            }
        }

        private static string GetInstallKeyName()
        {
            return "SOFTWARE\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\Install";
        }

        private static string[] GetRegistrationInfo()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(GetInstallKeyName()))
                {
                    string value = key == null ? null : key.GetValue("AdditionalInfo") as string;
                    if (string.IsNullOrEmpty(value))
                    {
                        return null;
                    }

                    string[] info = NovaCryptUtil.DecryptString(value, ADDITIONAL_INFO_PASSWORD).Split('|');
                    return info.Length == 4 ? info : null;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetRegistrationInfo: error reading AdditionalInfo - " + ex.Message);
                return null;
            }
        }

        #endregion

        #region Machine and product

        /// <summary>
        /// Hash of the machine's board, BIOS and processor ids; fills ComputerCode
        /// </summary>
        /// <returns>The hardware id, or an empty string when the hardware can't be read</returns>
        public static string GetHardwareId()
        {
            try
            {
                StringBuilder code = new StringBuilder();
                foreach (string query in hardwareQueries)
                {
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                    {
                        foreach (ManagementObject item in searcher.Get())
                        {
                            foreach (PropertyData property in item.Properties)
                            {
                                code.Append(Convert.ToString(property.Value)).Append('|');
                            }
                        }
                    }
                }

                ComputerCode = code.ToString();
                return Cryptography.Sha256Hash(Encoding.UTF8.GetBytes(ComputerCode));
            }
            catch (Exception ex)
            {
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetHardwareId: error reading the hardware - " + ex.Message);
                ComputerCode = string.Empty;
                return string.Empty;
            }
        }

        /// <summary>
        /// The system the product runs on: Windows version, bitness and machine type
        /// </summary>
        public static string GetSystemDescription()
        {
            return Environment.OSVersion.VersionString + (Environment.Is64BitOperatingSystem ? " 64-bit" : " 32-bit") + " " + VirtualizationInfo.GetMachineType();
        }

        public static string GetProductVersion()
        {
            return Assembly.GetEntryAssembly().GetName().Version.ToString();
        }

        #endregion

        #region Programs

        /// <summary>
        /// Starts one of the product's programs: DriverPath\application.exe /oem=oem [/tab=tab] [arguments]
        /// </summary>
        /// <param name="tab">The tab to open, -1 for none</param>
        public static void StartApplication(string oemID, string application, int tab, string arguments, bool waitForExit, bool showWindow)
        {
            try
            {
                string directory = null;
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString()))
                {
                    if (key != null)
                    {
                        directory = key.GetValue("DriverPath") as string;
                    }
                }

                if (string.IsNullOrEmpty(directory))
                {
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "StartApplication: no DriverPath to start " + application);
                    return;
                }

                ProcessStartInfo processInfo = new ProcessStartInfo
                {
                    FileName = directory + "\\" + application + ".exe",
                    WorkingDirectory = directory,
                    Arguments = "/oem=" + oemID + (tab >= 0 ? " /tab=" + tab : "") + (string.IsNullOrEmpty(arguments) ? "" : " " + arguments),
                    UseShellExecute = false,
                    CreateNoWindow = !showWindow
                };

                using (Process process = Process.Start(processInfo))
                {
                    if (waitForExit && process != null)
                    {
                        process.WaitForExit();
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "StartApplication: error starting " + application + " - " + ex.Message);
            }
        }

        /// <summary>
        /// Starts the profile manager for a printer; waitForExit is true when the printer manager starts it
        /// </summary>
        public static void StartProfileManager(WAFServiceContract client, string oemID, int port, string printer, string printerGuid, bool? waitForExit)
        {
            StartApplication(oemID, "ProfileManager", -1, "/port=" + port + " /printer=\"" + printer + "\" /guid=" + printerGuid, waitForExit == true, true);
        }

        #endregion
    }
}
