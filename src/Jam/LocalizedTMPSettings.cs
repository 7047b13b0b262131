/*
 * Overrides the font size, rect size and anchored position of a TMP_Text for particular locales.
 * Awake records the Inspector values as defaults. ApplySettings then runs from OnEnable when a
 * locale is already selected, from Start after localization initialisation, and on each locale
 * change. Within the first override whose code prefixes the current locale, each value that is set
 * replaces the default and each value left at its sentinel restores the default; when no override
 * matches, all three defaults come back. Because unset values are always reset, switching locales
 * never leaves an earlier locale's override in place.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using TMPro;

namespace Jam
{
    [RequireComponent(typeof(TMP_Text))]
    public class LocalizedTMPSettings : MonoBehaviour
    {
        /// <summary>
        /// The sentinels differ by field: fontSize and the rectSize axes count as set only when
        /// above zero, so -1 means default, while position uses NaN, since zero and negative
        /// coordinates are valid positions.
        /// </summary>
        [System.Serializable]
        public class LocaleSettings
        {
            public string localeCode;
            public float fontSize = -1;
            public Vector2 rectSize = new Vector2(-1, -1);
            public Vector2 position = new Vector2(float.NaN, float.NaN);
        }

        [SerializeField] private LocaleSettings[] localeOverrides;

        private TMP_Text textComponent;
        private RectTransform rectTransform;
        private float defaultFontSize;
        private Vector2 defaultRectSize;
        private Vector2 defaultPosition;
        private bool initialized;

        private void Awake()
        {
            textComponent = GetComponent<TMP_Text>();
            rectTransform = GetComponent<RectTransform>();
            
            // Store Defaults from Inspector
            defaultFontSize = textComponent.fontSize;
            // Awake runs before OnEnable, so these defaults hold the Inspector values and not
            // values written by an earlier ApplySettings call.
            defaultRectSize = rectTransform.sizeDelta;
            defaultPosition = rectTransform.anchoredPosition;
        }

        private System.Collections.IEnumerator Start()
        {
            yield return LocalizationSettings.InitializationOperation;
            initialized = true;
            ApplySettings(LocalizationSettings.SelectedLocale);
        }

        private void OnEnable()
        {
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
            if (LocalizationSettings.SelectedLocale != null)
            {
                ApplySettings(LocalizationSettings.SelectedLocale);
            }
        }

        private void OnDisable()
        {
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }

        private void OnLocaleChanged(Locale locale)
        {
            ApplySettings(locale);
        }

        private void ApplySettings(Locale locale)
        {
            if (locale == null || textComponent == null) return;

            // Lowercased so it can be compared with the override codes, which
            // FindSettingsForLocale also lowercases.
            string code = locale.Identifier.Code.ToLower();
            LocaleSettings settings = FindSettingsForLocale(code);

            Debug.Log($"[LocalizedTMPSettings] {gameObject.name}: locale={code}, foundSettings={settings != null}, defaultSize={defaultFontSize}");

            if (settings != null)
            {
                // Override Font Size if specified (not -1)
                if (settings.fontSize > 0)
                {
                    Debug.Log($"[LocalizedTMPSettings] {gameObject.name}: Applying fontSize={settings.fontSize}");
                    textComponent.fontSize = settings.fontSize;
                }
                else
                {
                    // Any fontSize of zero or below, not only -1, restores the recorded default.
                    textComponent.fontSize = defaultFontSize; 
                }

                // Override Rect Size if specified
                Vector2 newSize = rectTransform.sizeDelta;
                // Each axis is decided on its own: rectSize (300, -1) with a default of (200, 50)
                // gives (300, 50).
                if (settings.rectSize.x > 0) newSize.x = settings.rectSize.x; else newSize.x = defaultRectSize.x;
                if (settings.rectSize.y > 0) newSize.y = settings.rectSize.y; else newSize.y = defaultRectSize.y;
                rectTransform.sizeDelta = newSize;

                // Override Position if specified (NaN means not set)
                Vector2 newPos = rectTransform.anchoredPosition;
                // Each axis is tested for NaN separately: position (NaN, 20) with a default of
                // (10, 0) gives (10, 20).
                if (!float.IsNaN(settings.position.x)) newPos.x = settings.position.x; else newPos.x = defaultPosition.x;
                if (!float.IsNaN(settings.position.y)) newPos.y = settings.position.y; else newPos.y = defaultPosition.y;
                rectTransform.anchoredPosition = newPos;
            }
            else
            {
                // Reset to Defaults (Language doesn't match any override)
                textComponent.fontSize = defaultFontSize;
                rectTransform.sizeDelta = defaultRectSize;
                rectTransform.anchoredPosition = defaultPosition;
            }
        }

        private LocaleSettings FindSettingsForLocale(string localeCode)
        {
            // An override list that was never assigned behaves like one with no match, so the
            // defaults are applied.
            if (localeOverrides == null) return null;
            
            foreach (var setting in localeOverrides)
            {
                // Entries with no code are skipped, because an empty prefix would match every
                // locale.
                if (string.IsNullOrEmpty(setting.localeCode)) continue;
                
                // Prefix match in array order, first hit wins: an entry "zh" matches both
                // "zh-hans" and "zh-hant", so a more specific entry has to come before a broader
                // one to be reached.
                if (localeCode.StartsWith(setting.localeCode.ToLower()))
                {
                    return setting;
                }
            }
            return null;
        }
    }
}
