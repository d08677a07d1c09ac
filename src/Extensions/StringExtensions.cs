/*
 * Parses text into a member of enum type T, ignoring case; Enum.Parse throws on unknown names.
 */
namespace RTLS.Api.Extensions
{
    using System;

    public static class StringExtensions
    {
        public static T ParseEnum<T>(this string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }
    }
}
