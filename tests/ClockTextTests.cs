/*
 * Checks the formatting library alone, with no game objects: ClockText.Format turns a
 * ClockSnapshot into the label's text under a ClockOptions, and the static helpers are checked at
 * their edge values. Time builds a snapshot that holds only a day fraction. Wind sets the day
 * fraction to NaN, so the time part drops out and only the wind text is left.
 */
using GameClock;
using Xunit;

public class ClockTextTests
{
    private static string Time(float dayFraction, bool use24Hour, bool showAmPm = true)
    {
        var snapshot = new ClockSnapshot { DayFraction = dayFraction };
        return ClockText.Format(snapshot, ClockOptions.TimeOnly(use24Hour, showAmPm));
    }

    private static string Wind(float x, float z, float intensity)
    {
        var snapshot = new ClockSnapshot { DayFraction = float.NaN, WindX = x, WindZ = z, WindIntensity = intensity };
        return ClockText.Format(snapshot, new ClockOptions { ShowWind = true });
    }

    [Fact]
    public void LibraryGivesItsResultsWithNoGame()
    {
        var snapshot = new ClockSnapshot
        {
            DayFraction = 0.75f, Day = 3, Weather = "Clear", WindX = 1f, WindIntensity = 0.5f, IsCold = true
        };
        Assert.Equal("6:00 PM", ClockText.Format(snapshot, ClockOptions.TimeOnly(false, true)));
        // AllOn(true) gives 24-hour time with every part. Time and day go on the first line,
        // weather and wind on the second, and status on the third, with · between the parts of a
        // line. Wind along +x reads E, and intensity 0.5 reads 50%.
        Assert.Equal("18:00 \u00b7 Day 3\nClear \u00b7 Wind E 50%\nCold", ClockText.Format(snapshot, ClockOptions.AllOn(true)));
        Assert.Equal("TopCenter", ClockText.NormalizeCorner("TopCenter"));
        Assert.Equal("TopRight", ClockText.NormalizeCorner(null));
        Assert.False(ClockText.ShouldShow(true, true, "TopLeft"));
        Assert.False(ClockText.ShouldShow(false, false, "TopRight"));
        Assert.True(ClockText.ShouldShow(false, false, "TopLeft"));
        // -207 is the y that CornersAndOffsetsPlaceTheLabel expects under a 200 tall map with
        // OffsetY -5.
        Assert.Equal(-207f, ClockText.LabelTop(-200f, -5f));
        Assert.False(ClockText.IsTimeReady(float.NaN));
        Assert.False(ClockText.IsTimeReady(float.PositiveInfinity));
        Assert.True(ClockText.IsTimeReady(0.5f));
        Assert.True(ClockText.Use24Hour("24h"));
        Assert.False(ClockText.Use24Hour("12h"));
    }

    [Fact]
    public void TimeReadsTwelveAndTwentyFourHourWithItsEdges()
    {
        Assert.Equal("12:00 AM", Time(0f, false));
        Assert.Equal("00:00", Time(0f, true));
        Assert.Equal("12:00 PM", Time(0.5f, false));
        Assert.Equal("6:00 PM", Time(0.75f, false));
        Assert.Equal("18:00", Time(0.75f, true));
        // Without AM/PM the hour stays on the 12-hour clock.
        Assert.Equal("6:00", Time(0.75f, false, false));
        // 47/1440 as a float is a hair under 47 minutes.
        Assert.Equal("00:47", Time(47f / 1440f, true));
        // A whole day and -0.25 both read as midnight; -0.25 does not wrap back to 6:00 PM.
        Assert.Equal("12:00 AM", Time(1f, false));
        Assert.Equal("12:00 AM", Time(-0.25f, false));
        // 1439.9999 minutes, nudged to 1440, wraps to midnight.
        Assert.Equal("00:00", Time(0.99999994f, true));
        Assert.Equal("", Time(float.NaN, true));
    }

    [Fact]
    public void WindNamesItsSectorAndKeepsThePercentInRange()
    {
        // 350 and 30 degrees clockwise from north (+z).
        Assert.Equal("Wind N 46%", Wind(-0.1736f, 0.9848f, 0.455f));
        Assert.Equal("Wind NE 46%", Wind(0.5f, 0.866f, 0.455f));
        // -0.7, -0.7 points 225 degrees from north, which falls in the SW sector.
        Assert.Equal("Wind SW 46%", Wind(-0.7f, -0.7f, 0.455f));
        // Intensity 0.005 rounds to 0%, and the direction is dropped.
        Assert.Equal("Wind 0%", Wind(0.5f, 0.866f, 0.005f));
        // Intensity 1.5 is held at 100%.
        Assert.Equal("Wind N 100%", Wind(0f, 1f, 1.5f));
    }

    [Fact]
    public void EmptyWeatherAndEmptyGroupsLeaveNoSeparatorOrBlankLine()
    {
        var snapshot = new ClockSnapshot { DayFraction = 0.75f, Weather = "", IsWet = true };
        var options = new ClockOptions { ShowWeather = true, ShowWet = true };
        // Default options use the 12-hour clock without AM/PM. The empty weather name leaves no
        // separator and no blank line, so Wet moves up to the second line.
        Assert.Equal("6:00\nWet", ClockText.Format(snapshot, options));
        options.ShowWind = true;
        Assert.Equal("6:00\nWind 0%\nWet", ClockText.Format(snapshot, options));
        snapshot.DayFraction = float.NaN;
        // With no time and no status flag set, the text is empty.
        Assert.Equal("", ClockText.Format(snapshot, new ClockOptions { ShowCold = true, ShowFreezing = true }));
    }
}
