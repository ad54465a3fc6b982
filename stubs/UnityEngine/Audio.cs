// Stand-in for the Unity engine's audio and video types: they hold their state; nothing is heard or shown.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        [SerializeField] private float m_Length = 1f;

        public float length { get => m_Length; set => m_Length = value; }
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private bool m_Loop;
        private bool playing, paused;
        private float m_Time;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public float time { get => m_Time; set => m_Time = value; }
        public bool isPlaying => playing;

        /// <summary>
        /// Time never advances here, and isPlaying stays true until Stop or Pause even past the end
        /// of a non-looping clip, where Unity clears it.
        /// </summary>
        public void Play() { m_Time = 0f; playing = true; paused = false; }
        public void Stop() { m_Time = 0f; playing = false; paused = false; }

        public void Pause()
        {
            if (playing) paused = true;
            playing = false;
        }

        public void UnPause()
        {
            if (paused) playing = true;
            paused = false;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        [SerializeField] private RenderTexture m_TargetTexture;

        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }
    }
}
