/*
 * Holds one key/value pair of strings to attach to a logged event.
 */
using System.Collections.Generic;

namespace QuateVia.game.Logging
{
    /// <summary>
    /// Convenience structure for parameters of logged events
    /// </summary>
    public struct LogEventParameter
    {
        public string key;
        public string value;

        /// <summary>
        /// Initialiazing helper structure for events parameters List
        /// </summary>
        /// <param name="key">parameter key</param>
        /// <param name="value">parameter value</param>
        public LogEventParameter(string key, string value)
        {
            this.key = key;
            this.value = value;
        }
        /// <summary>
        /// Other argument types are converted with ToString, so a null key or value here throws;
        /// string arguments bind to the string constructor and may stay null.
        /// </summary>
        public LogEventParameter(object key, object value)
        {
            this.key = key.ToString();
            this.value = value.ToString();
        }
    }
}
