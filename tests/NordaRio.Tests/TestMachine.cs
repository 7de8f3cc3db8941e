using System;
using System.Reflection;
using Microsoft.Win32;

namespace NordaRio.Tests
{
    /// <summary>What the registry and file tests share on Mono.</summary>
    static class TestMachine
    {
        public static readonly string CommonData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        /// <summary>
        /// Stands in for Windows' answer to the 64-bit check, which throws on Mono: the native view.
        /// </summary>
        public static void UseNativeRegistryView()
        {
            typeof(InstallUtils).GetField("m_str64RegPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "");
        }

        /// <summary>An HKLM value, or null when the key or the value is missing.</summary>
        public static object Value(string path, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        /// <summary>Deletes an HKLM key with its subkeys, then its parents that are left empty.</summary>
        public static void DeleteKey(string path)
        {
            Registry.LocalMachine.DeleteSubKeyTree(path, false);
            for (int i = path.LastIndexOf('\\'); i > 0; i = path.LastIndexOf('\\'))
            {
                path = path.Substring(0, i);
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                {
                    if (key == null || key.SubKeyCount > 0 || key.ValueCount > 0)
                        return;
                }
                Registry.LocalMachine.DeleteSubKey(path, false);
            }
        }
    }
}
