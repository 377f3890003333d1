/*
 * Generic helpers that copy FlatBuffer vectors, read through index accessors, into ordinary .NET
 * lists and dictionaries in the vectors' element order.
 */
using com.daldedor.studio.contracts.client_base;
using System;
using System.Collections.Generic;

namespace ClientNetworking.Flatbuffers
{
    internal static class Decoding
    {
        /// <summary>
        /// Matches the shape of FlatBuffer vector accessors that return a nullable struct for index
        /// j.
        /// </summary>
        internal delegate T? Accessor<T>(int j) where T : struct;

        /// <summary>
        /// Preallocates capacity count, so a negative count throws ArgumentOutOfRangeException. An
        /// accessor that returns null for an in-range index makes .Value throw
        /// InvalidOperationException.
        /// </summary>
        internal static List<TOutput> ConvertList<TInput, TOutput>(
            this int count,
            Accessor<TInput> access,
            Func<TInput, TOutput> transform)
            where TInput : struct
        {
            var list = new List<TOutput>(count);
            for (int i = 0; i < count; i++)
            {
                var next = access(i).Value;
                list.Add(transform(next));
            }

            return list;
        }

        internal delegate string StringAccessor(int j);

        internal static List<string> ConvertStringList(
            this int count,
            StringAccessor access)
        {
            // Unlike ConvertList, this gives no capacity hint, and null strings from the accessor
            // are added as null.
            var list = new List<string>();
            for (int i = 0; i < count; i++)
            {
                list.Add(access(i));
            }

            return list;
        }

        /// <summary>
        /// Uses Add, so a repeated key throws ArgumentException instead of overwriting. Pairs
        /// (a,1),(b,2) give {a:1,b:2}, but (a,1),(a,2) fails, and a null key throws
        /// ArgumentNullException.
        /// </summary>
        internal static Dictionary<string, string> ConvertMapStringString(
            this int count,
            Accessor<StringPair> access)
        {
            var dict = new Dictionary<string, string>();
            for (int i = 0; i < count; i++)
            {
                var next = access(i).Value;
                dict.Add(next.Key, next.Value);
            }

            return dict;
        }
    }
}
