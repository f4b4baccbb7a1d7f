using UnityEngine;

/// <summary>
/// Hides sprites and pauses animators while the player is at sea or the skill tree is open, and
/// restores each sprite's and animator's own enabled state afterwards.
/// </summary>
public class SeaHideable : MonoBehaviour
{
    SpriteRenderer[] _renderers;
    Animator[] _animators;

    // Snapshot of each animator's enabled flag taken when we last turned it off,
    // so we can restore exactly what it had then (not force-on).
    bool[] _animatorEnabledBeforeSea;
    // The same for each renderer, so one that was off before the hiding stays off after it.
    bool[] _rendererEnabledBeforeSea;
    bool _hidden;
    bool _nothingToHide;

    void Awake()
    {
        _renderers = CollectHideableRenderers();
        // Inactive children are included, so objects activated later are hidden too.
        _animators = GetComponentsInChildren<Animator>(true);
        // With nothing to hide, no events are subscribed.
        _nothingToHide = _renderers.Length == 0 && _animators.Length == 0;
        if (_nothingToHide)
        {
            return;
        }
        _animatorEnabledBeforeSea = new bool[_animators.Length];
        _rendererEnabledBeforeSea = new bool[_renderers.Length];
    }

    SpriteRenderer[] CollectHideableRenderers()
    {
        SpriteRenderer[] all = GetComponentsInChildren<SpriteRenderer>(true);
        int kept = 0;
        for (int i = 0; i < all.Length; i++)
        {
            SpriteRenderer r = all[i];
            if (r == null)
            {
                continue;
            }
            if (r.GetComponent<SeaHideableIgnore>() != null)
            {
                continue;
            }
            kept++;
        }
        // Returns the original array when nothing is filtered out, which skips the second pass.
        if (kept == all.Length)
        {
            return all;
        }
        SpriteRenderer[] result = new SpriteRenderer[kept];
        int n = 0;
        for (int i = 0; i < all.Length; i++)
        {
            SpriteRenderer r = all[i];
            if (r == null)
            {
                continue;
            }
            if (r.GetComponent<SeaHideableIgnore>() != null)
            {
                continue;
            }
            result[n++] = r;
        }
        return result;
    }

    void OnEnable()
    {
        if (_nothingToHide)
        {
            return;
        }
        SeaManager.OnSeaToggled += OnToggled;
        SkillTreeManager.OnSkillTreeToggled += OnToggled;

        // Apply immediately in case the toggle already happened before this object enabled.
        ForceApplyHidden();
    }

    void OnDisable()
    {
        if (_nothingToHide)
        {
            return;
        }
        SeaManager.OnSeaToggled -= OnToggled;
        SkillTreeManager.OnSkillTreeToggled -= OnToggled;
    }

    /// <summary>
    /// The argument is ignored; both static flags are re-read, so either toggle keeps the combined
    /// state right.
    /// </summary>
    void OnToggled(bool atSea)
    {
        ApplyHidden();
    }

    void ApplyHidden()
    {
        bool shouldHide = SeaManager.AtSea || SkillTreeManager.SkillTreeOpen;
        // Skipped when nothing changed, so repeated events don't restart animators.
        if (shouldHide == _hidden) return;
        SetHidden(shouldHide);
    }

    void ForceApplyHidden()
    {
        bool shouldHide = SeaManager.AtSea || SkillTreeManager.SkillTreeOpen;
        // Skips the change check because _hidden may not match the renderers' real state when the
        // object is enabled.
        SetHidden(shouldHide);
    }

    void SetHidden(bool hidden)
    {
        bool wasHidden = _hidden;
        _hidden = hidden;

        for (int i = 0; i < _renderers.Length; i++)
        {
            if (_renderers[i] == null) continue;
            if (hidden && !wasHidden) _rendererEnabledBeforeSea[i] = _renderers[i].enabled;
            // While shown nothing was switched off, so the renderer keeps its own state.
            if (hidden || wasHidden) _renderers[i].enabled = !hidden && _rendererEnabledBeforeSea[i];
        }

        for (int i = 0; i < _animators.Length; i++)
        {
            if (_animators[i] == null) continue;

            if (hidden)
            {
                // Taken only as the hiding starts, since a repeated hide would record its own off.
                if (!wasHidden) _animatorEnabledBeforeSea[i] = _animators[i].enabled;
                _animators[i].enabled = false;
                continue;
            }
            // Nothing was switched off while shown, so the animator keeps its own state.
            if (!wasHidden) continue;

            bool wasDisabled = !_animators[i].enabled;
            // The snapshot taken as the hiding started is restored, so an animator that was off
            // then stays off.
            _animators[i].enabled = _animatorEnabledBeforeSea[i];
            if (wasDisabled && _animators[i].enabled && _animators[i].gameObject.activeInHierarchy)
            {
                // An animator that was switched back on restarts its default state from the
                // beginning; inactive objects can't play.
                _animators[i].Play(0, 0, 0f);
            }
        }
    }
}
