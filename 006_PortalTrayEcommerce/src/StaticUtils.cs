using System;
using System.Collections.Generic;
using System.Linq;

namespace Portal.TrayEcommerce
{
    public static class StaticUtils
    {
        /// <summary>
        /// Each element must be a Dictionary&lt;string, object&gt; whose first value is itself a
        /// Dictionary&lt;string, object&gt;. Only that inner dictionary is mapped to T. A
        /// non-dictionary element or an empty outer dictionary throws.
        /// </summary>
        public static List<T> ToListObject<T>(object[] source) where T : class, new()
        {
            List<T> lista = new List<T>();
            foreach (var item in source)
            {
                var x = (item as Dictionary<string, object>).Values;
                Dictionary<string, object> dicionario = (Dictionary<string, object>)x.ToList()[0];

                lista.Add(ToObject<T>(dicionario));
            }

            return lista;
        }

        /// <summary>
        /// Keys must match public property names exactly (case-sensitive). Unknown keys and values
        /// not assignable to the property type, such as a long for an int property, are skipped
        /// silently.
        /// </summary>
        private static T ToObject<T>(this IDictionary<string, object> source) where T : class, new()
        {
            var someObject = new T();
            var someObjectType = someObject.GetType();

            foreach (var item in source)
            {
                try
                {
                    someObjectType.GetProperty(item.Key).SetValue(someObject, item.Value, null);
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return someObject;
        }
    }
}
