/*
 * Loads the mod: binds the display settings, applies the Harmony patches and turns the settings
 * into ClockOptions for each text rebuild. Every setting lives in the Display section, and a
 * change to any of them asks the clock label to refresh. A postfix on the HUD's Awake attaches the
 * label, so the clock appears only once patching has worked and a HUD wakes.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;

namespace GameClock
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.obrimex.gameclock";
        public const string PluginName = "ObriMex Game Clock";
        public const string PluginVersion = "0.1.1";

        internal static ConfigEntry<string> ClockFormat;
        internal static ConfigEntry<bool> ShowAmPm;
        internal static ConfigEntry<bool> ShowDay;
        internal static ConfigEntry<bool> ShowWeather;
        internal static ConfigEntry<bool> ShowWind;
        internal static ConfigEntry<bool> ShowCold;
        internal static ConfigEntry<bool> ShowWet;
        internal static ConfigEntry<bool> ShowFreezing;
        internal static ConfigEntry<string> Corner;
        internal static ConfigEntry<float> OffsetX;
        internal static ConfigEntry<float> OffsetY;
        private static string _loggedFormat;
        private static string _loggedCorner;
        private Harmony _harmony;
        internal static Plugin Instance { get; private set; }

        private void Awake()
        {
            // Set first so the static LogWarning can reach this instance's logger. Warnings sent
            // before Awake are dropped.
            Instance = this;

            // These lists are the allowed values offered for the two text settings. CurrentOptions
            // and NormalizeCorner still fall back to 12h and TopRight for any other string.
            var formats = new AcceptableValueList<string>("12h", "24h");
            var corners = new AcceptableValueList<string>("TopRight", "TopLeft", "TopCenter");
            ClockFormat = Bind("ClockFormat", "12h", "12h or 24h. Example: 6:42 PM or 18:42.", formats);
            ShowAmPm = Bind("ShowAmPm", true, "Adds AM or PM in 12-hour mode. Unused in 24-hour mode.");
            ShowDay = Bind("ShowDay", true, "Shows the day number.");
            ShowWeather = Bind("ShowWeather", true, "Shows the current weather name.");
            ShowWind = Bind("ShowWind", true, "Shows wind direction and strength.");
            ShowCold = Bind("ShowCold", true, "Shows Cold while the world is cold.");
            ShowWet = Bind("ShowWet", true, "Shows Wet while the world is wet.");
            ShowFreezing = Bind("ShowFreezing", true, "Shows Freezing while the world is freezing.");
            // TopRight sits under the small map. The other two corners use the HUD corner.
            Corner = Bind("Corner", "TopRight",
                "TopRight sits under the small minimap. TopLeft and TopCenter use that corner of the HUD.",
                corners);
            OffsetX = Bind("OffsetX", 0f, "Pixels. Positive moves the label right.");
            OffsetY = Bind("OffsetY", 0f, "Pixels. Positive moves the label up.");

            _harmony = new Harmony(PluginGuid);
            try
            {
                // If patching throws, the error is logged and Awake finishes without rethrowing.
                _harmony.PatchAll();
                Logger.LogInfo(PluginName + " " + PluginVersion + " loaded");
            }
            catch (System.Exception ex)
            {
                Logger.LogError("Harmony patch failed: " + ex.Message);
            }
        }

        internal static ClockOptions CurrentOptions()
        {
            string format = ClockFormat.Value;
            // A bad value is warned about once, until a different bad value is seen. The format
            // itself falls back to 12h through ClockText.Use24Hour.
            if (format != "12h" && format != "24h" && _loggedFormat != format)
            {
                _loggedFormat = format;
                LogWarning("ClockFormat '" + format + "' is not 12h or 24h. Using 12h.");
            }
            string corner = Corner.Value;
            // Corner is checked here only for the warning. Placement reads Corner.Value again and
            // normalizes it itself.
            if (ClockText.NormalizeCorner(corner) != corner && _loggedCorner != corner)
            {
                _loggedCorner = corner;
                LogWarning("Corner '" + corner + "' is not TopRight, TopLeft, or TopCenter. Using TopRight.");
            }
            return new ClockOptions
            {
                Use24Hour = ClockText.Use24Hour(format),
                ShowAmPm = ShowAmPm.Value,
                ShowDay = ShowDay.Value,
                ShowWeather = ShowWeather.Value,
                ShowWind = ShowWind.Value,
                ShowCold = ShowCold.Value,
                ShowWet = ShowWet.Value,
                ShowFreezing = ShowFreezing.Value
            };
        }

        internal static void LogWarning(string message)
        {
            if (Instance != null) Instance.Logger.LogWarning(message);
        }

        private ConfigEntry<T> Bind<T>(string key, T defaultValue, string description,
            AcceptableValueBase acceptable = null)
        {
            ConfigEntry<T> entry;
            // Only the format and corner entries pass an allowed-value list.
            if (acceptable == null)
                entry = Config.Bind("Display", key, defaultValue, description);
            else
                entry = Config.Bind("Display", key, defaultValue,
                    new ConfigDescription(description, acceptable));
            // A change forces a refresh of the label.
            entry.SettingChanged += delegate { ClockView.RequestRefresh(); };
            return entry;
        }
    }

    [HarmonyPatch(typeof(Hud), "Awake")]
    internal static class HudAwakePatch
    {
        /// <summary>
        /// Runs after each Hud.Awake has finished. Attach skips a HUD that already has the label.
        /// </summary>
        private static void Postfix(Hud __instance)
        {
            ClockView.Attach(__instance);
        }
    }
}
