using System;
using EasyMobile;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Child 0 is the settings panel; the consent dialogue hides and reopens it through instance.
/// </summary>
public class SettingsMenu : MonoBehaviour
{
    internal static SettingsMenu instance;

    public GameObject gameobjSignInButton;
    public GameObject gameobjSignOutButton;

    public Toggle toggleFish;

    /// <summary>
    /// Static, so fish spawners built later read the setting without a reference to the menu.
    /// </summary>
    internal static bool bAreFishDisabled;

    /// <summary>
    /// Spawners already in the level remove or respawn their fish on it.
    /// </summary>
    internal static event Action UpdateFishActive;

    private void Awake()
    {
        instance = this;

        // Read in Awake, before the starting level's fish spawners run their Start.
        bAreFishDisabled = PlayerPrefs.GetInt("fish_disabled", 0) == 1;
        toggleFish.isOn = !bAreFishDisabled;
    }

    public void SignInOut()
    {
        bool bSignedIn = GameServices.IsInitialized();
        gameobjSignInButton.SetActive(!bSignedIn);
        gameobjSignOutButton.SetActive(bSignedIn);
    }

    public void ToggleFish(bool bFishActive)
    {
        // Raised only on a change: a spawner told to remove its fish assumes it has one.
        if (bAreFishDisabled == !bFishActive)
        {
            return;
        }

        bAreFishDisabled = !bFishActive;
        PlayerPrefs.SetInt("fish_disabled", bAreFishDisabled ? 1 : 0);

        if (UpdateFishActive != null)
        {
            UpdateFishActive();
        }
    }
}
