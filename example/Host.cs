// The host's part, shared by the example and the tests: BepInEx loads the plugin, and the game
// builds its HUD (1920 x 1080, the 200 x 200 small map at its top right), wakes it and runs frames,
// all through the stand-ins in stubs/.
using GameClock;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Host
{
    public readonly Plugin Plugin;
    public readonly GameObject Root = new GameObject("HudRoot");
    public readonly TextMeshProUGUI HealthText;
    public readonly Minimap Map = new Minimap { m_smallRoot = new GameObject("small") };
    public readonly EnvMan Env = new EnvMan { m_currentEnv = new EnvSetup() };

    /// <summary>Loads the plugin, with settings from BepInEx/config under the current folder.</summary>
    public Host()
    {
        Engine.Reset();
        Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();

        var root = (RectTransform)Root.transform;
        root.sizeDelta = new Vector2(1920f, 1080f);
        root.position = new Vector3(960f, 540f, 0f);
        HealthText = new GameObject("HealthText").AddComponent<TextMeshProUGUI>();
        HealthText.transform.SetParent(Root.transform, false);
        HealthText.font = new TMP_FontAsset();
        HealthText.fontSize = 18f;
        HealthText.color = new Color(1f, 0.9f, 0.8f, 1f);

        var image = new GameObject("map").AddComponent<RawImage>();
        image.transform.SetParent(Map.m_smallRoot.transform, false);
        image.rectTransform.sizeDelta = new Vector2(200f, 200f);
        image.rectTransform.position = new Vector3(1820f, 980f, 0f);
        Map.m_mapImageSmall = image;

        Hud.instance = null;
        Minimap.instance = Map;
        EnvMan.instance = Env;
        Player.m_localPlayer = new Player();
        Localization.instance = new Localization();
    }

    /// <summary>The game wakes a Hud on the root, with this health text.</summary>
    public Hud WakeHud(TMP_Text healthText)
    {
        var gameObject = new GameObject("Hud");
        gameObject.SetActive(false);
        var hud = gameObject.AddComponent<Hud>();
        hud.m_rootObject = Root;
        hud.m_healthText = healthText;
        gameObject.SetActive(true);
        return hud;
    }

    /// <summary>Frames of a tenth of a second each.</summary>
    public void Run(float seconds)
    {
        for (float time = 0f; time < seconds - 0.001f; time += 0.1f) Engine.Step(0.1f);
    }

    /// <summary>The plugin's label: the HUD root's GameClock child.</summary>
    public TextMeshProUGUI Label
    {
        get
        {
            Transform child = Root.transform.Find("GameClock");
            return child == null ? null : child.GetComponent<TextMeshProUGUI>();
        }
    }
}
