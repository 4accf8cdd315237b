/*
 * Reads the key=value lines of the embedded Strings.txt resource once, at construction, and
 * answers lookups by key or by numeric id, giving null where no entry exists.
 */
namespace Quaretix.InShop.LMWrapper
{
    using System.Collections.Generic;
    using System.IO;

    public class LanguageManager
    {
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public LanguageManager()
        {
            using (StreamReader reader = new StreamReader(typeof(LanguageManager).Assembly.GetManifestResourceStream("Strings.txt")))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int separator = line.IndexOf('=');
                    // The line is split at the first '=', so a value may hold more '=' signs;
                    // lines without one, or starting with one, are skipped, and a repeated key
                    // keeps its last value.
                    if (separator > 0) strings[line.Substring(0, separator)] = line.Substring(separator + 1);
                }
            }
        }

        public string GetString(int id)
        {
            return GetString(null, id.ToString());
        }

        public string GetString(object owner, string key)
        {
            string text;
            return strings.TryGetValue(key, out text) ? text : null;
        }
    }
}
