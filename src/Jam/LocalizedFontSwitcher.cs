/*
 * Swaps the font of the TMP_Text on this object to suit the selected locale. The font is applied
 * from OnEnable when a locale is already selected, from Start once the localization system has
 * finished initialising, and from every SelectedLocaleChanged event while the component is
 * enabled. The locale code is lowercased and matched by prefix against fixed language lists to
 * pick one of three assigned font assets. A missing font, or one whose atlas texture is absent or
 * cannot be read, is logged and the current font is kept.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace Jam
{
    /// <summary>
    /// Guarantees the GetComponent call in Awake finds a text component on the same object.
    /// </summary>
    [RequireComponent(typeof(TMP_Text))]
    public class LocalizedFontSwitcher : MonoBehaviour
    {
        [Header("Font Assets")]
        [SerializeField] private TMP_FontAsset beaverPunchFont; // EN, IT
        [SerializeField] private TMP_FontAsset bungeeFont; // ES, DE, PT, FR
        [SerializeField] private TMP_FontAsset notoSansFont; // JA, ZH, BG, KO, RU, PL

        private TMP_Text textComponent;
        private bool initialized;

        private void Awake()
        {
            textComponent = GetComponent<TMP_Text>();
        }

        /// <summary>
        /// Runs as a coroutine so the font is still applied when OnEnable ran before any locale was
        /// selected; it yields until InitializationOperation completes.
        /// </summary>
        private System.Collections.IEnumerator Start()
        {
            // Wait for localization to initialize
            yield return LocalizationSettings.InitializationOperation;
            initialized = true;
            UpdateFont(LocalizationSettings.SelectedLocale);
        }

        private void OnEnable()
        {
            // Paired with the removal in OnDisable, so a disabled or destroyed component receives
            // no locale callbacks.
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
            // Apply immediately if already initialized
            if (LocalizationSettings.SelectedLocale != null)
            {
                UpdateFont(LocalizationSettings.SelectedLocale);
            }
        }

        private void OnDisable()
        {
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }

        private void OnLocaleChanged(Locale locale)
        {
            UpdateFont(locale);
        }

        private void UpdateFont(Locale locale)
        {
            if (locale == null || textComponent == null) return;

            // Example: a locale code "pt-BR" becomes "pt-br", which starts with "pt" and so maps
            // to bungeeFont.
            string code = locale.Identifier.Code.ToLower();
            TMP_FontAsset targetFont = GetFontForLocale(code);

            // Reached when the chosen font field is left unassigned in the Inspector; the text
            // keeps whatever font it already had.
            if (targetFont == null)
            {
                Debug.LogWarning($"[LocalizedFontSwitcher] No font assigned for locale: {code}", this);
                return;
            }

            // Validate font atlas is not corrupted
            try
            {
                // Reading atlasTexture on a font asset whose atlas array is empty throws
                // IndexOutOfRangeException, which the catch below turns into an error log instead
                // of an exception.
                if (targetFont.atlasTexture == null)
                {
                    Debug.LogWarning($"[LocalizedFontSwitcher] Font '{targetFont.name}' has no atlas texture. Regenerate the font asset.", this);
                    return;
                }
            }
            catch (System.IndexOutOfRangeException)
            {
                Debug.LogError($"[LocalizedFontSwitcher] Font '{targetFont.name}' is corrupted (empty atlas array). Regenerate the font asset in Window > TextMeshPro > Font Asset Creator.", this);
                return;
            }

            textComponent.font = targetFont;
        }

        /// <summary>
        /// Checks run in order and the first prefix that matches wins; a code not listed, such as
        /// "nl", falls through to beaverPunchFont.
        /// </summary>
        private TMP_FontAsset GetFontForLocale(string localeCode)
        {
            // Latin character languages with Beaver Punch
            if (localeCode.StartsWith("en") || localeCode.StartsWith("it"))
                return beaverPunchFont;
            
            // Latin character languages with Bungee
            if (localeCode.StartsWith("es") || localeCode.StartsWith("de") || 
                localeCode.StartsWith("pt") || localeCode.StartsWith("fr"))
                return bungeeFont;
            
            // Non-Latin character languages with Noto Sans
            if (localeCode.StartsWith("ja") || localeCode.StartsWith("zh") || 
                localeCode.StartsWith("bg") || localeCode.StartsWith("ko") || 
                localeCode.StartsWith("ru") || localeCode.StartsWith("pl"))
                return notoSansFont;
            
            // Default fallback
            return beaverPunchFont;
        }
    }
}
