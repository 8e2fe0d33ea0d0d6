using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace T9_ControlCenter
{
    /// <summary>
    /// 设备的实例信息: the devices that Windows has recorded under
    /// HKLM\SYSTEM\CurrentControlSet\Enum (enumerator, device, instance).
    /// </summary>
    public class HardwareInfo
    {
        /// <summary>
        /// Returns the DeviceDesc of every device instance. A key that cannot be opened, or an
        /// instance without a DeviceDesc, is skipped. Each key opened is closed again.
        /// </summary>
        public string[] GetAll()
        {
            List<string> l_devices = new List<string>();
            RegistryKey l_enum = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum");
            if (l_enum == null)
            {
                return l_devices.ToArray();
            }
            foreach (string enumerator in l_enum.GetSubKeyNames())
            {
                RegistryKey l_enumerator = l_enum.OpenSubKey(enumerator);
                if (l_enumerator == null)
                {
                    continue;
                }
                foreach (string device in l_enumerator.GetSubKeyNames())
                {
                    RegistryKey l_device = l_enumerator.OpenSubKey(device);
                    if (l_device == null)
                    {
                        continue;
                    }
                    foreach (string instance in l_device.GetSubKeyNames())
                    {
                        RegistryKey l_instance = l_device.OpenSubKey(instance);
                        object l_desc = l_instance == null ? null : l_instance.GetValue("DeviceDesc");
                        if (l_desc != null)
                        {
                            l_devices.Add(l_desc.ToString());
                        }
                        if (l_instance != null)
                        {
                            l_instance.Close();
                        }
                    }
                    l_device.Close();
                }
                l_enumerator.Close();
            }
            l_enum.Close();
            return l_devices.ToArray();
        }
    }
}
