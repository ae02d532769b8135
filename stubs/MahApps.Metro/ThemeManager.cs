// Stand-in for MahApps.Metro's ThemeManager (accent registration), which is not served here.
using System;
using System.Collections.Generic;
using System.Windows;

namespace MahApps.Metro
    {
    public static class ThemeManager
        {
        private static readonly Dictionary<string, ResourceDictionary> Accents = new Dictionary<string, ResourceDictionary>();

        /// <summary>
        /// Loads the accent's resource dictionary and merges it into the application's resources,
        /// so its keys resolve everywhere; an accent added again under the same name replaces the
        /// earlier one.
        /// </summary>
        public static void AddAccent(string name, Uri resourceAddress)
            {
            var resources = Application.Current.Resources.MergedDictionaries;
            if (Accents.TryGetValue(name, out var earlier))
                resources.Remove(earlier);

            var accent = new ResourceDictionary { Source = resourceAddress };
            Accents[name] = accent;
            resources.Add(accent);
            }
        }
    }
