/*
 * Writes and deletes string values under HKEY_LOCAL_MACHINE, either through the process's default
 * registry view or in both the 32-bit and 64-bit views. The view-specific path calls
 * RegCreateKeyExW with a KEY_WOW64 flag. Reflection on non-public framework members pulls the HKLM
 * handle out of a RegistryKey and wraps the new handle back into one. Keys are created if missing,
 * and the caller disposes each returned RegistryKey, which owns its handle.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace FilterWebPart.Licensing
{
    internal class RegistryManager
    {
        [DllImport("advapi32.dll", EntryPoint = "RegCreateKeyExW", CharSet = CharSet.Unicode)]
        private static extern int RegCreateKeyEx(IntPtr hKey, string subKey, Int32 reserved, string lpClass, Int32 options, Int32 desired, Int32 securityAttributes, out IntPtr phkResult, out IntPtr lpdwDisposition);

        const Int32 KEY_QUERY_VALUE = 1;
        const Int32 KEY_SET_VALUE = 2;
        const Int32 KEY_CREATE_SUB_KEY = 4;
        /// <summary>
        /// KEY_WOW64_32KEY (0x200) and KEY_WOW64_64KEY (0x100) select a registry view regardless of
        /// the process's bitness.
        /// </summary>
        const Int32 KEY_WOW64_32KEY = 512;
        const Int32 KEY_WOW64_64KEY = 256;

        /// <summary>
        /// Opens or creates path under HKLM in the view chosen by regParam, with query, set and
        /// create-subkey rights. Any nonzero Win32 status becomes a plain Exception. The method
        /// relies on RegistryKey having a private field named hkey and a non-public (handle,
        /// writable) constructor.
        /// </summary>
        static RegistryKey GetRegestryKey(string path, int regParam)
        {
            FieldInfo hkeyField = GetHkeyField();
            RegistryKey localMachine = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "");
            SafeHandle hkeyHandle = (SafeHandle)(hkeyField.GetValue(localMachine));
            IntPtr hkey = hkeyHandle.DangerousGetHandle();
            IntPtr newKeyHandle;
            IntPtr disposition;
            int result = RegCreateKeyEx(hkey, path, 0, null, 0, KEY_QUERY_VALUE | KEY_SET_VALUE | KEY_CREATE_SUB_KEY | regParam, 0, out newKeyHandle, out disposition);
            if (result != 0) throw new Exception("Cannot create registry key");
            // Wrapping the raw handle lets the RegistryKey close it on Dispose.
            SafeHandle newKeySafeHandle = CreateRegistrySafeHandle(newKeyHandle);
            RegistryKey newKey =
                (RegistryKey)
                Activator.CreateInstance(typeof(RegistryKey),
                                         BindingFlags.NonPublic | BindingFlags.Instance,
                                         null, new object[] { newKeySafeHandle, true }, null);
            return newKey;
        }

        /// <summary>
        /// SafeRegistryHandle is looked up by name in the assembly that defines SafeHandle and
        /// built through its non-public (IntPtr, ownsHandle) constructor.
        /// </summary>
        static SafeHandle CreateRegistrySafeHandle(IntPtr handle)
        {
            Assembly mscorlib = typeof(SafeHandle).Assembly;
            Type type = mscorlib.GetType("Microsoft.Win32.SafeHandles.SafeRegistryHandle");
            SafeHandle result =
                (SafeHandle)
                Activator.CreateInstance(type,
                                         BindingFlags.NonPublic | BindingFlags.Instance,
                                         null, new object[] { handle, true }, null);
            return result;
        }

        static FieldInfo GetHkeyField()
        {
            Type registryKeyType = typeof(RegistryKey);
            FieldInfo hkeyField = registryKeyType.GetField("hkey",
                                                           BindingFlags.NonPublic | BindingFlags.Instance);
            return hkeyField;
        }

        /// <summary>
        /// Uses the process's default view, so a 32-bit process on 64-bit Windows writes to the
        /// WOW6432Node-redirected location.
        /// </summary>
        public static void SetStandartValue(string path, string name, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
            {
                key.SetValue(name, value);
            }
        }

        /// <summary>
        /// Writes the value into both views. The 32-bit write must succeed, while any failure
        /// writing the 64-bit view is swallowed.
        /// </summary>
        public static void SetValue(string path, string name, string value)
        {
            using (RegistryKey key = RegistryManager.GetRegestryKey(path, KEY_WOW64_32KEY))
            {
                key.SetValue(name, value);
            }

            try
            {
                using (RegistryKey key = RegistryManager.GetRegestryKey(path, KEY_WOW64_64KEY))
                {
                    key.SetValue(name, value);
                }
            }
            catch { }
        }

        public static void DeleteStandartValue(string path, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path, true))
            {
                key.DeleteValue(name, false);
            }
        }

        /// <summary>
        /// Deletes from the 32-bit view, then from the 64-bit view only when the process is 64-bit.
        /// A missing value is ignored, but GetRegestryKey creates the key when absent, and its
        /// errors propagate.
        /// </summary>
        public static void DeleteValue(string path, string name)
        {
            using (RegistryKey key = RegistryManager.GetRegestryKey(path, KEY_WOW64_32KEY))
            {
                key.DeleteValue(name, false);
            }
            if (IntPtr.Size == 8)
            {
                using (RegistryKey key = RegistryManager.GetRegestryKey(path, KEY_WOW64_64KEY))
                {
                    key.DeleteValue(name, false);
                }
            }
        }
    }
}
