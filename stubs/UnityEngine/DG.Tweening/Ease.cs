// Stand-in for the DOTween tweening library's Ease (the library is not available here).
namespace DG.Tweening
{
    /// <summary>The easing curves the game uses. A tween without one eases out (quadratic).</summary>
    public enum Ease
    {
        InOutQuad,
        InOutBack,
    }
}
