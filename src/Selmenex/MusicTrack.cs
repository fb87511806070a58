namespace Selmenex
{
    /// <summary>
    /// Each value from 0 up indexes MusicManager's track list; None stops the music.
    /// </summary>
    public enum MusicTrack
    {
        None = -1,
        Title, Chapter1A, Chapter1B, Chapter2A, Chapter2B, Chapter3A, Chapter3B, Chapter4A, Chapter4B, Hub, Ascent, Armory, Bar, Doc, Fortune,
        HermansTheme, HermansThemeLofi, BossIntro, Boss1, Boss2, Boss3, Boss4, HerbsTheme, HermansLament, Office, Outside, Somber, VIPLounge,
        Intro, Credits, Jaunty, Loop
    }
}
