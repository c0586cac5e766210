/*
 * Hides the logo object held by ZRLogoAndBehindCamera when SetLogoInactive runs.
 */
using UnityEngine;

public class LogoAnim : MonoBehaviour
{
    private void SetLogoInactive()
    {
        ZRLogoAndBehindCamera.instance.gameobjZRLogo.SetActive(false);
    }
}
