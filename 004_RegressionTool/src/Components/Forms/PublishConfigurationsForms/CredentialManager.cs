/*
 * Stores and reads a user name and password per target string as a generic credential of the
 * current Windows user, through the advapi32 CredReadW, CredWriteW and CredFree calls. Reading
 * copies the native record into managed strings and then frees the buffer Windows allocated.
 * Writing encodes the password as UTF-16 bytes into unmanaged memory that is freed once the write
 * returns, so passwords round-trip as UTF-16 text.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace RegressionTool.Components.Forms.PublishConfigurationsForms
{
    /// <summary>
    /// Reads and writes generic credentials of the current Windows user (the Credential Manager),
    /// one a target such as a server URL.
    /// </summary>
    public static class CredentialManager
    {
        /// <summary>
        /// Win32 credential type for a generic credential.
        /// </summary>
        private const int CRED_TYPE_GENERIC = 1;
        /// <summary>
        /// Win32 persistence value that keeps the credential for this user on this machine across
        /// logon sessions.
        /// </summary>
        private const int CRED_PERSIST_LOCAL_MACHINE = 2;

        /// <summary>
        /// Mirrors the Win32 CREDENTIALW layout field by field, so the field order must not change;
        /// the Unicode char set marshals the strings as UTF-16 pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NativeCredential
        {
            public int Flags;
            public int Type;
            public string TargetName;
            public string Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            /// <summary>
            /// Size in bytes, not characters.
            /// </summary>
            public int CredentialBlobSize;
            public IntPtr CredentialBlob;
            public int Persist;
            public int AttributeCount;
            public IntPtr Attributes;
            public string TargetAlias;
            public string UserName;
        }

        [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredRead(string target, int type, int flags, out IntPtr credential);

        [DllImport("advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredWrite(ref NativeCredential credential, int flags);

        [DllImport("advapi32.dll")]
        private static extern void CredFree(IntPtr buffer);

        /// <summary>The credential stored for the target, or null when there is none.</summary>
        public static Credential ReadCredential(string target)
        {
            // Any failure of CredRead, not only a missing entry, gives null, and no error code is
            // read.
            if (!CredRead(target, CRED_TYPE_GENERIC, 0, out IntPtr pointer))
                return null;
            try
            {
                // PtrToStructure copies the fields, strings included, into managed memory, which
                // is why freeing the native buffer afterwards is fine.
                var native = (NativeCredential)Marshal.PtrToStructure(pointer, typeof(NativeCredential));
                // The byte count is halved to get UTF-16 characters, for example 10 bytes become 5
                // characters; an empty blob gives an empty string, never null.
                string password = native.CredentialBlobSize > 0 ? Marshal.PtrToStringUni(native.CredentialBlob, native.CredentialBlobSize / 2) : string.Empty;
                return new Credential(native.UserName, password);
            }
            finally
            {
                // Releases the buffer CredRead allocated, even when marshalling throws.
                CredFree(pointer);
            }
        }

        public static void WriteCredential(string target, string userName, string password)
        {
            // A null password is stored as an empty blob.
            byte[] blob = Encoding.Unicode.GetBytes(password ?? string.Empty);
            var native = new NativeCredential
            {
                Type = CRED_TYPE_GENERIC,
                TargetName = target,
                UserName = userName,
                CredentialBlobSize = blob.Length,
                CredentialBlob = Marshal.AllocCoTaskMem(Math.Max(blob.Length, 1)),
                Persist = CRED_PERSIST_LOCAL_MACHINE
            };
            try
            {
                Marshal.Copy(blob, 0, native.CredentialBlob, blob.Length);
                // SetLastError on the import is what lets GetLastWin32Error report the failing
                // code in the thrown Win32Exception.
                if (!CredWrite(ref native, 0))
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }
            finally
            {
                // Freed whether the write succeeded or threw.
                Marshal.FreeCoTaskMem(native.CredentialBlob);
            }
        }
    }
}
