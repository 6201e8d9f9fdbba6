/*
 * Stateless helpers for strings, numbers, dates and the file system. The file-system helpers
 * swallow their errors rather than throw, so callers get a partial list or an untouched folder
 * instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SolreTro
{
    public static class HelperMethods
    {
        public static bool ContainsCaseInsensitive(string source, string value)
        {
            // The comparison is ordinal and ignores culture. An empty value is found at index 0,
            // so the result is then true.
            return source.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Caps the value at max, e.g. 120 with max 99 gives 99.
        /// </summary>
        public static int NumberClipping(int value, int max)
        {
            // There is only an upper bound: -5 with max 99 stays -5.
            return Math.Min(value, max);
        }

        /// <summary>
        /// Every file below the folder; folders that may not be read are skipped.
        /// </summary>
        public static List<string> SafeGetFiles(string folder)
        {
            var files = new List<string>();
            // An explicit stack walks the tree depth-first without recursion. Files come out in
            // that order and are not sorted.
            var folders = new Stack<string>();
            folders.Push(folder);
            while (folders.Count > 0)
            {
                string current = folders.Pop();
                try
                {
                    // GetFiles runs before GetDirectories, so a folder whose subfolders cannot be
                    // listed still adds its own files. A folder that fails entirely is skipped
                    // together with everything below it.
                    files.AddRange(Directory.GetFiles(current));
                    foreach (string sub in Directory.GetDirectories(current))
                        folders.Push(sub);
                }
                catch (UnauthorizedAccessException) { }
                catch (IOException) { }
            }
            return files;
        }

        public static void TryDeleteDirectory(string folder)
        {
            try
            {
                // Any failure, such as a locked file, is swallowed, and a recursive delete can
                // then leave the folder partly removed.
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
            catch { }
        }

        /// <summary>
        /// "Heute um 14:07 Uhr", "Gestern um 14:07 Uhr", otherwise "05.03.2014 um 14:07 Uhr".
        /// </summary>
        public static string FriendlyDateTimeString(DateTime time)
        {
            string day;
            // Only the dates are compared, so the time of day does not matter. 23:59 yesterday
            // gives "Gestern um 23:59 Uhr", and a future date falls through to the full date.
            if (time.Date == DateTime.Today)
                day = "Heute";
            else if (time.Date == DateTime.Today.AddDays(-1))
                day = "Gestern";
            else
                day = time.ToString("dd.MM.yyyy");
            return day + " um " + time.ToString("HH:mm") + " Uhr";
        }
    }
}
