/*
 * Applies a locale chosen in the registry to the thread that first asks for the single shared
 * instance, setting both its formatting culture and its UI culture. The instance is built lazily
 * under a lock. The private constructor reports failure through a ref flag and a static field, and
 * the Instance getter rethrows that stored exception.
 */
using System;
using System.Threading;
using System.Globalization;
using Microsoft.Win32;

namespace AppScan.Utilities
{
    /// <summary>
    /// A singleton class to localize resources intended to be used by one and only one process
    /// </summary>
    /// <threadsafety static="true" instance="false" />
    public class Localize
    {
        #region Constructors

        // Default constructor private to prevent instantiation
        private Localize(ref bool isDefault)
        {
            try
            {
                // Opens the key under HKLM, creating it if it is absent. The path joins the two
                // constants, the second of which supplies the separating backslash.
                using (RegistryKey locKey = Registry.LocalMachine.CreateSubKey(AppScanRegistryName + LocalizationRegistryName, RegistryKeyPermissionCheck.ReadSubTree))
                {
                    // If the key can't be opened, the thread's cultures stay as they were and no
                    // error is recorded.
                    if (locKey != null)
                    {
                        object selectedLocale = locKey.GetValue(LocaleRegistryValue);

                        string enUS = "en-US";
                        CultureInfo currentCulture = null;

                        // With no Locale value, en-US is used. A value that isn't a valid culture
                        // name makes CultureInfo throw, which ends up in the catch below.
                        if (selectedLocale != null)
                            currentCulture = new CultureInfo(selectedLocale.ToString(), true);
                        else
                            currentCulture = new CultureInfo(enUS, true);

                        // Only the calling thread changes; other threads keep their own cultures.
                        Thread.CurrentThread.CurrentCulture = currentCulture;
                        Thread.CurrentThread.CurrentUICulture = currentCulture;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a registry access error or a bad culture name, is passed
                // back to Instance through the flag and the static field.
                isDefault = true;
                exception = e;
            }
        }

        #endregion Constructors

        #region Public methods

        public static Localize Instance
        {
            get
            {
                lock (localizeInstanceLock)
                {
                    if (localizeInstance == null)
                    {
                        bool isDefault = false;
                        // The instance is stored even if construction failed, so only this first
                        // call throws. Later calls return the instance without the error.
                        localizeInstance = new Localize(ref isDefault);
                        if (isDefault)
                            throw exception;
                    }

                    return localizeInstance;
                }
            }
        }

        public CultureInfo CurrentCulture
        {
            // Reads the calling thread's culture, which matches the registry choice only on the
            // thread where the instance was created.
            get { return Thread.CurrentThread.CurrentCulture; }
        }

        /// <summary>
        /// Has no body. Calling it through Instance only forces the one-time setup.
        /// </summary>
        public void Initialize()
        {
        }

        #endregion Public methods

        #region Private methods, fields, constants, and structs

        private static Localize localizeInstance = null;
        private static object localizeInstanceLock = new object();
        private static Exception exception;

        private const string AppScanRegistryName = "Software\\IBM\\Rational AppScan";
        private const string LocalizedRegistryValue = "Localized";
        private const string LocalizationRegistryName = "\\Localization";
        private const string LocaleRegistryValue = "Locale";

        #endregion Private methods, fields, constants, and structs
    }
}
