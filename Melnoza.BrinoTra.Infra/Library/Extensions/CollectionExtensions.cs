/*
 * ToExpando copies a string-keyed dictionary, nested ones included, into an ExpandoObject so its
 * entries can be read as dynamic members; SubArray copies length items starting at index into a
 * new array.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace Melnoza.BrinoTra.Infra.Library.Extensions
{
    public static class CollectionExtensions
    {
        public static ExpandoObject ToExpando(this IDictionary<string, object> dictionary)
        {
            var expando = new ExpandoObject();
            var fields = (IDictionary<string, object>)expando;
            foreach (var item in dictionary)
            {
                // Only values that are themselves IDictionary<string, object> are converted; a
                // list of dictionaries stays as it is.
                fields[item.Key] = item.Value is IDictionary<string, object> inner ? inner.ToExpando() : item.Value;
            }
            return expando;
        }

        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }
}
