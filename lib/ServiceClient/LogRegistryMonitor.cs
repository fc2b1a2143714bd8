using System;
using System.Reflection;
using Microsoft.Win32;

namespace ServiceClient
{
    /// <summary>
    /// Log settings of a module, read from HKLM\SOFTWARE\Prilaria\novaPDF major:
    /// IsEnabled (1 turns logging on), LogModules (mask of the modules that log), ModuleID (the module's bit).
    /// </summary>
    public class LogRegistryMonitor
    {
        public int LogModules { get; private set; }

        public int ModuleID { get; private set; }

        public bool IsEnabled { get; private set; }

        public LogRegistryMonitor()
        {
            LogModules = -1;
            ModuleID = 1;
            try
            {
                Assembly entry = Assembly.GetEntryAssembly();
                string keyPath = "SOFTWARE\\Prilaria\\novaPDF " + (entry != null ? entry.GetName().Version.Major : 8);
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    if (key != null)
                    {
                        LogModules = Convert.ToInt32(key.GetValue("LogModules", LogModules));
                        ModuleID = Convert.ToInt32(key.GetValue("ModuleID", ModuleID));
                        IsEnabled = Convert.ToInt32(key.GetValue("IsEnabled", 0)) == 1;
                    }
                }
            }
            catch (Exception)
            {
                IsEnabled = false;
            }
        }
    }
}
