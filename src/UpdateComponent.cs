/*
 * Forwards Unity's per-frame Update and physics-step FixedUpdate to UnityEvents wired in the
 * inspector, skipping either event when it is null.
 */
using UnityEngine;
using UnityEngine.Events;

public class UpdateComponent : MonoBehaviour {
    public UnityEvent onUpdate;
    public UnityEvent onFixedUpdate;

    private void Update() {
        if (onUpdate != null) {
            onUpdate.Invoke();
        }
    }

    private void FixedUpdate() {
        if (onFixedUpdate != null) {
            onFixedUpdate.Invoke();
        }
    }
}
