/*
 * Hosts the clock label on the HUD and keeps its text, size and position in step with the game.
 * Attach runs after the HUD wakes. It builds one inactive TextMeshPro label named GameClock under
 * the HUD root, copies the health text's style, then adds a ClockView and activates it. Each
 * frame, Update decides whether to show the label and places it. It rebuilds the text at most once
 * a second unless the shared force flag is set by RequestRefresh or ApplyWidth, and it refits the
 * font after each rebuild. All wording comes from ClockText, fed by a ClockSnapshot filled in
 * BuildText.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameClock
{
    /// <summary>
    /// Plain copy of the world values that ClockText.Format reads, so formatting never touches game
    /// objects.
    /// </summary>
    public struct ClockSnapshot
    {
        public float DayFraction;
        public int Day;
        public string Weather;
        public float WindX;
        public float WindZ;
        public float WindIntensity;
        public bool IsCold;
        public bool IsWet;
        public bool IsFreezing;
    }

    public class ClockView : MonoBehaviour
    {
        /// <summary>
        /// Static, so the missing-font warning is logged at most once per process even if the HUD
        /// wakes again.
        /// </summary>
        private static bool _loggedFont;

        private TextMeshProUGUI _text;
        private string _shown = "";
        private float _sourceFontSize;
        private float _timer;
        private bool _force;
        private bool _wasReady;
        private float _mapWidth = 220f;
        private bool _hasMapPoint;
        private Vector2 _mapPoint;

        /// <summary>
        /// Finds the label through its HUD child name. When no label exists yet, the request is
        /// simply dropped.
        /// </summary>
        internal static void RequestRefresh()
        {
            ClockView view = FindView();
            if (view != null) view._force = true;
        }

        internal static void Attach(Hud hud)
        {
            if (hud == null || hud.m_rootObject == null) return;
            TMP_Text source = hud.m_healthText;
            if (source == null || source.font == null)
            {
                if (!_loggedFont)
                {
                    _loggedFont = true;
                    Plugin.LogWarning("HUD health text is missing. Game Clock label skipped.");
                }
                return;
            }
            // A HUD that already has a GameClock child keeps it, so running this twice adds no
            // duplicate.
            if (hud.m_rootObject.transform.Find("GameClock") != null) return;

            // Start inactive so the label is fully set up before it is turned on.
            var go = new GameObject("GameClock");
            go.SetActive(false);
            go.transform.SetParent(hud.m_rootObject.transform, false);
            var label = go.AddComponent<TextMeshProUGUI>();
            // Reuse health text's font and color.
            label.font = source.font;
            label.fontSharedMaterial = source.fontSharedMaterial;
            label.fontSize = source.fontSize;
            label.fontStyle = source.fontStyle;
            label.color = source.color;
            label.raycastTarget = false;
            // A longer string wraps, and text past the rect ends in an ellipsis.
            label.textWrappingMode = TextWrappingModes.Normal;
            label.overflowMode = TextOverflowModes.Ellipsis;
            label.alignment = TextAlignmentOptions.Top;
            label.lineSpacing = 0f;
            label.text = "";
            // Starting size only. ApplyPlacement resets the width from the map each frame, and
            // FitToMap resets the height.
            label.rectTransform.sizeDelta = new Vector2(220f, 48f);

            var view = go.AddComponent<ClockView>();
            view._text = label;
            // This size becomes the upper limit for FitToMap's starting font size.
            view._sourceFontSize = source.fontSize;
            go.SetActive(true);
        }

        private void Update()
        {
            bool show = IsReady();
            _text.enabled = show;
            // Clearing the ready flag makes the next visible frame rebuild the text at once.
            if (!show) { _wasReady = false; return; }

            ApplyPlacement();

            // Unscaled time keeps the once-a-second refresh going when the game's time scale is
            // changed or zero.
            _timer += Time.unscaledDeltaTime;
            // The first visible frame always refreshes.
            if (!_wasReady || _force || _timer >= 1f)
            {
                _wasReady = true;
                _force = false;
                _timer = 0f;
                string next = BuildText();
                // The text is assigned only when it changed, but FitToMap still runs because the
                // rect width may have changed.
                if (next != _shown)
                {
                    _shown = next;
                    _text.text = next;
                }
                FitToMap();
            }
            // Runs every visible frame after placement, so for TopRight the y that ApplyPlacement
            // set is always replaced.
            SnapUnderMap();
        }

        private static bool IsReady()
        {
            // A missing environment manager or local player, an inactive HUD, or an unusable day
            // fraction hides the label before the corner rule is checked.
            if (EnvMan.instance == null || Player.m_localPlayer == null) return false;
            Hud hud = Hud.instance;
            if (hud == null || hud.m_rootObject == null || !hud.m_rootObject.activeInHierarchy) return false;
            if (!ClockText.IsTimeReady(EnvMan.instance.GetDayFraction())) return false;
            return ClockText.ShouldShow(MapIsOpen(), SmallMapActive(), Plugin.Corner.Value);
        }

        private static bool MapIsOpen()
        {
            return Minimap.instance != null && Minimap.IsOpen();
        }

        private static bool SmallMapActive()
        {
            Minimap minimap = Minimap.instance;
            return minimap != null && minimap.m_smallRoot != null
                && minimap.m_smallRoot.activeInHierarchy;
        }

        private string BuildText()
        {
            EnvMan env = EnvMan.instance;
            string weather = "";
            EnvSetup cur = env.GetCurrentEnvironment();
            // Weather stays empty when there is no environment or it has no name, and Format then
            // leaves it out. The name is localized only when a Localization instance exists.
            if (cur != null && !string.IsNullOrEmpty(cur.m_name))
                weather = Localization.instance != null
                    ? Localization.instance.Localize(cur.m_name) : cur.m_name;
            // Only the x and z parts go on, giving a compass heading on the ground plane.
            Vector3 wind = env.GetWindDir();
            var snapshot = new ClockSnapshot
            {
                DayFraction = env.GetDayFraction(),
                Day = env.GetDay(),
                Weather = weather,
                WindX = wind.x,
                WindZ = wind.z,
                WindIntensity = env.GetWindIntensity(),
                IsCold = EnvMan.IsCold(),
                IsWet = EnvMan.IsWet(),
                IsFreezing = EnvMan.IsFreezing()
            };
            return ClockText.Format(snapshot, Plugin.CurrentOptions());
        }

        private void ApplyPlacement()
        {
            string corner = ClockText.NormalizeCorner(Plugin.Corner.Value);
            float offX = Plugin.OffsetX.Value;
            float offY = Plugin.OffsetY.Value;
            RectTransform rt = _text.rectTransform;

            // Hidden maps keep the last bottom right point.
            Vector2 bottomRight;
            float mapWidth;
            // When the map can be measured, its point and width are cached. Otherwise the cached
            // values, or the 220 default width, are used.
            if (TryGetMap(out bottomRight, out mapWidth))
            {
                _mapPoint = bottomRight;
                _hasMapPoint = true;
                _mapWidth = mapWidth;
            }
            // The label is a little narrower than the map.
            float width = Mathf.Max(40f, _mapWidth - 8f);
            // For example, a 212 wide map gives a 204 wide label, and any map 48 wide or narrower
            // gives the 40 minimum.
            ApplyWidth(rt, width);

            if (corner == "TopLeft")
            {
                SetCorner(rt, 0f, TextAlignmentOptions.TopLeft);
                rt.anchoredPosition = new Vector2(24f + offX, -24f + offY);
            }
            else if (corner == "TopCenter")
            {
                SetCorner(rt, 0.5f, TextAlignmentOptions.Top);
                rt.anchoredPosition = new Vector2(offX, -24f + offY);
            }
            else
            {
                SetCorner(rt, 1f, TextAlignmentOptions.Top);
                // With anchor and pivot both at top right, the label's top right corner goes to
                // the map's bottom right point, moved 4 further left.
                if (_hasMapPoint)
                    rt.anchoredPosition = _mapPoint + new Vector2(offX - 4f, offY);
                else
                    rt.anchoredPosition = new Vector2(-24f + offX, -24f + offY);
            }
        }

        private void ApplyWidth(RectTransform rect, float width)
        {
            Vector2 size = rect.sizeDelta;
            if (Mathf.Abs(size.x - width) > 0.5f)
            {
                size.x = width;
                rect.sizeDelta = size;
                // Changes under half a unit are ignored, so small jitter in the measured width
                // does not force a rebuild every frame. A real change makes this same frame's
                // Update rebuild and refit.
                _force = true;
            }
        }

        private void FitToMap()
        {
            // Shrink the font until the text fits the rect width.
            float width = Mathf.Max(40f, _text.rectTransform.sizeDelta.x);
            float source = _sourceFontSize > 0f ? _sourceFontSize : 18f;
            // The starting size is width over 12, held between 12 and the health text size. A 204
            // wide rect gives 17 when the health text is 18 or larger.
            _text.fontSize = Mathf.Clamp(width / 12f, 12f, source);
            _text.textWrappingMode = TextWrappingModes.Normal;
            _text.overflowMode = TextOverflowModes.Ellipsis;
            // There are at most two shrink passes, each scaling the font by width over preferred
            // width, never below 11. Text 250 wide in a 204 rect scales the font by 0.816.
            for (int i = 0; i < 2; i++)
            {
                _text.ForceMeshUpdate();
                float preferred = _text.preferredWidth;
                if (preferred <= width || preferred <= 1f) break;
                _text.fontSize = Mathf.Max(11f, _text.fontSize * (width / preferred));
            }
            _text.ForceMeshUpdate();
            Vector2 size = _text.rectTransform.sizeDelta;
            // The height follows the wrapped text, at least 18, so the rect grows when the label
            // needs two or three lines.
            size.y = Mathf.Max(18f, _text.preferredHeight);
            _text.rectTransform.sizeDelta = size;
        }

        private void SnapUnderMap()
        {
            // For example, a map bottom at -240 with no Y offset puts the label top at -242.
            if (!_hasMapPoint || ClockText.NormalizeCorner(Plugin.Corner.Value) != "TopRight") return;
            Vector2 pos = _text.rectTransform.anchoredPosition;
            pos.y = ClockText.LabelTop(_mapPoint.y, Plugin.OffsetY.Value);
            _text.rectTransform.anchoredPosition = pos;
        }

        private static void SetCorner(RectTransform rect, float anchorX,
            TextAlignmentOptions alignment)
        {
            var anchor = new Vector2(anchorX, 1f);
            rect.anchorMin = anchor;
            rect.anchorMax = anchor;
            rect.pivot = anchor;
            // TopLeft left-aligns each line. The other corners centre each line within the rect.
            rect.GetComponent<TextMeshProUGUI>().alignment = alignment;
        }

        private static bool TryGetMap(out Vector2 bottomRight, out float width)
        {
            bottomRight = Vector2.zero;
            width = 0f;
            Minimap minimap = Minimap.instance;
            if (minimap == null || minimap.m_smallRoot == null
                || Hud.instance == null || Hud.instance.m_rootObject == null)
                return false;

            RectTransform mapRect = null;
            if (minimap.m_mapImageSmall != null)
                mapRect = minimap.m_mapImageSmall.rectTransform;
            // Fall back to the small map root when the image has no width.
            if (mapRect == null || mapRect.rect.width < 1f)
                mapRect = minimap.m_smallRoot.GetComponent<RectTransform>();

            RectTransform hudRect = Hud.instance.m_rootObject.GetComponent<RectTransform>();
            if (mapRect == null || hudRect == null) return false;
            // Skip a map that has no size.
            if (mapRect.rect.width < 1f || mapRect.rect.height < 1f) return false;

            // Four world corners are indexed from bottom left. Index 3 is bottom right.
            Vector3[] corners = new Vector3[4];
            mapRect.GetWorldCorners(corners);
            // World corners are converted into the HUD root's local space, so the results share
            // units with the label's anchored position.
            Vector3 bottomLeft = hudRect.InverseTransformPoint(corners[0]);
            Vector3 right = hudRect.InverseTransformPoint(corners[3]);

            // Measured from the Hud root's top right corner.
            Rect root = hudRect.rect;
            // Both values are offsets from the root's top right corner, the same reference the
            // TopRight anchor uses. For a map inside the HUD, both are zero or negative.
            bottomRight = new Vector2(right.x - root.xMax, right.y - root.yMax);
            width = Mathf.Abs(right.x - bottomLeft.x);
            return width >= 1f;
        }

        private static ClockView FindView()
        {
            if (Hud.instance == null || Hud.instance.m_rootObject == null) return null;
            Transform child = Hud.instance.m_rootObject.transform.Find("GameClock");
            return child == null ? null : child.GetComponent<ClockView>();
        }
    }
}
