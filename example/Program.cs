// Plays the host: loads the plugin, sets the game's state from key=value arguments, wakes the HUD,
// runs two seconds of frames and prints the label.
// dotnet run --project example -- time=0.75 day=12 weather=Rain wind=0,1,0.455 wet
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

var values = new Dictionary<string, string>();
foreach (string arg in args)
{
    string[] pair = arg.Split('=', 2);
    values[pair[0]] = pair.Length > 1 ? pair[1] : "";
}
string Get(string key, string fallback) { return values.TryGetValue(key, out string value) ? value : fallback; }
float[] wind = Get("wind", "0,1,0.455").Split(',').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();

var host = new Host();
host.Env.m_dayFraction = float.Parse(Get("time", "0.75"), CultureInfo.InvariantCulture);
host.Env.m_day = int.Parse(Get("day", "12"), CultureInfo.InvariantCulture);
host.Env.m_currentEnv.m_name = Get("weather", "Clear");
host.Env.m_windDir = new Vector3(wind[0], 0f, wind[1]);
host.Env.m_windIntensity = wind[2];
host.Env.m_cold = values.ContainsKey("cold");
host.Env.m_wet = values.ContainsKey("wet");
host.Env.m_freezing = values.ContainsKey("freezing");
string map = Get("map", "small");
host.Map.m_largeOpen = map == "open";
host.Map.m_smallRoot.SetActive(map != "hidden");

host.WakeHud(host.HealthText);
host.Run(2f);

TMPro.TextMeshProUGUI label = host.Label;
if (label == null || !label.enabled)
{
    Console.WriteLine("Label: hidden");
    return;
}
Console.WriteLine("Label: shown\n" + label.text);
Console.WriteLine("Position: " + label.rectTransform.anchoredPosition + ", width "
    + label.rectTransform.sizeDelta.x + ", font size " + label.fontSize.ToString("0.0"));
