/*
 * Holds values under int keys. Flush writes each value into CachedPlayerPrefs under "event_" plus
 * the key offset by the stored lastEventIndex, then empties the dictionary.
 */
using System;
using System.Collections.Generic;

namespace MobileEventTracker
{        
    public static class TmpCache
    {        
        public static readonly Dictionary<int,object> Cache = new Dictionary<int, object>();
  
        public static void Flush()
        {        
            foreach (KeyValuePair<int,object> item in TmpCache.Cache)
            {
                // Null values and types other than bool, int, string, long or float match no
                // branch, so they are not written but are still removed by the Clear below.
                Type type = item.Value != null ? item.Value.GetType() : null;
                // Key 2 with a stored lastEventIndex of 10 is written as event_12, and
                // lastEventIndex itself is not advanced here.
                string key = "event_"+(item.Key+CachedPlayerPrefs.GetInt("lastEventIndex"));
                if(type == typeof(bool)){
                    CachedPlayerPrefs.SetBool(key, (bool)item.Value);
                }
                else if(type == typeof(int)){
                    CachedPlayerPrefs.SetInt(key, (int)item.Value);
                }
                else if(type == typeof(string)){
                    CachedPlayerPrefs.SetString(key, (string)item.Value);
                }
                else if(type == typeof(long)){
                    CachedPlayerPrefs.SetLong(key, (long)item.Value);
                }
                else if(type == typeof(float)){
                    CachedPlayerPrefs.SetFloat(key, (float)item.Value);
                }
            }
            
            TmpCache.Cache.Clear();
        }
    }
}
