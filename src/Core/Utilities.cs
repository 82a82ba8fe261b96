/*
 * Static helpers for comparing timestamps with one-second tolerance and for removing characters
 * that are not allowed in file names.
 */
using System;

namespace belravo.Mobile.RAPISync.Core
{
    public class Utilities
    {
        public static bool AreEqual(DateTime i_lhs, DateTime i_rhs)
        {
            // Any difference under a whole second counts as equal: 0.9 s floors to 0 and gives
            // true, while 1.0 s floors to 1 and gives false.
            if (Math.Floor(Math.Abs((i_lhs - i_rhs).TotalSeconds)) > 0)
            {
                return false;
            }
            return true;
        }

        public static string CleanFileName(string i_file)
        {
            // The nine characters / \ : * ? " < > | are removed rather than replaced, so
            // "a:b?.txt" becomes "ab.txt".
            string cleanedName = i_file.Replace("/", "");

            cleanedName = cleanedName.Replace("\\", "");
            cleanedName = cleanedName.Replace(":", "");
            cleanedName = cleanedName.Replace("*", "");
            cleanedName = cleanedName.Replace("?", "");
            cleanedName = cleanedName.Replace("\"", "");
            cleanedName = cleanedName.Replace("<", "");
            cleanedName = cleanedName.Replace(">", "");
            cleanedName = cleanedName.Replace("|", "");

            return cleanedName;
        }

    }
}
