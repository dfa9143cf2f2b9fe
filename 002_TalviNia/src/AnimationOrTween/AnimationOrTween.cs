/*
 * Enums that steer tween or animation playback: which way to play, when to disable or enable the
 * target afterwards, and which input event starts it.
 */
namespace AnimationOrTween
{
    /// <summary>
    /// Reverse is -1 and Forward is 1, so the sign gives the direction and Toggle sits at 0 between
    /// them; DisableCondition reuses the same signs.
    /// </summary>
    public enum Direction
    {
        Reverse = -1,
        Toggle = 0,
        Forward = 1,
    }

    public enum DisableCondition
    {
        DisableAfterReverse = -1,
        DoNotDisable = 0,
        DisableAfterForward = 1,
    }

    public enum EnableCondition
    {
        DoNothing = 0,
        EnableThenPlay = 1,
    }

    public enum Trigger
    {
        OnClick,
        OnHover,
        OnPress,
        OnHoverTrue,
        OnHoverFalse,
        OnPressTrue,
        OnPressFalse,
        OnActivate,
        OnActivateTrue,
        OnActivateFalse,
        OnDoubleClick,
        OnSelect,
        OnSelectTrue,
        OnSelectFalse,
    }
}
