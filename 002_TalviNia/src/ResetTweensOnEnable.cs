/*
 * On every enable, resets and re-enables each UITweener beneath this object, inactive ones
 * included, so they play again from the start.
 */
using UnityEngine;

public class ResetTweensOnEnable : MonoBehaviour
{
    private void OnEnable()
    {
        UITweener[] tweens = gameObject.GetComponentsInChildren<UITweener>(true);
        for (int i = tweens.Length - 1; i > -1; --i)
        {
            tweens[i].Reset();
            tweens[i].enabled = true;
        }
    }
}
