/*
 * Tapjoy display ad sizes, each tagged with its size as a Description string from
 * System.ComponentModel, and the kinds of Tapjoy view.
 */
using System.ComponentModel;

public enum TapjoyDisplayAdSize
{
    [Description("320x50")]
    SIZE_320X50,
    [Description("640x100")]
    SIZE_640X100,
    [Description("768x90")]
    SIZE_768X90,
}

public enum TapjoyViewType
{
    OFFERWALL,
    FULL_SCREEN_AD,
    DAILY_REWARD_AD,
    VIDEO_AD,
}
