/*
 * Classifies a drag as a swipe from the pointer positions and times that OnBeginDrag and OnEndDrag
 * record, which must be called in that order. It then fires the event for the matching direction.
 */
using UnityEngine;
using UnityEngine.Events;

public class SwipeDetector : MonoBehaviour
{
	private const float mAngleRange = 30;
	private const float mMinSwipeDist = 20;
	private const float mMinVelocity = 1000;
	private Vector2 mStartPosition;
	private float mSwipeStartTime;

	[SerializeField] private UnityEvent onSwipeUp;
	[SerializeField] private UnityEvent onSwipeDown;
	[SerializeField] private UnityEvent onSwipeLeft;
	[SerializeField] private UnityEvent onSwipeRight;

	public void OnBeginDrag()
	{
		mStartPosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		mSwipeStartTime = Time.time;
	}

	public void OnEndDrag()
	{
		float swipeTime = Time.time - mSwipeStartTime;
		Vector2 endPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

		Vector2 swipe = endPos - mStartPosition;

		// Measured in pixels per second: 200 px in 0.1 s gives 2000, which passes the 1000
		// minimum.
		float swipeVelocity = swipe.magnitude / swipeTime;

		if (swipeVelocity > mMinVelocity && swipe.magnitude > mMinSwipeDist)
		{
			swipe.Normalize();
			// Acos of the dot product with the unit up vector gives 0 to 180 degrees. Under 30
			// counts as up and over 150 as down. A 45 degree diagonal is 45 degrees from both
			// axes, so it fires nothing.
			float angle = Vector2.Dot(swipe, new Vector2(0, 1));
			angle = Mathf.Acos(angle) * Mathf.Rad2Deg;

			if (angle < mAngleRange && onSwipeUp != null)
			{
				onSwipeUp.Invoke();
			}

			if (180 - angle < mAngleRange && onSwipeDown != null)
			{
				onSwipeDown.Invoke();
			}

			// The angle is measured against +x, so a swipe toward the right fires onSwipeRight.
			angle = Vector2.Dot(swipe, new Vector2(1, 0));
			angle = Mathf.Acos(angle) * Mathf.Rad2Deg;

			if (angle < mAngleRange && onSwipeRight != null)
			{
				onSwipeRight.Invoke();
			}

			if (180 - angle < mAngleRange && onSwipeLeft != null)
			{
				onSwipeLeft.Invoke();
			}
		}
	}
}
