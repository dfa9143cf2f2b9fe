/*
 * Names touch gestures; NUM comes last with value 23, the count of the entries before it.
 */
using UnityEngine;

public enum ControlEvents { NONE, SWIPE_LEFT, SWIPE_RIGHT, SWIPE_UP, SWIPE_DOWN, SWIPE_OTHER, SWIPE, TAP_LEFT, TAP_RIGHT, TAP_ANYWHERE, TOUCH_DOWN, TOUCH_UP, TOUCH_START, TOUCH_LEFT, TOUCH_RIGHT, TOUCH_LONG_UP, DRAG, DRAG_END, PINCH_IN, PINCH_OUT, PINCH_END, TWIST, TWIST_END, NUM };
