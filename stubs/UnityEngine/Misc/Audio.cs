// Stand-in for the Unity engine: AudioClip, AudioSource, AudioListener (no sound; play state kept).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        internal override bool IsAsset => true;
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = clip != null; }
        public void PlayOneShot(AudioClip clip) { }
        public void Stop() { isPlaying = false; }
    }

    public sealed class AudioListener : Behaviour
    {
    }
}
