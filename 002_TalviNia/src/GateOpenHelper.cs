/*
 * Opens the gate by enabling its rotation tween when triggered.
 */
using UnityEngine;

public class GateOpenHelper : MonoBehaviour {

    public TweenRotation m_gateTween;

    public void TriggerGate(){
        m_gateTween.enabled = true;
    }
}
