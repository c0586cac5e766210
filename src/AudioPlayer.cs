/*
 * Plays one clip at a time on the object's AudioSource; PlaySound plays once and PlayLoop repeats,
 * each replacing whatever was playing.
 */
using UnityEngine;

public class AudioPlayer : MonoBehaviour
{
    private AudioSource source;

    private void Awake()
    {
        source = GetComponent<AudioSource>();
    }

    public void PlaySound(AudioClip sfxAudioClip)
    {
        source.loop = false;
        source.clip = sfxAudioClip;
        source.Play();
    }

    public void PlayLoop(AudioClip sfxAudioClip)
    {
        source.loop = true;
        source.clip = sfxAudioClip;
        source.Play();
    }
}
