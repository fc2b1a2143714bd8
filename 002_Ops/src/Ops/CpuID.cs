using System;
using System.Runtime.InteropServices;

namespace Ops
{
    /// <summary>
    /// Runs the CPUID instruction (x86/x64 Windows only)
    /// </summary>
    public static class CpuID
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void CpuIdDelegate(int leaf, byte[] buffer);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr VirtualAlloc(IntPtr address, UIntPtr size, uint allocationType, uint protect);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool VirtualFree(IntPtr address, UIntPtr size, uint freeType);

        private const uint MEM_COMMIT_RESERVE = 0x3000;
        private const uint MEM_RELEASE = 0x8000;
        private const uint PAGE_EXECUTE_READWRITE = 0x40;

        // push rbx; mov r8, rdx; mov eax, ecx; xor ecx, ecx; cpuid; mov [r8], eax; mov [r8+4], ebx; mov [r8+8], ecx; mov [r8+12], edx; pop rbx; ret
        private static readonly byte[] code64 = { 0x53, 0x49, 0x89, 0xD0, 0x89, 0xC8, 0x31, 0xC9, 0x0F, 0xA2, 0x41, 0x89, 0x00, 0x41, 0x89, 0x58, 0x04, 0x41, 0x89, 0x48, 0x08, 0x41, 0x89, 0x50, 0x0C, 0x5B, 0xC3 };

        // push ebx; push edi; mov eax, [esp+12]; mov edi, [esp+16]; xor ecx, ecx; cpuid; mov [edi], eax; mov [edi+4], ebx; mov [edi+8], ecx; mov [edi+12], edx; pop edi; pop ebx; ret 8
        private static readonly byte[] code32 = { 0x53, 0x57, 0x8B, 0x44, 0x24, 0x0C, 0x8B, 0x7C, 0x24, 0x10, 0x31, 0xC9, 0x0F, 0xA2, 0x89, 0x07, 0x89, 0x5F, 0x04, 0x89, 0x4F, 0x08, 0x89, 0x57, 0x0C, 0x5F, 0x5B, 0xC2, 0x08, 0x00 };

        /// <summary>
        /// Returns the 16 bytes eax|ebx|ecx|edx of the CPUID leaf
        /// </summary>
        public static byte[] Invoke(int leaf)
        {
            byte[] code = IntPtr.Size == 8 ? code64 : code32;
            IntPtr memory = VirtualAlloc(IntPtr.Zero, new UIntPtr((uint)code.Length), MEM_COMMIT_RESERVE, PAGE_EXECUTE_READWRITE);

            if (memory == IntPtr.Zero)
            {
                return null;
            }

            try
            {
                Marshal.Copy(code, 0, memory, code.Length);
                CpuIdDelegate cpuId = (CpuIdDelegate)Marshal.GetDelegateForFunctionPointer(memory, typeof(CpuIdDelegate));
                byte[] buffer = new byte[16];
                cpuId(leaf, buffer);
                return buffer;
            }
            finally
            {
                VirtualFree(memory, UIntPtr.Zero, MEM_RELEASE);
            }
        }
    }
}
