/*
 * Plays a one-shot animated label. PlayCallout shows the object, writes the text to every label
 * and replays the animation. After one clip length, CalloutEnd raises onFinished and, if
 * bHideWhenNotPlaying is set, hides the object again.
 */
using UnityEngine;

[RequireComponent (typeof(Animation))]
public class LabelCallout : MonoBehaviour
{
    public delegate void LabelCalloutEvent(LabelCallout callout);

    public UILabel[] labels;
    public bool bHideWhenNotPlaying = true;
    public LabelCalloutEvent onFinished;

    private Animation _cachedAnimation;

    void Start()
    {
        // Skipped when PlayCallout has already initialised, so a callout played before Start is
        // not hidden by Start's initialisation.
        if (_cachedAnimation == null)
        {
            Initialize(true);
        }
    }


    void Initialize(bool canHide)
    {
        _cachedAnimation = GetComponent<Animation>();

        if (labels == null)
        {
            labels = GetComponentsInChildren<UILabel>();
        }

        if (bHideWhenNotPlaying && canHide)
        {
            gameObject.SetActive(false);
        }
    }

    public void PlayCallout(string labelValue)
    {
        gameObject.SetActive(true);
        if (_cachedAnimation == null)
        {
            // Passes false so that lazy initialisation does not hide the object that was just
            // shown.
            Initialize(false);
        }

        for (int i = labels.Length - 1; i > -1; --i)
        {
            labels[i].text = labelValue;
        }

        _cachedAnimation.Rewind();
        _cachedAnimation.Play();
        // The end callback fires after one clip length; a new play overtakes a pending end, so
        // only the end of the latest play finishes the callout.
        CancelInvoke("CalloutEnd");
        Invoke("CalloutEnd", _cachedAnimation.clip.length);
    }

    void CalloutEnd()
    {
        if (onFinished != null)
        {
            onFinished(this);
        }

        if (bHideWhenNotPlaying)
        {
            gameObject.SetActive(false);
        }
    }
}
