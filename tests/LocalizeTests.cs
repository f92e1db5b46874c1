/*
 * Checks that Localize.Instance reads a locale from a registry value under HKEY_LOCAL_MACHINE and
 * applies it to the thread's culture and UI culture. The key and value names are read from
 * Localize's private static fields by reflection. The test writes fr-FR, then restores the earlier
 * value, or deletes the value if none existed, and resets both thread cultures.
 */
using System.Globalization;
using System.Reflection;
using System.Threading;
using AppScan.Utilities;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class LocalizeTests
    {
        private static string Constant(string name)
        {
            // If no such field exists, GetField returns null and the GetValue call throws
            // NullReferenceException.
            return (string)typeof(Localize).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        [Fact]
        public void InstanceTakesTheLocaleFromTheRegistry()
        {
            string keyName = Constant("AppScanRegistryName") + Constant("LocalizationRegistryName");
            string valueName = Constant("LocaleRegistryValue");
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
            object saved;
            // Mono drops a key's open handles when another handle of it closes, so each step opens its own.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyName))
            {
                saved = key.GetValue(valueName);
                key.SetValue(valueName, "fr-FR");
            }
            try
            {
                Localize localize = Localize.Instance;
                Assert.Equal("fr-FR", Thread.CurrentThread.CurrentCulture.Name);
                Assert.Equal("fr-FR", Thread.CurrentThread.CurrentUICulture.Name);
                Assert.Equal("fr-FR", localize.CurrentCulture.Name);
            }
            finally
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyName))
                {
                    // A null saved value means the value did not exist before, so it is removed
                    // instead of set.
                    if (saved == null)
                        key.DeleteValue(valueName);
                    else
                        key.SetValue(valueName, saved);
                }
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }
    }
}
