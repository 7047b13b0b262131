// `show` lines for the main menu's intro: the slide, the localized title, the language dropdown and locale.
using System.Collections.Generic;
using System.Linq;
using Jam;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;

public static partial class Describe
{
    public static string Menu(Component c)
    {
        switch (c)
        {
            case Slideshow s:
                // Private fields are read by name through Host.Get, and the slide number is
                // printed 1-based, so index 0 of 5 slides prints "slide 1 of 5".
                if (!Host.Get<bool>(s, "slideshowActive")) return "slideshow: not playing";
                return $"slideshow: slide {Host.Get<int>(s, "currentSlideIndex") + 1} of {Host.Get<List<Sprite>>(s, "slides").Count}, time scale {Time.timeScale}";
            case LocalizedTMPSettings t:
                var text = t.GetComponent<TMP_Text>();
                var rect = t.GetComponent<RectTransform>();
                return $"title: font {text.font?.name}, size {text.fontSize}, rect {rect.sizeDelta}, position {rect.anchoredPosition}";
            case TMP_Dropdown d:
                // The dropdown's value is an index into its options, printed beside the option
                // texts.
                return $"dropdown: value {d.value} of [{string.Join(", ", d.options.Select(o => o.text))}]";
            case LocaleDropdown:
                var locale = LocalizationSettings.SelectedLocale;
                // When no locale is selected, the null-conditional operators leave both parts
                // empty.
                return $"locale: {locale?.Identifier.Code} ({locale?.LocaleName})";
        }
        // Components of any other type give null, so Show prints nothing for them.
        return null;
    }
}
