/// <summary>
/// Delegate types shared by the game's callbacks.
/// </summary>
public static class Functional
{
    public delegate void VoidDelegate();
}
