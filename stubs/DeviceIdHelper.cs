// Stand-in for the vendor's Box.Desktop.DeviceId library.
using System;
using Microsoft.Win32;

namespace Box.Desktop.DeviceId
{
    public static class DeviceIdHelper
    {
        /// <summary>
        /// A GUID made on the first call and kept in the registry hive that perMachine picks, so
        /// every later start gets the same id.
        /// </summary>
        public static string GetDeviceId(bool perMachine)
        {
            using (RegistryKey key = (perMachine ? Registry.LocalMachine : Registry.CurrentUser).CreateSubKey(@"Software\Box\Device"))
            {
                string deviceId = key.GetValue("DeviceId") as string;
                if (string.IsNullOrEmpty(deviceId))
                {
                    deviceId = Guid.NewGuid().ToString();
                    key.SetValue("DeviceId", deviceId);
                    key.Flush();
                }
                return deviceId;
            }
        }
    }
}
