// Stand-in for the game's own classes that src/ calls: plain fields that the host sets.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public GameObject m_rootObject;
    public TMP_Text m_healthText;

    private void Awake()
    {
        instance = this;
    }
}

public class EnvSetup
{
    public string m_name;
}

public class EnvMan
{
    public static EnvMan instance;
    public float m_dayFraction;
    public int m_day;
    public EnvSetup m_currentEnv;
    public Vector3 m_windDir;
    public float m_windIntensity;
    public bool m_cold, m_wet, m_freezing;

    public float GetDayFraction() { return m_dayFraction; }
    public int GetDay() { return m_day; }
    public EnvSetup GetCurrentEnvironment() { return m_currentEnv; }
    public Vector3 GetWindDir() { return m_windDir; }
    public float GetWindIntensity() { return m_windIntensity; }
    public static bool IsCold() { return instance != null && instance.m_cold; }
    public static bool IsWet() { return instance != null && instance.m_wet; }
    public static bool IsFreezing() { return instance != null && instance.m_freezing; }
}

public class Player
{
    public static Player m_localPlayer;
}

public class Minimap
{
    public static Minimap instance;
    public GameObject m_smallRoot;
    public RawImage m_mapImageSmall;
    public bool m_largeOpen;

    /// <summary>Whether the large map is open.</summary>
    public static bool IsOpen() { return instance != null && instance.m_largeOpen; }
}

public class Localization
{
    public static Localization instance;
    /// <summary>Words by token, without the $.</summary>
    public readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    /// <summary>Replaces each registered $token; other text stays as it is.</summary>
    public string Localize(string text)
    {
        return Regex.Replace(text, @"\$(\w+)",
            match => m_words.TryGetValue(match.Groups[1].Value, out string word) ? word : match.Value);
    }
}
