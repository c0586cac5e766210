/*
 * Moves on-screen joysticks to where new touches begin: a touch in the left third moves the left
 * stick, one in the right third the right stick, and the middle third is ignored. Each GUI event
 * compares the touch count with the previous one and reads only the touches at indices past it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.CrossPlatformInput;

public class JoystickPositionMaker : MonoBehaviour
{
	public Joystick joystickLeft;
	public Joystick joystickRight;

	int iLastTouchCount;
	int iScreenLeft, iScreenRight;

	private void OnEnable()
	{
		// Example: a 1920-pixel-wide screen gives boundaries at 640 and 1280.
		iScreenLeft = Screen.width / 3;
		iScreenRight = iScreenLeft * 2;
	}

	void OnGUI()
	{
		if (Input.touchCount > iLastTouchCount)
		{
			int iNewTouches = Input.touchCount - iLastTouchCount;
			for (int i = 0; i < iNewTouches; i++)
			{
				Vector2 vec2TouchPos = Input.GetTouch(iLastTouchCount + i).position;
				if (vec2TouchPos.x < iScreenLeft)
				{
					joystickLeft.MoveToPosition(vec2TouchPos);
				}
				else if (vec2TouchPos.x > iScreenRight)
				{
					joystickRight.MoveToPosition(vec2TouchPos);
				}
			}
		}

		if (iLastTouchCount != Input.touchCount)
			iLastTouchCount = Input.touchCount;
	}
}
