/*
 * Input actions; None is 0, and Num, value 7, counts the real actions.
 */
using UnityEngine;

public enum GameplayAction
{
    None,

    TapForAction,
    TapForStart,
    ReleaseForAction,
    TapForActionLeft,
    TapForActionRight,
    UpdateTouchTimer,

    Num
};
