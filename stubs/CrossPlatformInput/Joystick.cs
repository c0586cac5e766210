// Stand-in for the Standard Assets on-screen joystick: moves to the screen point a touch starts at.
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public class Joystick : MonoBehaviour
    {
        /// <summary>The joystick sits on a screen-space canvas, so its position is in screen pixels.</summary>
        public void MoveToPosition(Vector2 vec2ScreenPos)
        {
            transform.position = new Vector3(vec2ScreenPos.x, vec2ScreenPos.y, transform.position.z);
            Debug.Log("JOYSTICK " + name + ": moved to (" + vec2ScreenPos.x + ", " + vec2ScreenPos.y + ")");
        }
    }
}
