// Stand-in for the Unity engine's Animator, RuntimeAnimatorController and ParticleSystem: nothing
// animates or emits; they keep what they are given (controller, speed, parameters, the state asked
// to play, playing or not) so the host and the tests can read it.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// An animator controller asset: only its identity and name matter here.
    /// </summary>
    public class RuntimeAnimatorController : Object { }

    /// <summary>
    /// Keeps its controller, speed and parameter values (bools, integers, triggers), by name hash.
    /// </summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> _parameters = new Dictionary<int, object>();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        /// <summary>The state hash last given to Play, and its layer and normalized time.</summary>
        public (int state, int layer, float time) playedState { get; private set; }

        /// <summary>A stable hash of a parameter or state name (FNV-1a).</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return (int)h;
        }

        public void SetBool(string name, bool value) => _parameters[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => _parameters[id] = value;
        public void SetInteger(string name, int value) => _parameters[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => _parameters[id] = value;
        /// <summary>A trigger stays set: nothing consumes it here.</summary>
        public void SetTrigger(string name) => _parameters[StringToHash(name)] = true;

        public void Play(int stateNameHash, int layer, float normalizedTime) => playedState = (stateNameHash, layer, normalizedTime);
        public void Update(float deltaTime) { }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    /// <summary>
    /// Keeps whether it plays: Play starts it (and the systems below it), Stop ends it.
    /// </summary>
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play(bool withChildren = true) { foreach (ParticleSystem p in Systems(withChildren)) p.isPlaying = true; }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem p in Systems(withChildren)) p.isPlaying = false;
        }
        public void Clear(bool withChildren = true) { }

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }
}
