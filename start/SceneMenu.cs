// The main menu's intro: the slideshow over its gate objects, the localized title and the language dropdown.
using System.Collections.Generic;
using Jam;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Builds three separate roots: the slideshow with its hidden screen, the localized title text,
    /// and the locale dropdown.
    /// </summary>
    public static void MenuIntro()
    {
        var slideshow = Make("Slideshow");
        var screen = Make("SlideshowScreen", slideshow.transform);
        screen.SetActive(false);
        var slides = new List<Sprite>();
        // Three empty sprites named Slide1, Slide2 and Slide3, in that order in the list.
        for (int i = 1; i <= 3; i++)
        {
            var sprite = new Sprite();
            sprite.name = "Slide" + i;
            slides.Add(sprite);
        }
        var intro = ScriptableObject.CreateInstance<MusicTrack>();
        intro.name = "IntroTrack";
        intro.track = Clip("Intro", 60f);
        var show = slideshow.AddComponent<Slideshow>();
        // Both gate objects are new scene roots, not children of the slideshow.
        Host.Set(show, "gateObjects", new[] { Make("MenuFadeIn"), Make("IntroPrompt") });
        Host.Set(show, "playOnStart", true);
        Host.Set(show, "pauseTime", true);
        Host.Set(show, "automaticallyAdvanceSlides", true);
        Host.Set(show, "defaultSlideDuration", 6f);
        Host.Set(show, "slideDurations", new List<float> { 0f, 3f });
        Host.Set(show, "slideshowScreen", screen);
        Host.Set(show, "slideImage", Make("SlideImage", screen.transform).AddComponent<Image>());
        Host.Set(show, "skipIndicator", Make("SkipIndicator", screen.transform));
        Host.Set(show, "slides", slides);
        Host.Set(show, "introMusicTrack", intro);

        var title = Make("Title");
        var rect = title.AddComponent<RectTransform>();
        rect.sizeDelta = new Vector2(800, 200);
        rect.anchoredPosition = new Vector2(0, 300);
        var text = title.AddComponent<TextMeshProUGUI>();
        text.text = "Title";
        text.fontSize = 72;
        var fonts = title.AddComponent<LocalizedFontSwitcher>();
        // The assignment inside the call gives the title text its Beaver Punch font and also hands
        // that same asset to the switcher.
        Host.Set(fonts, "beaverPunchFont", text.font = Font("Beaver Punch SDF"));
        Host.Set(fonts, "bungeeFont", Font("Bungee SDF"));
        Host.Set(fonts, "notoSansFont", Font("Noto Sans SDF"));
        // Only the ja locale is overridden. Against the defaults above, the size drops from 72 to
        // 56, the box changes from 800 by 200 to 900 by 160, and the text sits 20 units lower.
        Host.Set(title.AddComponent<LocalizedTMPSettings>(), "localeOverrides", new[]
        {
            new LocalizedTMPSettings.LocaleSettings { localeCode = "ja", fontSize = 56, rectSize = new Vector2(900, 160), position = new Vector2(0, 280) },
        });

        var menu = Make("LocaleDropdown");
        var dropdown = menu.AddComponent<TMP_Dropdown>();
        // Without a caption, the dropdown's RefreshShownValue skips writing the chosen option's
        // text.
        dropdown.captionText = Make("Label", menu.transform).AddComponent<TextMeshProUGUI>();
        Host.Set(menu.AddComponent<LocaleDropdown>(), "dropdown", dropdown);
    }

    static TMP_FontAsset Font(string name)
    {
        // Each call makes a new asset. Its single 1024 by 1024 atlas makes atlasTexture non-null.
        var font = ScriptableObject.CreateInstance<TMP_FontAsset>();
        font.name = name;
        font.atlasTextures = new[] { new Texture2D(1024, 1024) };
        return font;
    }
}
