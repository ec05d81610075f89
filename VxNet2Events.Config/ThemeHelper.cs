using System;
using System.Windows;

namespace VxNet2Events.Config
{
    public static class ThemeHelper
    {
        /// <summary>
        /// Merges the dialog library's shared theme, with the styles its dialogs use, into the
        /// given resources.
        /// </summary>
        public static void ImportGlobalResourceDictionaries(ResourceDictionary resources)
        {
            resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/Pelco.Phoenix.Common;component/Themes/Shared.xaml")
            });
        }
    }
}
