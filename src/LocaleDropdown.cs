/*
 * Lets the player pick the game language from a dropdown that lists English and Japanese first,
 * then the other locales without region suffixes. Start waits for localization to initialize
 * before it builds the options and subscribes to locale changes. A choice made in the dropdown
 * sets the selected locale and stores its code in PlayerPrefs. Any locale change moves the
 * dropdown back into step. The suppressCallbacks flag stops value changes made in code from being
 * treated as player choices.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class LocaleDropdown : MonoBehaviour
{
    [SerializeField] private TMP_Dropdown dropdown;
    [SerializeField] private Color alternateColor = new Color(0.73f, 0.73f, 0.73f, 1f);

    const string LocalePrefsKey = "SelectedLocale";

    List<UnityEngine.Localization.Locale> locales;
    bool isInitialized;
    bool colorsApplied;
    bool suppressCallbacks;

    IEnumerator Start()
    {
        yield return LocalizationSettings.InitializationOperation;
        isInitialized = true;
        PopulateDropdown();
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
    }

    void Update()
    {
        // Polls each frame for the opened list under the dropdown. Colors are applied once per
        // opening, and the flag resets when the list closes.
        var list = dropdown.transform.Find("Dropdown List");
        if (list != null && list.gameObject.activeInHierarchy)
        {
            if (!colorsApplied) { ApplyAlternatingColors(); colorsApplied = true; }
        }
        else
        {
            colorsApplied = false; // reset so colors reapply next open
        }
    }

    void ApplyAlternatingColors()
    {
        var content = dropdown.transform.Find("Dropdown List/Viewport/Content");
        if (content == null) return;

        for (int i = 0; i < content.childCount; i++)
        {
            var toggle = content.GetChild(i).GetComponent<UnityEngine.UI.Toggle>();
            // Only children at even indices from 2 upward (2, 4, 6 and so on) get the alternate
            // normal color. Indices 0 and 1 keep theirs.
            if (toggle != null && i > 1 && i % 2 == 0)
            {
                var colors = toggle.colors;
                colors.normalColor = alternateColor;
                toggle.colors = colors;
            }
        }
    }

    void OnDestroy()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    void PopulateDropdown()
    {
        // The listener is removed before the options are cleared and rebuilt, and added back at
        // the end, so rebuilding never writes a locale.
        dropdown.onValueChanged.RemoveListener(OnLocaleSelected);
        dropdown.ClearOptions();
        locales = new List<UnityEngine.Localization.Locale>(LocalizationSettings.AvailableLocales.Locales);

        var current = LocalizationSettings.SelectedLocale;

        // Find pinned locales
        UnityEngine.Localization.Locale en = null, ja = null;
        foreach (var loc in locales)
        {
            string code = loc.Identifier.Code.ToLower();
            // If several codes begin with "en" or "ja", the last one found is pinned and the
            // others stay in the remaining list.
            if (code.StartsWith("en")) en = loc;
            else if (code.StartsWith("ja")) ja = loc;
        }

        // Rebuild list with pinned items first
        var pinned = new List<UnityEngine.Localization.Locale>();
        if (en != null) pinned.Add(en);
        if (ja != null) pinned.Add(ja);

        foreach (var loc in locales)
            if (loc != en && loc != ja)
                pinned.Add(loc);

        locales = pinned;

        // Add labels without region
        var options = new List<string>();
        int activeIndex = 0;
        for (int i = 0; i < locales.Count; i++)
        {
            var loc = locales[i];
            string label = loc.LocaleName;
            int parenIndex = label.LastIndexOf('(');
            // Cuts at the last "(": "English (United States)" becomes "English". A name starting
            // with "(" is left whole, since the index must be above 0.
            if (parenIndex > 0) label = label.Substring(0, parenIndex).Trim();
            options.Add(label);
            if (loc == current) activeIndex = i;
        }

        dropdown.AddOptions(options);

        suppressCallbacks = true;
        dropdown.value = activeIndex;
        dropdown.RefreshShownValue();
        suppressCallbacks = false;

        dropdown.onValueChanged.AddListener(OnLocaleSelected);
    }

    void OnLocaleSelected(int index)
    {
        if (suppressCallbacks) return;
        if (index < 0 || index >= locales.Count) return;

        var selected = locales[index];
        // Setting the locale raises SelectedLocaleChanged, which reaches UpdateDropdownSelection.
        // Its suppressCallbacks guard keeps that from calling back into this method.
        LocalizationSettings.SelectedLocale = selected;
        PlayerPrefs.SetString(LocalePrefsKey, selected.Identifier.Code);
        PlayerPrefs.Save();
    }

    void OnLocaleChanged(UnityEngine.Localization.Locale locale)
    {
        if (isInitialized) UpdateDropdownSelection();
    }

    void UpdateDropdownSelection()
    {
        if (locales == null) return;

        var current = LocalizationSettings.SelectedLocale;
        int index = 0;
        for (int i = 0; i < locales.Count; i++)
        {
            if (locales[i] == current) { index = i; break; }
        }

        suppressCallbacks = true;
        dropdown.value = index;
        dropdown.RefreshShownValue();
        suppressCallbacks = false;
    }
}
