using System.Collections.Generic;

namespace Jalrobex.FocuserManager
{
    public static class Extensions
    {
        /// <summary>
        /// Unlike the standard GetValueOrDefault, an unknown key does not give default(TValue).
        /// </summary>
        public static TValue GetValueOrFirst<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
        {
            if (dictionary.ContainsKey(key))
            {
                return dictionary[key];
            }

            //return whatever is first in the list, even it it isn't Alpaca ID 0
            return System.Linq.Enumerable.First(dictionary).Value;

        }
    }
}
