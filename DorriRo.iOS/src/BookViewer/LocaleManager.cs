/*
 * Loads a key-to-text map once from an embedded JSON resource and serves lookups through a
 * read-only indexer that falls back to the key.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace DorriRo.Localization
{
    /// <summary>
    /// The reading view's UI texts, from the Strings.json resource; an unknown key gives the key itself.
    /// </summary>
    public class LocaleManager
    {
        public static LocaleManager Instance { get; } = new LocaleManager();

        private readonly Dictionary<string, string> strings;

        private LocaleManager()
        {
            using (Stream stream = typeof(LocaleManager).Assembly.GetManifestResourceStream("DorriRo.Localization.Strings.json"))
            {
                // A missing resource leaves the map empty, so every lookup then returns its own
                // key.
                strings = stream == null ? new Dictionary<string, string>() : JsonConvert.DeserializeObject<Dictionary<string, string>>(new StreamReader(stream).ReadToEnd());
            }
        }

        public string this[string key]
        {
            get
            {
                string value;
                // A null key returns null; for example, Instance["Alert_OK"] gives the stored text
                // or, if it is absent, "Alert_OK".
                return key != null && strings.TryGetValue(key, out value) ? value : key;
            }
        }
    }
}
