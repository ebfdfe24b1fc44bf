/*
 * A substring that never throws: null acts as empty, and out-of-range bounds just yield fewer
 * characters.
 */
using System.Linq;

namespace QUAMEREN.Common
{
    public static class Extensions
    {
        public static string SafeSubstring(this string value, int startIndex, int length)
        {
            return new string((value ?? string.Empty).Skip(startIndex).Take(length).ToArray());
        }
    }
}
