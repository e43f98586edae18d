namespace Bellalin
{
    // The scenes GSAppExampleControl can load. No member is named by the game's code; the game has
    // a single scene.
    public enum ESceneNames
    {
    }
}
