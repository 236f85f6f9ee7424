/*
 * Keeps a ScrollRect eased toward the bottom (vertical normalized position 0). Dragging pauses the
 * easing, and it resumes three seconds after the last drag ends unless another drag has started by
 * then.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

public class AutoScroll : UIBehaviour, IEndDragHandler, IDragHandler {

    bool animate = true;
    bool dragging = false;
    bool activedrag = false;
    Coroutine dragSlayer;

    [SerializeField]
    ScrollRect scroll;

    void Update () {
        // Re-arms the easing whenever the view is away from the bottom and the user is not
        // dragging.
        if (!animate && !dragging && !Mathf.Approximately(scroll.verticalNormalizedPosition, 0)) {
            animate = true;
        }

        if (animate && !dragging) {
            // Covers 5*deltaTime of the remaining distance each frame, e.g. about 8% per frame at
            // 60 fps, so the motion slows as it nears 0.
            scroll.verticalNormalizedPosition = Mathf.Lerp(scroll.verticalNormalizedPosition, 0, 5 * Time.deltaTime);
            if (Mathf.Approximately(scroll.verticalNormalizedPosition, 0)) {
                animate = false;
            }
        }
    }

    IEnumerator resumeAnim () {
        yield return new WaitForSeconds(3);
        if (!activedrag) {
            dragging = false;
        }
    }

    public void OnEndDrag (PointerEventData eventData) {
        activedrag = false;
        dragSlayer = StartCoroutine(resumeAnim());
    }

    public void OnDrag (PointerEventData eventData) {
        dragging = true;
        // Cancels any pending resume, so the three-second delay restarts from the latest drag.
        if (dragSlayer != null) StopCoroutine(dragSlayer);
        activedrag = true;
    }

}
