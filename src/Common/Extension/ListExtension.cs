using System.Collections.Generic;

namespace Common.Extension
{
    public static class ListExtension
    {
        /// <summary>
        /// Trims the given characters from both ends of every entry, in place.
        /// </summary>
        public static void Trim(this List<string> list, char[] trimChars)
        {
            for (int i = 0; i < list.Count; i++)
            {
                list[i] = list[i].Trim(trimChars);
            }
        }
    }
}
