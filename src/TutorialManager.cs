using UnityEngine;

/// <summary>
/// Shows each screen's tutorial panel the first time the player reaches that screen; PlayerPrefs
/// remembers it, so a save wipe or cloud load does not bring tutorials back.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    internal static TutorialManager instance;

    [Header("Tutorial panels")]
    public GameObject gameobjTutorialMainMenu;
    public GameObject gameobjTutorialCharSelect;
    public GameObject gameobjTutorialSkinSelect;
    public GameObject gameobjTutorialEnvSelect;
    public GameObject gameobjTutorialLootScreen;
    public GameObject gameobjTutorialPowerups;
    public GameObject gameobjTutorialRevive;
    public GameObject gameobjTutorialDeathscreen;

    private void Awake()
    {
        instance = this;
    }

    internal void CheckTutorialMainMenu()
    {
        ShowFirstTime(gameobjTutorialMainMenu, "has_seen_tutorial_mainmenu");
    }

    internal void CheckTutorialCharSelect()
    {
        ShowFirstTime(gameobjTutorialCharSelect, "has_seen_tutorial_charselect");
    }

    internal void CheckTutorialSkinSelect()
    {
        ShowFirstTime(gameobjTutorialSkinSelect, "has_seen_tutorial_skinselect");
    }

    internal void CheckTutorialEnvSelect()
    {
        ShowFirstTime(gameobjTutorialEnvSelect, "has_seen_tutorial_envselect");
    }

    internal void CheckTutorialLootScreen()
    {
        ShowFirstTime(gameobjTutorialLootScreen, "has_seen_tutorial_lootscreen");
    }

    internal void CheckTutorialPowerups()
    {
        ShowFirstTime(gameobjTutorialPowerups, "has_seen_tutorial_powerups");
    }

    internal void CheckTutorialRevive()
    {
        ShowFirstTime(gameobjTutorialRevive, "has_seen_tutorial_revive");
    }

    internal void CheckTutorialDeathscreen()
    {
        ShowFirstTime(gameobjTutorialDeathscreen, "has_seen_tutorial_deathscreen");
    }

    // Marked as seen when shown, not when closed, so quitting over a tutorial does not repeat it.
    private void ShowFirstTime(GameObject gameobjPanel, string strPrefsKey)
    {
        if (PlayerPrefs.GetInt(strPrefsKey, 0) == 0)
        {
            gameobjPanel.SetActive(true);
            PlayerPrefs.SetInt(strPrefsKey, 1);
        }
    }
}
