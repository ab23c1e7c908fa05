/*
 * Wraps the shell's CommandLineToArgvW to split a raw command-line string into arguments. The
 * native call returns one block of string pointers. Each pointer is copied into a managed string,
 * and the block is released with LocalFree in a finally.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace Microsoft.Shell
{
    [SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "CommandLineToArgvW")]
        private static extern IntPtr _CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string cmdLine, out int numArgs);

        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "LocalFree")]
        private static extern IntPtr _LocalFree(IntPtr hMem);

        public static string[] CommandLineToArgvW(string cmdLine)
        {
            var argv = IntPtr.Zero;
            try
            {
                var numArgs = 0;

                argv = _CommandLineToArgvW(cmdLine, out numArgs);
                // A null block means the split failed, so no strings are read.
                if (argv == IntPtr.Zero)
                {
                    throw new Win32Exception();
                }
                var result = new string[numArgs];

                for (var i = 0; i < numArgs; i++)
                {
                    // Entry i sits at offset i times the pointer size; for example, i = 2 in a
                    // 64-bit process reads at byte 16.
                    var strArrayPtr = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
                    result[i] = Marshal.PtrToStringUni(strArrayPtr);
                }

                return result;
            }
            finally
            {
                // The block is freed even if marshaling throws; the strings are already copied
                // into managed memory.
                _LocalFree(argv);
            } 
        }
    }
}
