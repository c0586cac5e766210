using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts the shields and revives the player owns; a run takes one of each along, and a zombie's
/// touch spends the shield first, then the revive.
/// </summary>
public class PowerUp_Manager : Persistent
{
    internal static PowerUp_Manager instance;

    [Header("Power-up menu")]
    public Text textShieldCount;
    public Text textReviveCount;

    [Header("Shield")]
    public GameObject gameobjShield;
    private const float fShieldDuration = 5f;

    private int iShieldCount;
    private int iReviveCount;

    /// <summary>
    /// A shield is held this run.
    /// </summary>
    internal bool bShieldActive;

    /// <summary>
    /// The shield is protecting the player right now; zombies ignore the player meanwhile.
    /// </summary>
    internal bool bShieldActivated;

    internal bool bReviveActive;

    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }

    internal void ActivatePowerups()
    {
        bool bUnlimited = InAppPurchase.instance.bUnlimitedPowerUps;

        if (iShieldCount > 0 || bUnlimited)
        {
            bShieldActive = true;
            if (!bUnlimited)
            {
                iShieldCount--;
            }
        }

        if (iReviveCount > 0 || bUnlimited)
        {
            bReviveActive = true;
            if (!bUnlimited)
            {
                iReviveCount--;
            }
        }

        // Written at once, so quitting mid-run cannot give back what was taken along.
        CheckPowerUpQuantities();
        Save();
        SaveManager.instance.WriteAll();
    }

    internal void UseShield()
    {
        bShieldActive = false;
        bShieldActivated = true;
        gameobjShield.SetActive(true);
        Invoke("EndShield", fShieldDuration);
    }

    private void EndShield()
    {
        bShieldActivated = false;
        gameobjShield.SetActive(false);
    }

    internal void RevivePlayer()
    {
        bReviveActive = false;
        UIManager.instance.OnReviveConfirmed();
    }

    /// <summary>
    /// Power-ups taken along were spent at the start of the run, so the unused ones are lost.
    /// </summary>
    internal void ResetPowerups()
    {
        CancelInvoke("EndShield");
        EndShield();
        bShieldActive = false;
        bReviveActive = false;
    }

    internal void CheckPowerUpQuantities()
    {
        if (InAppPurchase.instance.bUnlimitedPowerUps)
        {
            textShieldCount.text = "UNLIMITED";
            textReviveCount.text = "UNLIMITED";
        }
        else
        {
            textShieldCount.text = iShieldCount.ToString();
            textReviveCount.text = iReviveCount.ToString();
        }
    }

    internal void PublicSave()
    {
        Save();
    }

    protected override string SetKey()
    {
        return strUniqueIdentifier;
    }

    // Format : shields_revives
    protected override void Save()
    {
        saveData.Save(strKey, iShieldCount + "_" + iReviveCount);
    }

    protected override void Load()
    {
        string strData = string.Empty;
        string[] arstrCounts = null;
        if (saveData.Load(strKey, ref strData))
        {
            arstrCounts = strData.Split('_');
        }

        // Unreadable data counts as none owned, like a first run.
        if (arstrCounts == null || arstrCounts.Length < 2 || !int.TryParse(arstrCounts[0], out iShieldCount) || !int.TryParse(arstrCounts[1], out iReviveCount))
        {
            iShieldCount = 0;
            iReviveCount = 0;
            Save();
        }

        CheckPowerUpQuantities();
    }
}
