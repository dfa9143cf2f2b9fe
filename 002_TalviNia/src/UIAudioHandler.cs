using UnityEngine;
using System;
using Rules;
using System.Collections.Generic;

public class UIAudioHandler : MonoBehaviour
{

    public string ButtonClickSfxName = string.Empty;

    public GameObject[] buttonsToSkip;

    void Start()
    {
        // Copied into a list so membership can be checked with Contains.
        List<GameObject> skipButtonList = new List<GameObject>(buttonsToSkip);

        //Automatically assign audio to all buttons
        UIRoot root = (UIRoot)FindObjectOfType(typeof(UIRoot));
        if (root != null)
        {
            UIButton[] buttons = root.GetComponentsInChildren<UIButton>();
            foreach (UIButton button in buttons)
            {
                // Skipped buttons get no click handler but still lose their UIButtonSound below.
                if (skipButtonList.Count > 0 && skipButtonList.Contains(button.gameObject) )
                {
                    continue;
                }
                else
                {
                    // Adds to the listener's onClick, so running Start again on the same buttons
                    // would register a second handler and play the sound twice.
                    UIEventListener.Get(button.gameObject).onClick += ButtonClick;
                }
            }

            //NGUI still has the UIButtonSound script attached, which makes a default sound when the button is clicked, 
            //disable scripts so we don't hear double audio
            UIButtonSound[] buttonSounds = root.GetComponentsInChildren<UIButtonSound>();
            foreach (UIButtonSound buttonSound in buttonSounds)
            {
                Destroy(buttonSound);
            }
        }
    }

    private void ButtonClick(GameObject go)
    {
        Debug.LogError("111111111111");
        // An empty name plays nothing.
        if(!string.IsNullOrEmpty(ButtonClickSfxName)) {
            AudioController.Play(ButtonClickSfxName);
        }
        
    }
}
