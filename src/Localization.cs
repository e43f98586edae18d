/// <summary>
/// Text shown to the player goes through here. English is the game's only language, so a text is
/// its own translation.
/// </summary>
public static class Localization
{
    public static string Localize(string text)
    {
        return text;
    }
}
