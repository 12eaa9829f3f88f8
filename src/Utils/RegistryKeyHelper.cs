/*
 * Keeps settings under HKEY_LOCAL_MACHINE\SOFTWARE\BridaVio, always through the 32-bit registry
 * view, so on 64-bit Windows the item sits under the WOW6432Node branch. CreateRegeditItem makes
 * the item. Writing, reading and the value check open the item and expect it to be there already,
 * so the item check and creation come first. Each call opens and closes its own handles and keeps
 * no state between calls.
 */
using Microsoft.Win32;
using System;

namespace BridaVio.Utils
{
    public static class RegistryKeyHelper
    {
        /// <summary>
        /// These hold the names of values stored in the item and are passed as the Key argument of
        /// the methods below.
        /// </summary>
        public static string ServerAddressKey = "ServerAddress";
        public static string GuidKey = "Guid";
        public static string Version = "Version";

        /// <summary>
        /// 新建注册表项
        /// </summary>
        public static void CreateRegeditItem()
        {
            RegistryKey hkml = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            // CreateSubKey opens the item if it already exists, so calling this twice leaves one
            // item. Writing under HKEY_LOCAL_MACHINE needs administrator rights.
            RegistryKey item = hkml.CreateSubKey(@"SOFTWARE\BridaVio");
            item.Close();
            hkml.Close();
        }


        /// <summary>
        /// 在这个注册表项目建立键
        /// </summary>
        public static void CreateRegeditKey(string Key,string Value="")
        {
            RegistryKey hkml = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            // The item is opened writable because SetValue requires it. With the default argument,
            // the value is stored as an empty string.
            RegistryKey item = hkml.OpenSubKey(@"SOFTWARE\BridaVio", true);
            item.SetValue(Key, Value);
            item.Close();
            hkml.Close();
        }

        /// <summary>
        /// 获取指定键的值
        /// </summary>
        public static string ReadRegeditKey(string Key)
        {
            RegistryKey hkml = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            RegistryKey item = hkml.OpenSubKey(@"SOFTWARE\BridaVio");
            // The value must exist under the item. Whatever type is stored comes back as its
            // ToString text.
            string Val = item.GetValue(Key).ToString();
            item.Close();
            hkml.Close();
            return Val;

        }
        /// <summary>
        /// 判断项是否存在
        /// </summary>
        public static bool IsRegeditItemExist()
        {
            string[] subkeyNames;
            RegistryKey hkml = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            RegistryKey software = hkml.OpenSubKey("SOFTWARE");
            // Only direct children of SOFTWARE in the 32-bit view are listed. The loop closes both
            // handles and returns at the first match.
            subkeyNames = software.GetSubKeyNames();
            // 取得该项下所有子项的名称的序列，并传递给预定的数组中
            foreach (string keyName in subkeyNames)

            // 遍历整个数组  
            {
                // The match is case-sensitive, so only a subkey spelled exactly BridaVio counts.
                if (keyName == "BridaVio")
                //判断子项的名称，如果跟预定义的名称一样，则表示注册表信息已经写入  
                {
                    software.Close();
                    hkml.Close();
                    return true;
                }
            }

            software.Close();
            hkml.Close();
            return false;
        }


        /// <summary>
        /// 判断键是否存在
        /// </summary>
        public static bool IsRegeditKeyExist(string Key)
        {
            string[] valueNames;
            RegistryKey hkml = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            RegistryKey item = hkml.OpenSubKey(@"SOFTWARE\BridaVio");
            // Checks value names inside the BridaVio item, not subkeys. The item must already
            // exist.
            valueNames = item.GetValueNames();
            // 取得该项下所有值的名称的序列，并传递给预定的数组中
            foreach (string valueName in valueNames)

            // 遍历整个数组  
            {
                // The == comparison is ordinal, so a value named guid would not match GuidKey's
                // "Guid".
                if (valueName == Key)
                //判断值的名称，如果跟预定义的名称一样，则表示注册表信息已经写入  
                {
                    item.Close();
                    hkml.Close();
                    return true;
                }
            }

            item.Close();
            hkml.Close();
            return false;
        }

    }
}
