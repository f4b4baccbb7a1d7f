using System.Collections.Generic;
using MoreMountains.Feedbacks;
using UnityEngine;

public class RecycleCar : MonoBehaviour
{
    // Central registry of cars that are currently enabled.
    public static readonly List<RecycleCar> Active = new List<RecycleCar>();

    /// <summary>
    /// Values read by other code; nothing here changes them.
    /// </summary>
    public double trashValue;
    public double gumValue;

    // When true, the car's wheels have been removed. LateUpdate then brakes the car's
    // per-frame movement, applied as a position offset.
    private bool _noTires;
    private float _brakeFraction;
    // Fraction of its per-frame movement that's removed, ramping up each second
    // to _maxBrakeFraction (a hard cap so the car never fully stops).
    private const float _brakeRampSpeed = 0.12f;
    private const float _maxBrakeFraction = 0.6f;
    // World position at the end of the previous frame, so LateUpdate can read the car's
    // movement and apply the braking offset on top of it.
    private Vector3 _lastPosition;

    public bool Harpooned { get; private set; }

    // Set pre-throw so only one worker commits to a single car.
    // Cleared on release or on car enable.
    public bool PreGrabbed { get; private set; }

    // Hit-feedback flash/sound, resolved once in Awake.
    private MMF_Player _feedback;

    /// <summary>
    /// This clears the registry when the domain is reused, so enter-play-mode without reload does
    /// not keep destroyed cars.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStatics()
    {
        Active.Clear();
    }

    private void Awake()
    {
        _feedback = GetComponentInChildren<MMF_Player>();
    }

    // Fires this car's own hit feedback (flash + sound) on demand.
    public void PlayHitFeedback()
    {
        if (_feedback != null) _feedback.PlayFeedbacks();
    }

    private void OnEnable()
    {
        // State is reset on enable so pooled cars come back unclaimed and with tires.
        if (!Active.Contains(this)) Active.Add(this);
        Harpooned = false;
        PreGrabbed = false;
        _noTires = false;
        _brakeFraction = 0f;
        _lastPosition = transform.position;
    }

    private void OnDisable()
    {
        Active.Remove(this);
    }

    // Claim this car for a worker's pre-throw pickup. Returns
    // true if the caller won the pre-grab.
    public bool TryPreGrab()
    {
        // The check and the set happen together, so only the first caller gets true until
        // ReleasePreGrab runs.
        if (PreGrabbed) return false;
        PreGrabbed = true;
        return true;
    }

    // Releases the pre-grab so another worker can claim it.
    public void ReleasePreGrab() => PreGrabbed = false;

    public void MarkHarpooned() => Harpooned = true;

    // Removes the car's tires so it decelerates via the brake in LateUpdate.
    public void RemoveTires() => _noTires = true;

    // Reads the movement since last frame's position and pulls the position back by a
    // growing fraction of that delta, capped at _maxBrakeFraction, so the car decelerates gradually.
    private void LateUpdate()
    {
        if (!_noTires)
        {
            // The position is still tracked while tires are on, so the first braking frame sees
            // only one frame of movement.
            _lastPosition = transform.position;
            return;
        }

        // The ramp takes 5 s to reach the 0.6 cap at 0.12 per second; after that each frame keeps
        // 40% of its movement.
        _brakeFraction += _brakeRampSpeed * Time.deltaTime;
        if (_brakeFraction > _maxBrakeFraction) _brakeFraction = _maxBrakeFraction;

        Vector3 delta = transform.position - _lastPosition;
        // This scales whatever moved the car during the frame, including teleports, since it reads
        // the raw position change.
        transform.position -= delta * _brakeFraction;
        _lastPosition = transform.position;
    }
}
