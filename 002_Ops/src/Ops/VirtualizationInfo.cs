/*
 * Classifies the machine as physical or as one of several virtual platforms, and lists active MAC
 * addresses. GetMachineType asks CPUID first: a set hypervisor bit returns at once, otherwise the
 * hypervisor vendor string picks the platform. Only when that yields Real or Error does it fall
 * back to WMI queries on the baseboard and BIOS. It then maps the result to a string and logs it.
 * GetMACAddress runs each active adapter's address through FormatMacAddress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Text;
using ServiceClient;

namespace Ops
{
   public  class VirtualizationInfo
    {
       public static string GetMachineType()
       {
            string type = string.Empty;
            MachineType machineType = GetVirtualMachineTypeByCPUIdVendorId();

            // A set hypervisor bit returns Hypervisor from the CPUID path, so the vendor string
            // and WMI are consulted only when that bit is clear.
            if (machineType == MachineType.Real || machineType == MachineType.Error)
            {
                machineType = GetVirtualMachineType();
            }

            // The strings come back with exactly these spellings and casings. Error and any
            // unmapped value become "error".
            switch (machineType)
            {
                case MachineType.Real:
                    type = "real";
                    break;                
                case MachineType.Hypervisor:
                    type = "hypervisor";
                    break;
                case MachineType.Microsoft:
                    type = "Microsoft";
                    break;
                case MachineType.VMWare:
                    type = "Vmware";
                    break;
                case MachineType.VirtualBox:
                    type = "VirtualBox";
                    break;
                case MachineType.XenHMV:
                    type = "Xen HVM";
                    break;
                case MachineType.KVM:
                    type = "KVM";
                    break;
                default:
                    type = "error";
                    break;
            }

            Utils.WriteLog(Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "GetMachineType: Found machine type: " + type);

            return type;
       }

       private static MachineType GetVirtualMachineTypeByCPUIdVendorId()
       {
           MachineType result = MachineType.Real;

            try
            {
                byte[] registers = CpuID.Invoke(1);
                if (registers != null)
                {
                    //ecx of leaf 1 is held in bytes 8 to 11 of the array; its last byte carries the hypervisor flag in its high bit
                    var ecx = registers.Skip(8).Take(4).ToArray()[3];
                    // For example, a top byte of 0x80 shifts down to 1 and gives Hypervisor; 0x7F
                    // gives 0.
                    bool isSetHypervisorFlag = ((ecx >> 7) & 1) == 1;

                    if (isSetHypervisorFlag)
                    {
                        result = MachineType.Hypervisor;
                        return result;
                    }

                    //the hypervisor vendor id string (leaf 0x40000000) is made of the registers ebx, ecx and edx in that order
                    registers = CpuID.Invoke(0x40000000);
                    // Takes the twelve bytes after eax, trims trailing NULs and lowercases them
                    // for the switch. "KVMKVMKVM" padded with three NULs becomes "kvmkvmkvm". An
                    // unmatched string leaves Real, which sends GetMachineType on to the WMI
                    // checks.
                    string vendorId = new string(Encoding.ASCII.GetChars(registers.Skip(4).Take(12).ToArray())).TrimEnd('\0');

                    switch (vendorId.ToLower())
                    {
                        case "xenvmmxenvmm":
                            result = MachineType.XenHMV;
                            break;
                        case "vmwarevmware":
                            result = MachineType.VMWare;
                            break;
                        case "microsoft hv":
                            result = MachineType.Microsoft;
                            break;
                        case "kvmkvmkvm":
                            result = MachineType.KVM;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    Utils.WriteLog(Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "WARNING", "GetVirtualMachineTypeByCPUId: Null CPUID info");
                }
            }
            catch(Exception ex)
            {
                Utils.WriteLog(Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "GetVirtualMachineTypeByCPUId: Error searching for machine type: " + ex.Message);
                // Any exception, including one from the second CPUID call, becomes Error, which
                // GetMachineType handles like Real.
                result = MachineType.Error;
            }

           return result;
       }

       private static MachineType GetVirtualMachineType()
       {
           try
           {
               ManagementObjectSearcher mgmtObjSearcher;

               // Checks the baseboard rows in order and the first match wins: a Microsoft
               // manufacturer, then a VMware manufacturer, then a VirtualBox product, then the
               // listed chipset product as MachineType.VMWare. After that, a BIOS serial starting
               // with "vmw" also gives MachineType.VMWare. Convert.ToString turns a null property
               // into an empty string, so the lowercase tests do not throw. No match gives Real,
               // and a WMI failure gives Error.
               mgmtObjSearcher = new ManagementObjectSearcher("root\\cimv2", "SELECT Manufacturer, Product FROM Win32_BaseBoard");
               ManagementObjectCollection objCol = mgmtObjSearcher.Get();

               foreach (ManagementObject s in objCol)
               {
                   string manufacturer = Convert.ToString(s.GetPropertyValue("Manufacturer"));
                   if (!String.IsNullOrEmpty(manufacturer) && manufacturer.ToLower().Contains("microsoft"))
                   {
                       return MachineType.Microsoft;
                   }
                   else if (manufacturer.ToLower().Contains("vmware"))
                   {
                       return MachineType.VMWare;
                   }

                   string product = Convert.ToString(s.GetPropertyValue("Product"));
                   if (!String.IsNullOrEmpty(product) && product.ToLower().Contains("virtualbox"))
                   {
                       return MachineType.VirtualBox;
                   }
                   else if (product.ToLower().Contains("440bx desktop reference platform"))
                   {
                       return MachineType.VMWare;
                   }
               }

               mgmtObjSearcher = new ManagementObjectSearcher("root\\cimv2", "SELECT SerialNumber FROM Win32_Bios");
               objCol = mgmtObjSearcher.Get();

               foreach (ManagementObject s in objCol)
               {
                   string serialNumber = Convert.ToString(s.GetPropertyValue("SerialNumber"));
                   if (!String.IsNullOrEmpty(serialNumber) && serialNumber.ToLower().StartsWith("vmw"))
                   {
                       return MachineType.VMWare;
                   }
               }
           }
           catch (Exception ex)
           {
               Utils.WriteLog(Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "GetVirtualMachineType: Error searching for machine type: " + ex.Message);
               return MachineType.Error;
           }

           return MachineType.Real;
       }

       public static List<string> GetMACAddress()
       {
           List<string> macs = new List<string>();

           try
           {
               // Keeps only adapters that are up and report a non-empty physical address, in the
               // order the system lists them. On an exception, the addresses collected so far are
               // returned.
               NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();              

               foreach (NetworkInterface adapter in nics)
               {
                   String strAddress = adapter.GetPhysicalAddress().ToString();
                   if (!String.IsNullOrEmpty(strAddress) && adapter.OperationalStatus == OperationalStatus.Up)
                   {
                       macs.Add(FormatMacAddress(strAddress));
                   }                    
               }
           }
           catch (Exception ex)
           {
               Utils.WriteLog(Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "GetMACAddress: Error getting mac adresses: " + ex.Message);
           }

           return macs;
       }

       private static string FormatMacAddress(string mac)
       {
           // PhysicalAddress.ToString yields hex digits without separators. The loop puts a dash
           // after every second character and then drops a trailing one: "001A2B3C4D5E" becomes
           // "00-1A-2B-3C-4D-5E", an odd-length "ABC" becomes "AB-C", and empty input stays empty.
           var address = string.Empty;
           
           try
           {
               int index = 0;
               for (int i = 0; i < mac.Length; i++)
               {
                   index++;
                   if (index % 2 == 0)
                   {
                       address += mac[i] + "-";
                   }
                   else
                   {
                       address += mac[i];
                   }
               }

               if (address.EndsWith("-"))
               {
                   address = address.Remove(address.Length - 1);
               }
           }
           catch (Exception ex)
           {
               Utils.WriteLog(Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "FormatMacAddress: Error formatting mac adresse  " + ex.Message);
           }

           return address;
       }
    }
}
