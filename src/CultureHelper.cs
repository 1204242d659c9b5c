using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Data;

namespace mdaTool
{
    /// <summary>
    /// Looks texts up in the string table of Properties/Resources, switches the UI language and
    /// tells subscribers when it changed. Translate, TranslateToKey and SetCulture touch no WPF
    /// type, so they also run without a WPF runtime; everything that needs WPF sits in its own
    /// methods.
    /// </summary>
    public static class CultureHelper
    {
        private const string ResourceProviderKey = "resource";

        /// <summary>
        /// The callbacks of each owner. The table holds its keys weakly and keeps a value only while
        /// its key lives, so a callback that captures its owner does not keep that owner alive.
        /// </summary>
        private static readonly ConditionalWeakTable<object, List<Action>> subscribers = new ConditionalWeakTable<object, List<Action>>();

        /// <summary>
        /// Returns the text of the key in the current culture. A key that the table does not hold,
        /// or a table that cannot be found, gives the key itself.
        /// </summary>
        public static string Translate(string key)
        {
            string value = null;
            try
            {
                value = Properties.Resources.ResourceManager.GetString(key, Properties.Resources.Culture);
            }
            catch (MissingManifestResourceException)
            {
            }
            return value ?? key;
        }

        /// <summary>
        /// Finds the key whose text is the given text. The current culture is searched first, then
        /// every supported language and the neutral table, because stored names may have been
        /// written in any of them (the tree root is always stored as the English text). Returns the
        /// text itself when no key matches.
        /// </summary>
        public static string TranslateToKey(string text)
        {
            foreach (CultureInfo culture in GetLookupCultures())
            {
                ResourceSet resourceSet;
                try
                {
                    resourceSet = Properties.Resources.ResourceManager.GetResourceSet(culture, true, false);
                }
                catch (MissingManifestResourceException)
                {
                    continue;
                }
                if (resourceSet == null)
                {
                    continue;
                }
                foreach (DictionaryEntry entry in resourceSet)
                {
                    if (entry.Value is string value && value == text)
                    {
                        return (string)entry.Key;
                    }
                }
            }
            return text;
        }

        private static IEnumerable<CultureInfo> GetLookupCultures()
        {
            List<CultureInfo> cultures = new List<CultureInfo>
            {
                Properties.Resources.Culture ?? CultureInfo.CurrentUICulture
            };
            foreach (pop.Languages language in ConfigSetting.Default.SupportLanages)
            {
                cultures.Add(new CultureInfo(language.LangCultureName));
            }
            cultures.Add(CultureInfo.InvariantCulture);
            return cultures.Distinct();
        }

        /// <summary>
        /// Applies the key to the item, e.g. to set its translated header. A null item is skipped.
        /// </summary>
        public static void TranslateItem<T>(T item, string key, Action<T, string> apply)
        {
            if (item != null)
            {
                apply(item, key);
            }
        }

        /// <summary>
        /// Registers a callback that runs after every culture change (RefreshAllProp). It is not
        /// run now. The owner is held weakly, so the callback ends with its owner.
        /// </summary>
        public static void CultureSubscribe(object owner, Action onChanged)
        {
            lock (subscribers)
            {
                subscribers.GetOrCreateValue(owner).Add(onChanged);
            }
        }

        /// <summary>
        /// Sets the culture of the string table and the UI culture of this thread and of new
        /// threads. The formatting culture is left alone.
        /// </summary>
        public static void SetCulture(string cultureName)
        {
            CultureInfo culture = new CultureInfo(cultureName);
            Properties.Resources.Culture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }

        public static string GetCultureName()
        {
            return (Properties.Resources.Culture ?? CultureInfo.CurrentUICulture).Name;
        }

        /// <summary>
        /// The object behind the application resource "resource" (an ObjectDataProvider in
        /// App.xaml), so that XAML can bind to the string table's properties.
        /// </summary>
        public static Properties.Resources GetResourceInstance()
        {
            return new Properties.Resources();
        }

        /// <summary>
        /// Makes every binding to the "resource" source read its text again, then runs the
        /// subscribed callbacks on the UI thread.
        /// </summary>
        public static void RefreshAllProp()
        {
            RefreshResourceProvider();
            List<Action> callbacks;
            lock (subscribers)
            {
                callbacks = subscribers.SelectMany(pair => pair.Value).ToList();
            }
            foreach (Action callback in callbacks)
            {
                RunOnUIThread(callback);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RefreshResourceProvider()
        {
            if (Application.Current?.TryFindResource(ResourceProviderKey) is ObjectDataProvider provider)
            {
                provider.Refresh();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RunOnUIThread(Action callback)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null)
            {
                dispatcher.Invoke(callback);
            }
            else
            {
                callback();
            }
        }
    }
}
