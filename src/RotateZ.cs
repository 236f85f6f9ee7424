using UnityEngine;

/// <summary>
/// Spins its transform around Z. speed is in degrees per frame at 60 frames a second, so -10 is a
/// fast spin and -0.5 a slow drift whatever the frame rate.
/// </summary>
public class RotateZ : MonoBehaviour {
    public float speed;

    void Update() {
        Vector3 angles = transform.localEulerAngles;
        transform.localEulerAngles = new Vector3(angles.x, angles.y, angles.z + speed * Time.deltaTime * 60f);
    }
}
