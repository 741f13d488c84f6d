using System;
using System.Windows;

namespace GameFirst_IV_4
{
    /// <summary>
    /// Picks the string dictionary of the view by Windows language code.
    /// </summary>
    public class language
    {
        private const int English = 1033;

        public ResourceDictionary selectLanguage(int code)
        {
            //-1: the default language, English
            if (code == -1 || code == English)
            {
                ResourceDictionary dictionary = new ResourceDictionary();
                dictionary.Source = new Uri("pack://application:,,,/lang/en-US.xaml", UriKind.Absolute);
                return dictionary;
            }

            //no dictionary for this language
            return null;
        }
    }
}
