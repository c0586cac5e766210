/*
 * Plays lootbox sounds through the AudioPlayer on the parent object and handles what happens
 * around the opening. The pop shows the player again, loads the reward, shakes and flashes the
 * screen, and enables the claim button 1.5 seconds later. ActivateSmoke plays the particle effect
 * matching the box contents and raises the static LootboxPop event, and HideLootbox destroys the
 * whole lootbox.
 */
using UnityEngine;
using System;

public class LootboxAnimEvents : MonoBehaviour
{
    //Declarations
    AudioPlayer audioPlayer;
    public AudioClip sfxLootboxOpenButtonClick, sfxLootboxOpenPop, sfxLootboxIdleJump, sfxLootboxIdleLand, sfxLootboxEnter, sfxLootboxExit;
    public static Action LootboxPop;

    void Awake()
    {
        // Taken from the parent, so each PlaySound call needs an AudioPlayer there.
        audioPlayer = transform.parent.GetComponent<AudioPlayer>();
    }

    void LootboxIdleJumpSound()
    {
        audioPlayer.PlaySound(sfxLootboxIdleJump);
    }

    void LootboxIdleLandSound()
    {
        audioPlayer.PlaySound(sfxLootboxIdleLand);
    }

    void LootboxClickSound()
    {
        audioPlayer.PlaySound(sfxLootboxOpenButtonClick);
    }

    void LootboxPopSound()
    {
        //play the sound
        audioPlayer.PlaySound(sfxLootboxOpenPop);

        //show hidden player model and let player claim the prize
        Player_Movement.instance.transform.parent.gameObject.SetActive(true);
        Player_Movement.instance.LootboxRewardLoad();
        Invoke("AllowClaimingReward", 1.5f);

        UIManager.instance.ScreenShake(2);
        GameSceneManager.instance.InitiateScreenFlash();
    }

    void LootboxEntrySound()
    {
        audioPlayer.PlaySound(sfxLootboxEnter);
    }

    void LootboxExitSound()
    {
        audioPlayer.PlaySound(sfxLootboxExit);
    }

    void LootboxCreakyStretchSound()
    {
        GetComponent<AudioSource>().Play();
    }

    void HidePlayer()
    {
        Player_Movement.instance.transform.parent.gameObject.SetActive(false);
    }

    void ActivateSmoke()
    {
        // Child 1 of the parent holds one particle child per contents index, picked by
        // iLootboxContents.
        transform.parent.GetChild(1).GetChild(LootboxCount.instance.iLootboxContents).GetComponent<ParticleSystem>().Play();
        GameSceneManager.instance.InitiateScreenFlash();
        if (LootboxPop != null)
            LootboxPop();
    }

    void HideLootbox()
    {
        // Destroying the parent also destroys this component, so a pending AllowClaimingReward
        // invoke no longer runs.
        Destroy(transform.parent.gameObject);
    }

    void AllowClaimingReward()
    {
        LootboxCount.instance.SetClaimPrizeButtonActive();
    }
}
