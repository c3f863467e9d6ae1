/*
 * Looks up strings by key in a XAML resource dictionary that is loaded from the English strings
 * file on first use, returning an empty string if the load or cast throws.
 */
using System;
using System.Windows;

namespace SoldaNia
{
    static class StringResManager
    {
        static ResourceDictionary myResourceDictionary = new ResourceDictionary();

        public static void LoadResource()
        {
            myResourceDictionary.Source = new Uri(@"/SoldaNia;component/Resources/StringsEnglish.xaml", UriKind.Relative);
        }

        public static string GetResourceString(string key)
        {
            try
            {
                // A Count of zero means Source has not been set yet, so the first call loads the
                // file.
                if (myResourceDictionary.Count == 0)
                    LoadResource();

                string resourceValue = (string)myResourceDictionary[key];

                return resourceValue;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
