/*
 * Runs the plugin the way its loader and the game do, through Host and the stubs, and checks what
 * shows. That covers the cfg it writes, the label under the HUD root (its text, placement, font
 * size and visibility) and the warnings it logs. Each test gets a fresh temporary folder as its
 * working directory, so BepInEx/config resolves inside it, and console output is captured in a
 * StringWriter that the tests search. Start seeds the game's static state, Set changes a setting
 * as a user would, and Run or Engine.Step advances frames.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using Xunit;

// The game's state is static, as in the game, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The plugin as its host loads it: Host (from example/) in a new folder, the log read off the console.</summary>
public class PluginTests : IDisposable
{
    /// <summary>
    /// This is the prefix the stub's console output gives this plugin's warnings; Logged matches it
    /// literally.
    /// </summary>
    private const string Warning = "[Warning: ObriMex Game Clock] ";
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "gameclock-" + Guid.NewGuid());
    private readonly StringWriter _log = new StringWriter();

    public PluginTests()
    {
        Directory.CreateDirectory(_folder);
        Directory.SetCurrentDirectory(_folder);
        Console.SetOut(_log);
    }

    public void Dispose()
    {
        // Leaves the folder first, since Windows does not delete a folder that is a process's
        // current directory.
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Directory.Delete(_folder, true);
    }

    /// <summary>Loads the plugin with what a user wrote in its cfg, then wakes a HUD at 6 PM on day 12.</summary>
    private static Host Start(string cfg = null)
    {
        if (cfg != null)
        {
            Directory.CreateDirectory(Path.Combine("BepInEx", "config"));
            // The lines go under [Display], the section the plugin binds, so "OffsetX = 10" is
            // read as Display.OffsetX when the plugin loads.
            File.WriteAllText(Path.Combine("BepInEx", "config", "com.obrimex.gameclock.cfg"), "[Display]\n" + cfg);
        }
        var host = new Host();
        host.Env.m_dayFraction = 0.75f;
        host.Env.m_day = 12;
        // The weather is a $token, so an expected "Rain" shows that the name went through
        // Localization.
        host.Env.m_currentEnv.m_name = "$weather_rain";
        Localization.instance.m_words["weather_rain"] = "Rain";
        // Wind along +z reads N, and 0.455 shows as 46%.
        host.Env.m_windDir = new Vector3(0f, 0f, 1f);
        host.Env.m_windIntensity = 0.455f;
        host.Env.m_wet = true;
        host.WakeHud(host.HealthText);
        return host;
    }

    private static void Set<T>(Host host, string key, T value)
    {
        // Bind returns the entry the plugin already bound under this key, so T must match that
        // entry's type. Setting Value raises SettingChanged only when the value differs.
        host.Plugin.Config.Bind("Display", key, value, "").Value = value;
    }

    private int Logged(string line)
    {
        // Counts occurrences across all output so far, so a warning repeated on later frames
        // counts more than once.
        return Regex.Matches(_log.ToString(), Regex.Escape(line)).Count;
    }

    [Fact]
    public void LoadBindsTheSettingsAndLogsLoaded()
    {
        Start();
        // The cfg did not exist yet, so the stub wrote it on the first Bind; the lines below are
        // what a user would find in it.
        Assert.Equal(1, Logged("[Info: ObriMex Game Clock] ObriMex Game Clock 0.1.1 loaded"));
        string cfg = File.ReadAllText(Path.Combine("BepInEx", "config", "com.obrimex.gameclock.cfg"));
        foreach (string line in new[]
        {
            "[Display]", "## 12h or 24h. Example: 6:42 PM or 18:42.", "# Acceptable values: 12h, 24h",
            "ClockFormat = 12h", "ShowAmPm = True", "ShowDay = True", "ShowWeather = True", "ShowWind = True",
            "ShowCold = True", "ShowWet = True", "## Shows Freezing while the world is freezing.", "ShowFreezing = True",
            "# Acceptable values: TopRight, TopLeft, TopCenter", "Corner = TopRight",
            "## Pixels. Positive moves the label right.", "OffsetX = 0", "OffsetY = 0"
        })
            Assert.Contains(line + "\n", cfg);
    }

    [Fact]
    public void HudWakeAddsOneLabelCopyingTheHealthText()
    {
        var host = new Host();
        host.HealthText.fontStyle = FontStyles.Bold;
        host.HealthText.fontSharedMaterial = new Material();
        host.WakeHud(host.HealthText);
        TextMeshProUGUI label = host.Label;
        Assert.Same(host.HealthText.font, label.font);
        Assert.Same(host.HealthText.fontSharedMaterial, label.fontSharedMaterial);
        Assert.Equal(18f, label.fontSize);
        Assert.Equal(FontStyles.Bold, label.fontStyle);
        Assert.Equal(host.HealthText.color, label.color);
        // The two children are the health text from Host and the GameClock label; the second wake
        // adds none.
        Assert.Equal(2, host.Root.transform.childCount);
        host.WakeHud(host.HealthText);
        Assert.Equal(2, host.Root.transform.childCount);
    }

    [Fact]
    public void HudWithoutHealthTextOrFontGetsNoLabelAndOneWarning()
    {
        var host = new Host();
        host.WakeHud(null);
        host.WakeHud(new GameObject("NoFont").AddComponent<TextMeshProUGUI>());
        // Two wakes, one with no health text and one whose text has no font, give a single warning
        // between them.
        Assert.Null(host.Label);
        Assert.Equal(1, Logged(Warning + "HUD health text is missing. Game Clock label skipped."));
    }

    [Fact]
    public void LabelShowsTimeDayWeatherWindAndStatus()
    {
        var host = Start();
        host.Run(2f);
        Assert.Equal("6:00 PM \u00b7 Day 12\nRain \u00b7 Wind N 46%\nWet", host.Label.text);
    }

    [Fact]
    public void TextIsBuiltOnTheFirstFrameThenOnceASecondOfUnscaledTime()
    {
        var host = Start();
        Engine.Step(0.5f);
        Assert.StartsWith("6:00 PM \u00b7 Day 12\n", host.Label.text);
        // Half a second after the first build, the day change is not shown yet. The third step
        // brings the total to one second, and the text is rebuilt with day 13.
        host.Env.m_day = 13;
        Engine.Step(0.5f);
        Assert.StartsWith("6:00 PM \u00b7 Day 12\n", host.Label.text);
        Engine.Step(0.5f);
        Assert.StartsWith("6:00 PM \u00b7 Day 13\n", host.Label.text);
    }

    [Fact]
    public void LabelHidesInMenusAndUnderTheLargeMapAndComesBack()
    {
        var host = Start();
        host.Run(0.1f);
        Assert.True(host.Label.enabled);
        // With no EnvMan, as in a menu, the label hides; an open large map hides it too.
        EnvMan.instance = null;
        host.Run(0.1f);
        Assert.False(host.Label.enabled);
        EnvMan.instance = host.Env;
        host.Map.m_largeOpen = true;
        host.Run(0.1f);
        Assert.False(host.Label.enabled);
        host.Map.m_largeOpen = false;
        host.Run(0.1f);
        Assert.True(host.Label.enabled);
    }

    [Fact]
    public void LabelHidesWhileLoadingAndAtTopRightWithoutTheSmallMap()
    {
        var host = Start();
        host.Run(0.1f);
        // The label hides when there is no local player, and also when the day fraction is NaN.
        Player.m_localPlayer = null;
        host.Run(0.1f);
        Assert.False(host.Label.enabled);
        Player.m_localPlayer = new Player();
        host.Env.m_dayFraction = float.NaN;
        host.Run(0.1f);
        Assert.False(host.Label.enabled);
        // The day changes while hidden; the first visible frame shows it at once.
        host.Env.m_dayFraction = 0.75f;
        host.Env.m_day = 13;
        host.Run(0.1f);
        Assert.StartsWith("6:00 PM \u00b7 Day 13\n", host.Label.text);
        // At TopRight the label needs the small map. TopCenter shows it without one, starting on
        // the frame after the setting changes.
        host.Map.m_smallRoot.SetActive(false);
        host.Run(0.1f);
        Assert.False(host.Label.enabled);
        Set(host, "Corner", "TopCenter");
        host.Run(0.1f);
        Assert.True(host.Label.enabled);
    }

    [Fact]
    public void LabelHangsUnderTheSmallMapSizedToIt()
    {
        var host = Start();
        host.Run(2f);
        RectTransform rect = host.Label.rectTransform;
        // The map's right edge is the root's right edge, and its bottom is 200 below the root's
        // top. So -4, -202 puts the label just inside the map's right edge and 2 below its bottom,
        // and 192 is the map's 200 width less 8.
        Assert.Equal(new Vector2(-4f, -202f), rect.anchoredPosition);
        Assert.Equal(new Vector2(1f, 1f), rect.anchorMin);
        Assert.Equal(192f, rect.sizeDelta.x);
        Assert.Equal(16f, host.Label.fontSize);
        // Three lines at size 16 make 57.6, using the stub's line height of 1.2 font sizes.
        Assert.Equal(3 * 16f * 1.2f, rect.sizeDelta.y, 3);
    }

    [Fact]
    public void CornersAndOffsetsPlaceTheLabel()
    {
        var host = Start("OffsetX = 10\nOffsetY = -5\n");
        host.Run(0.1f);
        // The offsets add to the default -4, -202: 10 to the right and 5 down.
        Assert.Equal(new Vector2(6f, -207f), host.Label.rectTransform.anchoredPosition);
        Set(host, "Corner", "TopLeft");
        host.Run(0.1f);
        Assert.Equal(new Vector2(34f, -29f), host.Label.rectTransform.anchoredPosition);
        Assert.Equal(new Vector2(0f, 1f), host.Label.rectTransform.anchorMin);
        Assert.Equal(TextAlignmentOptions.TopLeft, host.Label.alignment);
        Set(host, "Corner", "TopCenter");
        host.Run(0.1f);
        Assert.Equal(new Vector2(10f, -29f), host.Label.rectTransform.anchoredPosition);
        Assert.Equal(new Vector2(0.5f, 1f), host.Label.rectTransform.anchorMin);
    }

    [Fact]
    public void FontShrinksToTheWidthDownToElevenAndFollowsAWidthChange()
    {
        var host = Start();
        // "Thunderstorms · Wind N 46%" is 26 characters: 208 wide at 16, so it shrinks to fit 192.
        host.Env.m_currentEnv.m_name = "Thunderstorms";
        host.Run(0.1f);
        Assert.Equal(16f * 192f / 208f, host.Label.fontSize, 2);
        host.Env.m_currentEnv.m_name = "A very long storm name here";
        // A full second lets the text rebuild. At size 11 the 40 characters would still be 220
        // wide, over 192, yet the size stops at 11.
        Engine.Step(1f);
        Assert.Equal(11f, host.Label.fontSize);
        // A 120 wide map makes the label 112 wide, refitted at once: 112/12 is kept at 12.
        host.Env.m_currentEnv.m_name = "Rain";
        host.Map.m_mapImageSmall.rectTransform.sizeDelta = new Vector2(120f, 120f);
        host.Run(0.1f);
        Assert.Equal(112f, host.Label.rectTransform.sizeDelta.x);
        Assert.Equal(12f, host.Label.fontSize);
    }

    [Fact]
    public void ChangedSettingRefreshesOnTheNextFrame()
    {
        var host = Start();
        host.Run(0.1f);
        Set(host, "ShowDay", false);
        // The changed setting shows one frame later, without waiting for the once-a-second
        // rebuild.
        host.Run(0.1f);
        Assert.StartsWith("6:00 PM\n", host.Label.text);
    }

    [Fact]
    public void BadSettingsWarnOncePerValueAndFallBack()
    {
        var host = Start("ClockFormat = 25h\nCorner = X\n");
        // Three seconds rebuild the text several times, yet each bad value warns only once.
        host.Run(3f);
        Assert.Equal(1, Logged(Warning + "ClockFormat '25h' is not 12h or 24h. Using 12h."));
        Assert.Equal(1, Logged(Warning + "Corner 'X' is not TopRight, TopLeft, or TopCenter. Using TopRight."));
        // The fallbacks hold: 12-hour time and the TopRight position.
        Assert.StartsWith("6:00 PM \u00b7 Day 12\n", host.Label.text);
        Assert.Equal(new Vector2(-4f, -202f), host.Label.rectTransform.anchoredPosition);
        // A different bad value warns again, once.
        Set(host, "ClockFormat", "26h");
        host.Run(2f);
        Assert.Equal(1, Logged(Warning + "ClockFormat '26h' is not 12h or 24h. Using 12h."));
    }
}
