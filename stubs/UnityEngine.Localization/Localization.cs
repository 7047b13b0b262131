// Stand-in for Unity's Localization package: the locales and the start-up choice come from
// Data/Locales.json (the saved PlayerPrefs key, else the default), and string tables from
// Data/<table>.json ({ "code": { "key": "text" } }). Everything is loaded at once on first use.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine.Localization.Settings;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public string Code { get; }
        public LocaleIdentifier(string code) { Code = code; }
    }

    public class Locale
    {
        public LocaleIdentifier Identifier { get; set; }
        public string LocaleName { get; set; }
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();
    }

    public class LocalizedStringDatabase
    {
        /// <summary>The text of key in the table for the selected locale; fails when the table lacks it.</summary>
        public AsyncOperationHandle<string> GetLocalizedStringAsync(string table, string key)
        {
            var code = LocalizationSettings.SelectedLocale?.Identifier.Code ?? "";
            var file = Host.DataFile(table + ".json");
            var text = File.Exists(file) ? (string)JObject.Parse(File.ReadAllText(file))[code]?[key] : null;
            return text != null
                ? AsyncOperationHandle<string>.Done(text)
                : AsyncOperationHandle<string>.Fail($"No entry '{key}' in table '{table}' for locale '{code}'");
        }
    }

    public static class LocalizationSettings
    {
        static LocalesProvider s_Available;
        static Locale s_Selected;

        public static event Action<Locale> SelectedLocaleChanged;

        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();

        /// <summary>
        /// Already done when read, since everything loads synchronously here; the package's own
        /// initialization can still be running when it is read.
        /// </summary>
        public static AsyncOperationHandle<LocalesProvider> InitializationOperation => AsyncOperationHandle<LocalesProvider>.Done(AvailableLocales);

        public static LocalesProvider AvailableLocales
        {
            get { Load(); return s_Available; }
        }

        public static Locale SelectedLocale
        {
            get { Load(); return s_Selected; }
            set
            {
                Load();
                if (s_Selected == value) return;
                s_Selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }

        static void Load()
        {
            if (s_Available != null) return;
            var data = JObject.Parse(File.ReadAllText(Host.DataFile("Locales.json")));
            s_Available = new LocalesProvider();
            foreach (var l in data["locales"])
                s_Available.Locales.Add(new Locale { Identifier = new LocaleIdentifier((string)l["code"]), LocaleName = (string)l["name"] });
            var saved = PlayerPrefs.GetString((string)data["prefsKey"], (string)data["default"]);
            s_Selected = s_Available.Locales.Find(l => l.Identifier.Code == saved)
                ?? s_Available.Locales.Find(l => l.Identifier.Code == (string)data["default"]);
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook() => Host.ResetPhase += () => { s_Available = null; s_Selected = null; SelectedLocaleChanged = null; };
    }
}
