// The intro slideshow, the language menu and the localized title, through the MainMenu scene.
#define UNITY_EDITOR
using System.Collections.Generic;
using System.Linq;
using Jam;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class MenuTests : EngineTest
{
    Slideshow show;

    /// <summary>
    /// Runs after the base constructor; the intro flag is cleared so MainMenu plays the intro as on
    /// a first start, since a second load skips it.
    /// </summary>
    public MenuTests()
    {
        Slideshow.__ResetIntroFlagForEditor();
        SceneManager.LoadScene("MainMenu");
        show = Object.FindObjectsOfType<Slideshow>()[0];
    }

    /// <summary>
    /// Gives -1 while no slideshow runs, and the zero-based slide index otherwise.
    /// </summary>
    int Slide => Host.Get<bool>(show, "slideshowActive") ? Host.Get<int>(show, "currentSlideIndex") : -1;

    /// <summary>
    /// Searches every root object including inactive children, so objects the menu switched off can
    /// still be checked; it gives null when nothing matches.
    /// </summary>
    static GameObject Find(string name) => Host.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>(true)).FirstOrDefault(t => t.name == name)?.gameObject;

    static void Select(string code) =>
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales.Find(l => l.Identifier.Code == code);

    [Fact]
    public void ClicksStepThroughTheSlidesAndTheLastEndsTheShow()
    {
        Host.Frame();
        Assert.Equal(0, Slide);
        // The slideshow pauses time while it runs.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Find("SkipIndicator").activeInHierarchy);
        Host.Click();
        Host.Click();
        // Two clicks reach index 2, whose sprite is Slide3; the third click ends the show, hides
        // its screen, restores time scale 1 and starts the menu music.
        Assert.Equal(2, Slide);
        Assert.Equal("Slide3", Find("SlideImage").GetComponent<Image>().sprite.name);
        Host.Click();
        Assert.Equal(-1, Slide);
        Assert.False(Find("SlideshowScreen").activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(MusicState.MainMenu, MusicDirector.Instance.Current);
    }

    [Fact]
    public void ATouchAdvancesOnceWhenItBegins()
    {
        Host.AddTouchscreen();
        Host.Frame();
        // A touch held over two frames advances only once, from 0 to 1.
        Host.Hold("touch");
        Host.Frames(2);
        Assert.Equal(1, Slide);
    }

    [Fact]
    public void TheTimerAdvancesWithPerSlideOverrides()
    {
        // Slide 1 falls back to the 6 s default (its override is 0), slide 2 lasts 3 s.
        Host.Frame();
        // Trace: the show is still on slide 0 at 5.8 s and on slide 1 at 6.2 s, reaches slide 2
        // 3.2 s later, and has ended after another 6.2 s.
        Host.Wait(5.8f);
        Assert.Equal(0, Slide);
        Host.Wait(0.4f);
        Assert.Equal(1, Slide);
        Host.Wait(3.2f);
        Assert.Equal(2, Slide);
        Host.Wait(6.2f);
        Assert.Equal(-1, Slide);
    }

    [Fact]
    public void AnEmptySlideListEndsOnTheFirstClick()
    {
        // With no slides the show still starts at index 0, and one click ends it and gives time
        // back.
        Host.Set(show, "slides", new List<Sprite>());
        Host.Frame();
        Assert.Equal(0, Slide);
        Host.Click();
        Assert.Equal(-1, Slide);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void ASecondStartSkipsToTheMenuWithGateObjectsOff()
    {
        Host.Frame();
        // On a second load in the same run the gate objects stay off, time runs and the menu music
        // plays at once.
        SceneManager.LoadScene("MainMenu");
        Host.Frame();
        Assert.False(Find("MenuFadeIn").activeSelf);
        Assert.False(Find("IntroPrompt").activeSelf);
        Assert.False(Find("SlideshowScreen").activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(MusicState.MainMenu, MusicDirector.Instance.Current);
    }

    [Fact]
    public void TheDropdownPinsEnglishAndJapaneseSavesTheChoiceAndRestoresIt()
    {
        Host.Frames(2);
        var dropdown = Find("LocaleDropdown").GetComponent<TMP_Dropdown>();
        var names = dropdown.options.Select(o => o.text).ToList();
        // English and 日本語 are pinned first, and the other locales follow.
        Assert.Equal(new[] { "English", "日本語", "Български", "Deutsch", "Español" }, names.Take(5));
        Assert.Contains("Português", names);
        Assert.Equal(0, dropdown.value);

        dropdown.value = 1;
        Assert.Equal("ja", LocalizationSettings.SelectedLocale.Identifier.Code);
        Assert.Equal("ja", PlayerPrefs.GetString("SelectedLocale"));
        // An index past the list leaves the locale as it was.
        dropdown.onValueChanged.Invoke(99);
        Assert.Equal("ja", LocalizationSettings.SelectedLocale.Identifier.Code);

        var dir = Application.persistentDataPath;
        // A fresh world on the same persistent folder brings the saved ja back, selects entry 1
        // and gives the title the Noto Sans font.
        Host.Reset();
        Host.PersistentDataPath = dir;
        Slideshow.__ResetIntroFlagForEditor();
        SceneManager.LoadScene("MainMenu");
        Host.Frames(2);
        Assert.Equal("ja", LocalizationSettings.SelectedLocale.Identifier.Code);
        Assert.Equal(1, Find("LocaleDropdown").GetComponent<TMP_Dropdown>().value);
        Assert.Equal("Noto Sans SDF", Find("Title").GetComponent<TMP_Text>().font.name);
    }

    [Fact]
    public void ALocaleChangedElsewhereMovesTheDropdownWithoutSavingIt()
    {
        Host.Frames(2);
        Select("de");
        // Deutsch sits at index 3, after the two pinned entries and Български; the dropdown
        // follows the change but nothing is saved.
        Assert.Equal(3, Find("LocaleDropdown").GetComponent<TMP_Dropdown>().value);
        Assert.Equal("", PlayerPrefs.GetString("SelectedLocale", ""));
    }

    [Fact]
    public void TheOpenListAlternatesColoursFromTheThirdItem()
    {
        Host.Frames(2);
        var dropdown = Find("LocaleDropdown").GetComponent<TMP_Dropdown>();
        dropdown.Show();
        Host.Frame();
        var alternate = Host.Get<Color>(Find("LocaleDropdown").GetComponent<LocaleDropdown>(), "alternateColor");
        var toggles = Find("Content").GetComponentsInChildren<Toggle>();
        // There are twelve items, and colouring alternates from the third, so indices 2 and 4 take
        // the alternate colour while 0, 1 and 3 do not; hiding the list removes its object.
        Assert.Equal(12, toggles.Length);
        Assert.Equal(new[] { false, false, true, false, true }, toggles.Take(5).Select(t => t.colors.normalColor == alternate));
        dropdown.Hide();
        Host.Frame();
        Assert.Null(Find("Dropdown List"));
    }

    [Theory]
    [InlineData("it", "Beaver Punch SDF")]
    [InlineData("pt", "Bungee SDF")]
    [InlineData("ZH-Hans", "Noto Sans SDF")]
    [InlineData("nl", "Beaver Punch SDF")]
    public void TheTitleTakesTheFontOfItsLocaleGroup(string code, string font)
    {
        Host.Frames(2);
        var text = Find("Title").GetComponent<TMP_Text>();
        // The font is cleared first so the check sees an assignment made by the locale change; the
        // Locale is built from its code rather than taken from the available list.
        text.font = null;
        LocalizationSettings.SelectedLocale = new Locale { Identifier = new LocaleIdentifier(code) };
        Assert.Equal(font, text.font.name);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AFontWithoutAnAtlasLeavesTheOldFont(bool emptyArray)
    {
        Host.Frames(2);
        var title = Find("Title");
        // A font whose atlas array is null or empty is not applied.
        Host.Get<TMP_FontAsset>(title.GetComponent<LocalizedFontSwitcher>(), "notoSansFont").atlasTextures = emptyArray ? new Texture2D[0] : null;
        Select("ja");
        Assert.Equal("Beaver Punch SDF", title.GetComponent<TMP_Text>().font.name);
    }

    [Fact]
    public void TheTitleTakesAndUndoesTheLocaleOverrides()
    {
        Host.Frames(2);
        var title = Find("Title");
        var text = title.GetComponent<TMP_Text>();
        var rect = title.GetComponent<RectTransform>();
        Select("ja");
        // ja applies size 56 and 900 × 160 at (0, 280); switching to de brings 72, 800 × 200 and
        // (0, 300) back.
        Assert.Equal((56f, new Vector2(900, 160), new Vector2(0, 280)), (text.fontSize, rect.sizeDelta, rect.anchoredPosition));
        Select("de");
        Assert.Equal((72f, new Vector2(800, 200), new Vector2(0, 300)), (text.fontSize, rect.sizeDelta, rect.anchoredPosition));
        // Each axis left unset (-1, NaN) keeps the Inspector value.
        Host.Set(title.GetComponent<LocalizedTMPSettings>(), "localeOverrides", new[]
        {
            new LocalizedTMPSettings.LocaleSettings { localeCode = "ko", rectSize = new Vector2(-1, 90), position = new Vector2(float.NaN, 10) },
        });
        Select("ko");
        // The unset width and x keep 800 and 0 while height 90 and y 10 apply, and the font size
        // stays 72.
        Assert.Equal((72f, new Vector2(800, 90), new Vector2(0, 10)), (text.fontSize, rect.sizeDelta, rect.anchoredPosition));
    }
}
