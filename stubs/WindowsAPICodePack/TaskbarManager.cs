// Stand-in for Microsoft.WindowsAPICodePack.Taskbar.TaskbarManager (Windows API Code Pack, not served here):
// only SetApplicationIdForSpecificWindow, which 001's DeactivateButton_Click calls. Like the original, it sets the
// window's AppUserModelID through the shell's property store of the window.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public class TaskbarManager
    {
        private static readonly TaskbarManager instance = new TaskbarManager();

        //PKEY_AppUserModel_ID
        private static PropertyKey appUserModelId = new PropertyKey { FormatId = new Guid("9F4C2855-9F79-4B39-A8D0-E1D42DE1D5F3"), PropertyId = 5 };

        private const ushort VT_LPWSTR = 31;

        public static TaskbarManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Sets the application id of a window, so the taskbar groups it with the windows of that application.
        /// </summary>
        /// <param name="windowHandle">Window handle</param>
        /// <param name="appId">Application id</param>
        public void SetApplicationIdForSpecificWindow(IntPtr windowHandle, string appId)
        {
            Guid iid = typeof(IPropertyStore).GUID;
            IPropertyStore store;
            Marshal.ThrowExceptionForHR(SHGetPropertyStoreForWindow(windowHandle, ref iid, out store));
            PropVariant value = new PropVariant { VarType = VT_LPWSTR, Pointer = Marshal.StringToCoTaskMemUni(appId) };
            try
            {
                Marshal.ThrowExceptionForHR(store.SetValue(ref appUserModelId, ref value));
                store.Commit();
            }
            finally
            {
                Marshal.FreeCoTaskMem(value.Pointer);
                Marshal.ReleaseComObject(store);
            }
        }

        [DllImport("shell32.dll")]
        private static extern int SHGetPropertyStoreForWindow(IntPtr hwnd, ref Guid iid, [MarshalAs(UnmanagedType.Interface)] out IPropertyStore propertyStore);

        [ComImport, Guid("886D8EEB-8CF2-4446-8D02-CDBA1DBDCF99"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IPropertyStore
        {
            [PreserveSig]
            int GetCount(out uint count);
            [PreserveSig]
            int GetAt(uint index, out PropertyKey key);
            [PreserveSig]
            int GetValue(ref PropertyKey key, out PropVariant value);
            [PreserveSig]
            int SetValue(ref PropertyKey key, ref PropVariant value);
            [PreserveSig]
            int Commit();
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct PropertyKey
        {
            public Guid FormatId;
            public int PropertyId;
        }

        [StructLayout(LayoutKind.Explicit)]
        private struct PropVariant
        {
            [FieldOffset(0)]
            public ushort VarType;
            [FieldOffset(8)]
            public IntPtr Pointer;
            [FieldOffset(16)]
            public IntPtr Reserved;
        }
    }
}
