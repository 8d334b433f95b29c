/*
 * Launches a file through the Windows CE shell: Execute copies the file name into native memory
 * and passes it in a SHELLEXECUTEINFO record to ShellExecuteEx in coredll. Before each call
 * Execute resets every field of the public lpExecInfo member except hwnd and hkeyClass, so values
 * a caller set on those other fields are overwritten.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ZalbeRio.GoPPC.Utils
{
    public struct ShellExecuteInfo
    {
        public uint cbSize;
        public uint fMask;
        public IntPtr hwnd;
        public IntPtr lpVerb;
        public IntPtr lpFile;
        public IntPtr lpParameters;
        public IntPtr lpDirectory;
        public int nShow;
        public IntPtr hInstApp;
        public IntPtr lpIDList;
        public IntPtr lpClass;
        public IntPtr hkeyClass;
        public uint dwHotKey;
        public IntPtr hIcon;
        public IntPtr hProcess;
    }
    public class Shell
    {
        [DllImport("coredll.dll", SetLastError = true)]
        static extern IntPtr LocalAlloc(int flags, int size);

        [DllImport("coredll")]
        static extern void LocalFree(IntPtr ptr);

        [DllImport("coredll")]
        static extern int ShellExecuteEx(ref ShellExecuteInfo lpExecInfo);

        [DllImport("CoreDll.dll")]
        static extern int GetLastError();

        public ShellExecuteInfo lpExecInfo;

        public Shell()
        {
            lpExecInfo = new ShellExecuteInfo();
        }
        

        public void Execute(string filename)
        {
            // Two bytes per UTF-16 character plus two for the terminator: "a.txt" has 5
            // characters, so 12 bytes.
            int bufferLength = filename.Length * 2 + 2;

            // The flag asks for zero-filled memory, so the last two bytes, which nothing is copied
            // into, stay zero and end the string.
            IntPtr bufferPtr = LocalAlloc(0x0040, bufferLength);

            Marshal.Copy(System.Text.Encoding.Unicode.GetBytes(filename), 0, bufferPtr, bufferLength - 2);
            // Fifteen fields of four bytes each on a 32-bit device give the 60 the native call
            // expects.
            lpExecInfo.cbSize = 60; // sizeof(SHELLEXECUTEINFO);
            lpExecInfo.dwHotKey = 0;
            lpExecInfo.fMask = 0;
            lpExecInfo.hIcon = IntPtr.Zero;
            lpExecInfo.hInstApp = IntPtr.Zero;
            lpExecInfo.hProcess = IntPtr.Zero;
            lpExecInfo.lpClass = IntPtr.Zero;
            lpExecInfo.lpDirectory = IntPtr.Zero;
            lpExecInfo.lpIDList = IntPtr.Zero;
            lpExecInfo.lpParameters = IntPtr.Zero;
            lpExecInfo.lpVerb = IntPtr.Zero;
            lpExecInfo.nShow = 0;
            lpExecInfo.lpFile = bufferPtr;
            ShellExecuteEx(ref lpExecInfo);
            // lpFile points into this buffer, so it is freed only after ShellExecuteEx has
            // returned; the call's result is not read.
            LocalFree(bufferPtr);
        }    

    }
}
