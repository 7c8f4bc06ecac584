/*
 * Hands out names that have not been given before, by appending a counter to the preferred name.
 */
using System.Collections.Generic;
using System.Linq;


namespace torrirex.utils
{
    public class unique_name_provider
    {
        private readonly IDictionary<string, bool> _used_names;

        public unique_name_provider()
        {
            _used_names = new Dictionary<string, bool>();
        }

        public unique_name_provider(unique_name_provider r)
        {
            // Copies the used names, so names given by either provider afterwards do not affect
            // the other.
            _used_names = new Dictionary<string, bool>(r._used_names);
        }

        /// <summary>
        /// Tries the name, then name1, name2 and so on. For example, with 'a' and 'a1' taken it
        /// returns 'a2'; the result is recorded, so it is never returned again.
        /// </summary>
        public string get_name(string preferred_name)
        {
            var name = preferred_name;
            var wave_number = 1;
            while (_used_names.ContainsKey(name))
            {
                name = string.Concat(preferred_name, wave_number);
                ++wave_number;
            }

            _used_names.Add(name, true);
            return name;
        }
    }
}
