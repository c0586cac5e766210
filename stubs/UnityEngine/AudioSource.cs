// Stand-in for UnityEngine.AudioSource: keeps its state and logs what a player would hear.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        [SerializeField] float fVolume = 1f;
        [SerializeField] bool bMute;

        public bool isPlaying { get; private set; }

        public float volume
        {
            get { return fVolume; }
            set
            {
                value = Mathf.Clamp01(value);
                if (value == fVolume)
                    return;
                fVolume = value;
                Host.Log("AUDIO " + gameObject.name + ": volume " + value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        // A muted source keeps playing silently, so unmuting resumes the track where it is.
        public bool mute
        {
            get { return bMute; }
            set
            {
                if (value == bMute)
                    return;
                bMute = value;
                Host.Log("AUDIO " + gameObject.name + ": mute " + (value ? "on" : "off"));
            }
        }

        // Restarts the clip; a clip-less source plays nothing, and an inactive one only warns, like Unity.
        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            isPlaying = clip != null;
            if (isPlaying)
                Host.Log("AUDIO " + gameObject.name + ": play " + clip.name + (loop ? " (loop)" : ""));
        }
    }
}
