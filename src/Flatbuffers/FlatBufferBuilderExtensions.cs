/*
 * Extension helpers on FlatBufferBuilder that write byte vectors and batches of strings, returning
 * offsets the caller then places into tables or vectors.
 */
using Google.FlatBuffers;
using System;
using System.Collections.Generic;

namespace ClientNetworking.Flatbuffers
{
    internal static class FlatBufferBuilderExtensions
    {
        /// <summary>
        /// Writes the bytes as a vector of one-byte elements with one-byte alignment. A null array
        /// throws at bytes.Length, so optional fields need the OrNull variant.
        /// </summary>
        public static VectorOffset CreateByteArray(
            this FlatBufferBuilder builder,
            byte[] bytes)
        {
            builder.StartVector(1, bytes.Length, 1);
            builder.Add(bytes);
            return builder.EndVector();
        }

        public static VectorOffset CreateByteArrayOrNull(
            this FlatBufferBuilder builder,
            byte[] bytes)
        {
            // A null array returns the default offset, whose value is zero, and writes nothing to
            // the builder.
            if (bytes == null)
                return default;

            builder.StartVector(1, bytes.Length, 1);
            builder.Add(bytes);
            return builder.EndVector();
        }

        /// <summary>
        /// Rejects empty strings as well as null, throwing ArgumentException with the caller's
        /// message. Entries before the bad one are already written: ["a", "", "b"] writes "a" and
        /// then throws at index 1. The returned offsets keep the order of the entries.
        /// </summary>
        public static StringOffset[] CreateStrings(
            this FlatBufferBuilder builder,
            IReadOnlyList<string> entries,
            string nullEntryMessage)
        {
            var values = new StringOffset[entries.Count];
            for (int i = 0; i < entries.Count; i++)
            {
                var entry = entries[i];
                if (string.IsNullOrEmpty(entry))
                {
                    throw new ArgumentException(nullEntryMessage);
                }

                values[i] = builder.CreateString(entry);
            }

            return values;
        }
    }
}
