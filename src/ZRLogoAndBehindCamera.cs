using UnityEngine;

/// <summary>
/// Sits on the starting level, so a rebuilt starting level brings a fresh logo and behind-camera
/// object and takes over the instance.
/// </summary>
public class ZRLogoAndBehindCamera : MonoBehaviour
{
	internal static ZRLogoAndBehindCamera instance;

	// Child 0 holds the Animator with trigExit and LogoAnim, which hides this when it ends
	public GameObject gameobjZRLogo;
	public GameObject gameobjBehindCamera;

	// Public: UIManager calls it by hand when the instance has gone missing
	public void Awake()
	{
		instance = this;
	}
}
