/*
 * Looks up brushes by key in a XAML resource dictionary that is loaded from the Styles file on
 * first use.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SoldaNia
{
    static class StyleResManager
    {
        static ResourceDictionary myResourceDictionary = new ResourceDictionary();

        public static void LoadResource()
        {
            myResourceDictionary.Source = new Uri(@"/SoldaNia;component/Resources/Styles.xaml", UriKind.Relative);
        }

        public static SolidColorBrush GetResourceColor(string key)
        {
            try
            {
                // An empty dictionary triggers the load, so callers need not call LoadResource
                // first.
                if (myResourceDictionary.Count == 0)
                    LoadResource();

                SolidColorBrush resourceValue = (SolidColorBrush)myResourceDictionary[key];

                return resourceValue;
            }
            catch
            {
                // Any failure, such as a value that is not a SolidColorBrush, yields a black brush
                // instead.
                return new SolidColorBrush(Colors.Black);
            }
        }

    }
}
