/*
 * Declares the managed form of the Windows WinVerifyTrust call and the request it takes. A
 * WINTRUST_DATA built for one file path copies a WINTRUST_FILE_INFO into COM task memory and
 * points pFile at it; the caller passes that request to WinVerifyTrust with an action GUID. Both
 * classes use sequential layout, so their field order must match the native structures.
 */
using System;
using System.Runtime.InteropServices;

namespace Evritra.SimpleTap.SimpleTapInstaller
{
    /// <summary>
    /// Windows' trust check (wintrust.dll), as Package.ConfirmInstall calls it on a package file.
    /// </summary>
    internal static class NativeMethods
    {
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        /// <summary>
        /// SetLastError lets the caller read the Win32 error with Marshal.GetLastWin32Error after
        /// the call; a return value of zero means the file passed the check.
        /// </summary>
        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, [In] WINTRUST_DATA pWVTData);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class WINTRUST_FILE_INFO
        {
            /// <summary>
            /// The native side expects the first field to hold the structure's marshalled size.
            /// </summary>
            public uint cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pcwszFilePath;
            public IntPtr hFile = IntPtr.Zero;
            public IntPtr pgKnownSubject = IntPtr.Zero;

            public WINTRUST_FILE_INFO(string filePath)
            {
                pcwszFilePath = filePath;
            }
        }

        /// <summary>
        /// A request to check one file. The file-info part lives in unmanaged memory, freed when
        /// the request is collected.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class WINTRUST_DATA
        {
            private const uint WTD_UI_ALL = 1;
            private const uint WTD_UI_NONE = 2;
            private const uint WTD_REVOKE_NONE = 0;
            private const uint WTD_CHOICE_FILE = 1;

            public uint cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
            public IntPtr pPolicyCallbackData = IntPtr.Zero;
            public IntPtr pSIPClientData = IntPtr.Zero;
            public uint dwUIChoice;
            public uint fdwRevocationChecks = WTD_REVOKE_NONE;
            public uint dwUnionChoice = WTD_CHOICE_FILE;
            public IntPtr pFile;
            public uint dwStateAction = 0;
            public IntPtr hWVTStateData = IntPtr.Zero;
            public IntPtr pwszURLReference = IntPtr.Zero;
            public uint dwProvFlags = 0;
            public uint dwUIContext = 0;

            /// <param name="fileName">the file to check</param>
            /// <param name="noUI">true to check without showing any dialog</param>
            public WINTRUST_DATA(string fileName, bool noUI)
            {
                // The UI choice is fixed here; the revocation and union choices keep their field
                // defaults, so every request checks a file without revocation checks.
                dwUIChoice = noUI ? WTD_UI_NONE : WTD_UI_ALL;
                // The native union field holds a pointer to the file info, so the info is copied
                // into its own unmanaged block. false is passed because the new block has nothing
                // to free yet.
                pFile = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
                Marshal.StructureToPtr(new WINTRUST_FILE_INFO(fileName), pFile, false);
            }

            ~WINTRUST_DATA()
            {
                // This frees the path string that StructureToPtr marshalled, which has to happen
                // before the block that points to it is released.
                Marshal.DestroyStructure(pFile, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeCoTaskMem(pFile);
            }
        }
    }
}
