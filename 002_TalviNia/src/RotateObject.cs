using UnityEngine;

public class RotateObject : MonoBehaviour
{
    public Vector3 RotationSpeed;
    private bool Paused;
    public float Distance = 4.5f;
    public int Frequency = 2;
    public float RotOffset = -50f;
    public float PosOffset = -4f;

    public float slowPercent = .15f;
    private bool Slow = false;

    // Update is called once per frame
    private void Update ()
    {
        if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began || Input.GetMouseButtonDown(0))
        {
            // Any new tap or click toggles between full and slowed rotation speed.
            Slow = !Slow;
        }

        if (Paused)
        {
        }
        else
        {
            float scale = Slow ? slowPercent : 1f;
            var currentValue = transform.localEulerAngles;
            currentValue += RotationSpeed * Time.deltaTime * scale;
            transform.localEulerAngles = currentValue;

            // Child Sine
            // Children swing along local Z as a sine of the world yaw; with Frequency 2 they make
            // two full in-and-out cycles per turn.
            float angle = Mathf.Deg2Rad * ((transform.eulerAngles.y + RotOffset) % 360f);

            // With the defaults, Z swings between -8.5 and 0.5.
            var newPosition = new Vector3(0f, 0f, PosOffset - Mathf.Sin(angle * Frequency) * Distance);

            foreach (Transform child in transform)
            {
                child.localPosition = newPosition;
            }
        }
    }
}
