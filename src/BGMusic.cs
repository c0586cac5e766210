/*
 * Plays background music as a singleton on the object's AudioSource, switching between main menu,
 * pause and in-game clips, and offers the volume and mute controls that AdManager uses around ads.
 */
using UnityEngine;

public class BGMusic : MonoBehaviour
{
    public static BGMusic instance;
    private AudioSource audioSource;

    public AudioClip bgMusicMainMenu;
    public AudioClip bgMusicPaused;
    public AudioClip bgMusicInGame;

    // Get the music playing instantly in the main menu.
    private void Awake()
    {
        instance = this;
        audioSource = GetComponent<AudioSource>();
        BGMusicMainMenu();
    }

    public void BGMusicMainMenu()
    {
        // Restarts playback only when the clip changes, so repeated calls do not rewind music
        // already playing.
        if (audioSource.clip != bgMusicMainMenu)
        {
            audioSource.clip = bgMusicMainMenu;
            audioSource.Play();
        }
    }

    public void BGMusicPaused()
    {
        if (audioSource.clip != bgMusicPaused)
        {
            audioSource.clip = bgMusicPaused;
            audioSource.Play();
        }
    }

    public void BGMusicInGame()
    {
        if (audioSource.clip != bgMusicInGame)
        {
            audioSource.clip = bgMusicInGame;
            audioSource.Play();
        }
    }
    #region SET VOLUME
    internal void SetVolume(float volume)
    {
        audioSource.volume = volume;
    }

    internal void Mute()
    {
        audioSource.mute = true;
    }

    internal void Unmute()
    {
        audioSource.mute = false;
    }
    #endregion
}
