/*
 * Formats time spans as countdown strings, either as hours:minutes:seconds or as unit-labelled
 * parts with Russian or Latin abbreviations chosen by the current language.
 */
using System;
using UnityEngine;

public class TimerHelper
{
    public static string FormatTimerHours(TimeSpan span)
    {
        // Whole hours are not wrapped at 24, and D2 pads to at least two digits. So 26 h 5 min 3 s
        // gives "26:05:03", and 100 hours shows as three digits.
        int totalHours = (int)span.TotalHours;
        return string.Format("{0}:{1}:{2}", totalHours.ToString("D2"), span.Minutes.ToString("D2"), span.Seconds.ToString("D2"));
    }

    public static string FormatTimerDaysAndTime(TimeSpan span)
    {
        string result = string.Empty;
        
		string d;
        string h;
        string m;
        string s;
        
        if (LangManager.GetCurrentLanguage() == LangType.RU)
        {
            d = "д.";
            h = "ч.";
            m = "м.";
            s = "с.";
        }
        else
        {
            d = "d.";
            h = "h.";
            m = "m.";
            s = "s.";
        }

        // From 24 hours on the seconds are dropped: 1 d 3 h 20 min gives "1 d. 3 h. 20 m.". Hours is
        // the 0–23 part of the span.
        if (span.TotalHours >= 24)
        {
            result = string.Format("{0} {1} {2} {3} {4} {5}", span.Days, d, span.Hours, h, span.Minutes, m);
        }
        else
        {
            // Under 24 hours the seconds are shown, so 3 h 5 min 9 s gives "3 h. 5 m. 9 s.".
            result = string.Format("{0} {1} {2} {3} {4} {5}", span.Hours, h, span.Minutes, m, span.Seconds, s);
        }

        return result;
    }
}
