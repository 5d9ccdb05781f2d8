/*
 * Turns a snapshot of world values into the clock label's text and makes the show-or-hide and
 * corner choices, using only plain values so no game objects are needed. Format builds up to three
 * lines: time and day, then weather and wind, then status flags. Each part is switched by a
 * ClockOptions field, and empty lines are left out. An unknown corner name falls back to TopRight,
 * and a NaN or infinite day fraction counts as time not ready.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GameClock
{
    /// <summary>
    /// Selects which parts Format includes. A default instance turns every part off, and Use24Hour
    /// picks 24-hour time over 12-hour.
    /// </summary>
    public struct ClockOptions
    {
        public bool Use24Hour;
        public bool ShowAmPm;
        public bool ShowDay;
        public bool ShowWeather;
        public bool ShowWind;
        public bool ShowCold;
        public bool ShowWet;
        public bool ShowFreezing;

        public static ClockOptions TimeOnly(bool use24Hour, bool showAmPm)
        {
            return new ClockOptions { Use24Hour = use24Hour, ShowAmPm = showAmPm };
        }

        public static ClockOptions AllOn(bool use24Hour)
        {
            return new ClockOptions
            {
                Use24Hour = use24Hour, ShowAmPm = true, ShowDay = true,
                ShowWeather = true, ShowWind = true,
                ShowCold = true, ShowWet = true, ShowFreezing = true
            };
        }
    }

    // Every decision here can be checked without a running game.
    public static class ClockText
    {
        /// <summary>
        /// Only the exact string 24h selects 24-hour time, so any other value, null included, means
        /// 12-hour.
        /// </summary>
        public static bool Use24Hour(string clockFormat) { return clockFormat == "24h"; }

        /// <summary>
        /// Null and every name other than TopLeft or TopCenter map to TopRight.
        /// </summary>
        public static string NormalizeCorner(string corner)
        {
            return corner == "TopLeft" || corner == "TopCenter" ? corner : "TopRight";
        }

        public static bool IsTimeReady(float dayFraction)
        {
            return !float.IsNaN(dayFraction) && !float.IsInfinity(dayFraction);
        }

        /// <summary>
        /// The big map hides the label in every corner. The small map matters only for TopRight,
        /// where the label hangs under it.
        /// </summary>
        public static bool ShouldShow(bool mapOpen, bool smallMapActive, string corner)
        {
            if (mapOpen) return false;
            if (NormalizeCorner(corner) == "TopRight" && !smallMapActive) return false;
            return true;
        }

        public static float LabelTop(float mapBottom, float offsetY)
        {
            // The label top sits 2 units below the map bottom, shifted by the user's Y offset.
            return mapBottom - 2f + offsetY;
        }

        public static string Format(ClockSnapshot snapshot, ClockOptions options)
        {
            var first = new List<string>();
            string time = FormatTime(snapshot.DayFraction, options.Use24Hour, options.ShowAmPm);
            // FormatTime returns an empty string when the time is not ready, so the first line can
            // hold the day alone.
            if (time.Length > 0) first.Add(time);
            if (options.ShowDay)
                first.Add("Day " + snapshot.Day.ToString(CultureInfo.InvariantCulture));

            var second = new List<string>();
            if (options.ShowWeather && !string.IsNullOrEmpty(snapshot.Weather))
                second.Add(snapshot.Weather);
            if (options.ShowWind)
                second.Add(FormatWind(snapshot.WindX, snapshot.WindZ, snapshot.WindIntensity));

            var lines = new List<string>();
            if (first.Count > 0) lines.Add(Join(first));
            if (second.Count > 0) lines.Add(Join(second));
            string status = FormatStatus(snapshot, options);
            if (status.Length > 0) lines.Add(status);
            // With every part on, the text can read 6:00 PM · Day 12, then a weather name · Wind
            // NE 38%, then Cold, Wet. With every part off or empty, the result is an empty string.
            return string.Join("\n", lines);
        }

        private static string Join(List<string> parts)
        {
            return string.Join(" \u00b7 ", parts);
        }

        private static string FormatTime(float dayFraction, bool use24Hour, bool showAmPm)
        {
            if (!IsTimeReady(dayFraction)) return "";
            // A day is 1440 minutes, so a fraction of 0.75 gives 1080 minutes: hour 18, minute 0.
            // A fraction below 0, or at or above 1, shows as midnight.
            double raw = dayFraction * 1440.0;
            if (raw < 0.0 || raw >= 1440.0) raw = 0.0;
            // The small nudge lets a product that lands a hair under a whole minute count as that
            // minute. It can also push 1439.99995 up to 1440, which the next line wraps to
            // midnight.
            int totalMinutes = (int)Math.Floor(raw + 0.0001);
            if (totalMinutes >= 1440) totalMinutes = 0;
            int hour = totalMinutes / 60;
            int minute = totalMinutes % 60;

            if (use24Hour)
                return hour.ToString("00", CultureInfo.InvariantCulture) + ":"
                    + minute.ToString("00", CultureInfo.InvariantCulture);

            // Hour 0 shows as 12 and hour 13 as 1, so 12-hour text never has a zero hour.
            int display = hour % 12;
            if (display == 0) display = 12;
            string text = display.ToString(CultureInfo.InvariantCulture) + ":"
                + minute.ToString("00", CultureInfo.InvariantCulture);
            if (!showAmPm) return text;
            // dayFraction 0 and 0.5 are exactly midnight and noon.
            string suffix = hour < 12 ? "AM" : "PM";
            return text + " " + suffix;
        }

        private static string FormatWind(float x, float z, float intensity)
        {
            if (intensity < 0.01f) return "Wind 0%";
            // An intensity of 0.375 becomes 37.5 and rounds up to 38. The clamp keeps intensities
            // above 1 at 100 percent.
            int percent = (int)Math.Round(intensity * 100.0, MidpointRounding.AwayFromZero);
            if (percent < 0) percent = 0;
            if (percent > 100) percent = 100;
            return "Wind " + Compass(x, z) + " "
                + percent.ToString(CultureInfo.InvariantCulture) + "%";
        }

        private static string Compass(float x, float z)
        {
            // Degrees clockwise from north, where north is +z.
            double angle = Math.Atan2(x, z) * 180.0 / Math.PI;
            if (angle < 0.0) angle += 360.0;
            string[] names = { "N", "NE", "E", "SE", "S", "SW", "W", "NW" };
            // Each name covers 45 degrees centred on its heading, which is why 22.5 is added. At
            // 45 degrees, (45 + 22.5) / 45 = 1.5 floors to index 1, NE. At 350 degrees the index
            // is 8, which the modulo wraps to N.
            int index = (int)Math.Floor((angle + 22.5) / 45.0) % 8;
            if (index < 0) index += 8;
            return names[index];
        }

        private static string FormatStatus(ClockSnapshot snapshot, ClockOptions options)
        {
            var parts = new List<string>();
            if (options.ShowCold && snapshot.IsCold) parts.Add("Cold");
            if (options.ShowWet && snapshot.IsWet) parts.Add("Wet");
            if (options.ShowFreezing && snapshot.IsFreezing) parts.Add("Freezing");
            // Flags keep the fixed order Cold, Wet, Freezing. With none set, the empty result is
            // dropped by Format.
            return string.Join(", ", parts);
        }
    }
}
