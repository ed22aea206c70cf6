/*
 * Writes string pairs as "key=value" lines joined by '\n', and parses such text back into a
 * dictionary.
 */
using System.Collections.Generic;
using System.Text;

namespace QuateVia.files
{
    /// <summary>
    /// A simple format for small data sets. Numbers should be saved as strings using the
    /// Serialize() function.
    /// </summary>
    public class SimpleProperties
    {
        public const char VALUE_DELIMITER = '=';

        public static string Serialize(params KeyValuePair<string, string>[] vals)
        {
            var builder = new StringBuilder();

            foreach (var pair in vals)
            {
                // Nothing is escaped, so a '\n' in a value or an '=' in a key will not load back
                // intact.
                if (builder.Length > 0)
                    builder.Append('\n');

                builder.Append(pair.Key);
                builder.Append(VALUE_DELIMITER);
                builder.Append(pair.Value);
            }

            return builder.ToString();
        }

        public static Dictionary<string, string> Load(string text)
        {
            string[] lines = text.Split(new[] {'\n'});
            var dict = new Dictionary<string, string>();

            foreach (string rawLine in lines)
            {
                string line = rawLine.Trim();
                // Trimming also removes a trailing '\r'. Blank lines, "//" lines and lines without
                // '=' are skipped.
                if (line.Length > 0 && !line.StartsWith("//") && line.Contains(VALUE_DELIMITER))
                {
                    // Splits at the first '=' only, so "a=b=c" gives key "a" and value "b=c".
                    // Spaces around '=' stay in the key and value, and a repeated key keeps its
                    // last value.
                    string[] pair = line.Split(new[] {'='}, 2);
                    dict[pair[0]] = pair[1];
                }
            }

            return dict;
        }
    }
}
