// Stand-in for the vendor's Box.Utilities.Util registry helper: reads through Microsoft.Win32.
using Microsoft.Win32;

namespace Box.Utilities.Util
{
    public class RegistryUtilities
    {
        /// <summary>
        /// Every read names its own hive, so the one given here is not kept.
        /// </summary>
        public RegistryUtilities(RegistryHive hive)
        {
        }

        /// <summary>
        /// False when the key or the value is missing.
        /// </summary>
        public bool GetValue(string subKey, string name, out string value, RegistryHive hive)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (RegistryKey key = baseKey.OpenSubKey(subKey))
            {
                value = key?.GetValue(name)?.ToString();
                return value != null;
            }
        }
    }
}
