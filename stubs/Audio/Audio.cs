// Stand-in for the Unity engine's audio (AudioSource, AudioClip, AudioListener, Audio.AudioMixer):
// no sound is made; sources keep their clip, volume, pitch, loop and playing state, and the mixer
// keeps the values of its exposed parameters.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A sound asset of a length in seconds; the host makes it with Create.
    /// </summary>
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    /// <summary>
    /// Plays a clip: playing from Play until Stop.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    /// <summary>
    /// The ears of the scene, on a camera: only enabled matters.
    /// </summary>
    public class AudioListener : Behaviour { }
}

namespace UnityEngine.Audio
{
    /// <summary>
    /// A mixer asset: SetFloat keeps an exposed parameter's value, GetFloat reads it back.
    /// </summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value) { _values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);
    }
}
