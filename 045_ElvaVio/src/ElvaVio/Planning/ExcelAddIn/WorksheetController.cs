/*
 * Holds AdaptiveSheet objects in a thread-safe dictionary under string keys. Adding under an
 * existing key replaces the old entry. Looking up a missing key returns null, and removing one
 * returns false.
 */
using System.Collections.Concurrent;
using System;

namespace ElvaVio.Planning.ExcelAddIn
{
    public class WorkSheetController
    {
        public ConcurrentDictionary<string, AdaptiveSheet> AdaptiveSheets { get; } = new ConcurrentDictionary<string, AdaptiveSheet>();

        public void AddAdaptiveSheet(AdaptiveSheet ads, string key)
        {
            AdaptiveSheets[key] = ads;
        }

        public AdaptiveSheet GetAdaptiveSheet(string key)
        {
            AdaptiveSheet ads = null;
            AdaptiveSheets.TryGetValue(key, out ads);
            return ads;
        }

        public bool RemoveAdaptiveSheet(string key)
        {
            AdaptiveSheet ads;
            return AdaptiveSheets.TryRemove(key, out ads);
        }
        /// <summary>
        /// Each call returns a new GUID in the default 36-character hyphenated form.
        /// </summary>
        public static string MakeAdaptiveSheetKey()
        {
            return Guid.NewGuid().ToString();
        }

    }
}
