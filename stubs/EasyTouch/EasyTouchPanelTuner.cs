// Stand-in for EasyTouch: the panel tuner base component (no behaviour).
using UnityEngine;

public class EasyTouchPanelTuner : MonoBehaviour
{
}
