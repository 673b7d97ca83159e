using System;
using Newtonsoft.Json;

namespace Portable.Helper
{
    static class Extensions
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// The first maxLength characters; a shorter or null string comes back as it is.
        /// </summary>
        public static string Truncate(this string value, int maxLength)
        {
            return value == null || value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static double GetEpochTime(this DateTime date)
        {
            return (date.ToUniversalTime() - Epoch).TotalSeconds;
        }

        /// <summary>
        /// The data part of a hybrid: URL, percent-encoded by the page or typed as plain JSON,
        /// as an object of the given type.
        /// </summary>
        public static object DecodeHybridObject(this string data, Type type)
        {
            return JsonConvert.DeserializeObject(Uri.UnescapeDataString(data), type);
        }
    }
}
