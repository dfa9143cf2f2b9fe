/*
 * Easing curves and loop modes for tweens. Most curves come as easeIn, easeOut and easeInOut
 * triples; linear, spring and punch stand alone.
 */
using UnityEngine;

/// <summary>
/// Member order sets the numeric values, so reordering changes any ease stored or serialized as a
/// number.
/// </summary>
public enum EaseType {
    easeInQuad,
    easeOutQuad,
    easeInOutQuad,
    easeInCubic,
    easeOutCubic,
    easeInOutCubic,
    easeInQuart,
    easeOutQuart,
    easeInOutQuart,
    easeInQuint,
    easeOutQuint,
    easeInOutQuint,
    easeInSine,
    easeOutSine,
    easeInOutSine,
    easeInExpo,
    easeOutExpo,
    easeInOutExpo,
    easeInCirc,
    easeOutCirc,
    easeInOutCirc,
    linear,
    spring,
    easeInBounce,
    easeOutBounce,
    easeInOutBounce,
    easeInBack,
    easeOutBack,
    easeInOutBack,
    easeInElastic,
    easeOutElastic,
    easeInOutElastic,
    punch
};

public enum LoopType {
    /// <summary>
    /// rewind and replay
    /// </summary>
    loop,
    /// <summary>
    /// ping pong back and forth
    /// </summary>
    pingPong
};
