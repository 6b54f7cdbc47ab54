using System.Collections.Generic;

namespace BriraLio.Misc
{
    /// <summary>
    /// An in-memory table of named values.
    /// </summary>
    public class DataManager
    {
        private Dictionary<string, string> Values = new Dictionary<string, string>();

        public void SetValue(string key, string value)
        {
            Values[key] = value;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a key that was never set.
        /// </summary>
        public string GetValue(string key)
        {
            return Values[key];
        }
    }
}
