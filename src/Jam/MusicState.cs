namespace Jam
{
    /// <summary>
    /// The music themes MusicDirector switches between. Slideshow is the zero value.
    /// </summary>
    public enum MusicState
    {
        Slideshow,
        MainMenu,
        GamePlay,
        Credits,
        Leaderboard,
        GameOverMenu
    }
}
