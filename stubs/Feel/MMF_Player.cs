// Stand-in for Feel (MoreMountains.Feedbacks, MoreMountains.Tools): MMF_Player plays no effects here; it
// records what it is asked to do (plays with their position, stops, resets) for the host and the tests.
using System;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    /// <summary>
    /// A player of feedbacks (shakes, flashes, sounds in the game): counts its plays, stops and resets.
    /// </summary>
    public class MMF_Player : MonoBehaviour
    {
        [field: NonSerialized] public int PlayCount { get; private set; }
        [field: NonSerialized] public int StopCount { get; private set; }
        [field: NonSerialized] public int ResetCount { get; private set; }
        /// <summary>Where the last play happened: the player's position then.</summary>
        [field: NonSerialized] public Vector3 LastPosition { get; private set; }

        public void PlayFeedbacks()
        {
            PlayCount++;
            LastPosition = transform.position;
        }

        public void StopFeedbacks() => StopCount++;
        public void ResetFeedbacks() => ResetCount++;
    }
}

namespace MoreMountains.Tools
{
    /// <summary>The scripts import this namespace but call nothing from it; this makes it exist.</summary>
    internal static class NamespaceMarker { }
}
