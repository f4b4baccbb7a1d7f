/*
 * Gives a sprite a pixel-art shadow by spawning a separate black, semi-transparent "Shadow" sprite
 * object under the object returned by ShadowManager.GetOrCreate(), copying the owner's sprite and
 * flips, and placing it at the owner's position plus offset, upside down and squashed vertically.
 * Awake caches the owner renderer, OnEnable builds the shadow once and registers with the manager,
 * OnDisable unregisters and hides it, and OnDestroy unregisters and destroys it. Whether it draws
 * combines a per-instance flag, the static GloballyDisabled flag and the owner renderer's state.
 * TickShadow is public and does the per-update syncing.
 */
using UnityEngine;

/// <summary>
/// Pixel Art Entity Shadow
/// 
/// Adds a pixel-art shadow to an object based on it's sprite image
/// Allows to edit shadow position offsets in the inspector
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class PixelArtShadow : MonoBehaviour
{
    /// <summary>
    /// A quick option for disabling all shadows from one spot.
    /// 
    /// Running PixelArtShadow.GloballyDisabled = x; 
    /// will enable or disable the shadows from all Pixel shadow objects
    /// </summary>
    public static bool GloballyDisabled;

    /// <summary>
    /// Cached in Awake; OwnerInactive treats a null value as inactive, which hides the shadow.
    /// </summary>
    private SpriteRenderer _spriteRenderer;
    private SpriteRenderer shadowSprite;
    private Transform _shadowTransform;

    private bool _shadowVisible = true;
    /// <summary>
    /// When set to false through SetContinuousTick, the shadow receives one last sync first.
    /// </summary>
    private bool _continuousTick = true;

    public float transparency = 0.25f;
    /// <summary>
    /// Applied as the shadow's Y scale only at creation and in OnEnable, so runtime edits take
    /// effect on the next enable.
    /// </summary>
    [SerializeField] private float squash = 0.5f;

    public Vector3 offset;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStatics()
    {
        // Runs at SubsystemRegistration so the flag starts false in every play session, even when
        // domain reload is skipped.
        GloballyDisabled = false;
    }

    private void Awake()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
    }

    private void EnsureShadow()
    {
        // Keyed on the transform, so re-enabling reuses the existing shadow instead of creating
        // another.
        if (_shadowTransform != null)
            return;

        GameObject shadowInstance = new GameObject("Shadow");

        shadowSprite = shadowInstance.AddComponent<SpriteRenderer>();
        shadowSprite.color = new Color(0, 0, 0, transparency);
        shadowSprite.sortingLayerName = "Shadow";

        _shadowTransform = shadowInstance.transform;
        // Parented without keeping world position; the world placement is set just below.
        _shadowTransform.SetParent(ShadowManager.GetOrCreate().transform, false);
        _shadowTransform.localScale = new Vector3(1f, squash, 1f);
        // Euler(0, 180, 180) equals a 180° turn about X, so the shadow is drawn upside down; the Y
        // scale of squash flattens it: the default 0.5 halves its height, e.g. 32 units become 16.
        _shadowTransform.SetPositionAndRotation(transform.position + offset, Quaternion.Euler(0f, 180f, 180f));

        // Initial copy takes flipX as is; TickShadow later corrects it for a negative owner scale.
        shadowSprite.sprite = _spriteRenderer.sprite;
        shadowSprite.flipX = _spriteRenderer.flipX;
        shadowSprite.flipY = _spriteRenderer.flipY;
    }

    private void OnEnable()
    {
        EnsureShadow();
        // Needed when an existing shadow is reused: the owner may have moved while disabled.
        if (_shadowTransform != null)
        {
            _shadowTransform.localScale = new Vector3(1f, squash, 1f);
            _shadowTransform.SetPositionAndRotation(transform.position + offset, Quaternion.Euler(0f, 180f, 180f));
        }
        RefreshRendererVisibility();
        ShadowManager.GetOrCreate().Register(this);
    }

    private void OnDisable()
    {
        if (ShadowManager.Instance != null)
            ShadowManager.Instance.Unregister(this);
        // Only hidden, not destroyed, so OnEnable can show it again.
        if (shadowSprite != null)
            shadowSprite.enabled = false;
    }

    private void OnDestroy()
    {
        if (ShadowManager.Instance != null)
            ShadowManager.Instance.Unregister(this);
        // The shadow is not a child of the owner, so it must be destroyed explicitly.
        if (_shadowTransform != null)
            Destroy(_shadowTransform.gameObject);
    }

    public void ReparentShadowTo(Transform parent)
    {
        if (_shadowTransform != null)
            _shadowTransform.SetParent(parent, true);
    }

    public void SetShadowVisible(bool visible)
    {
        _shadowVisible = visible;
        RefreshRendererVisibility();
    }

    public void RefreshGlobalDisabled()
    {
        RefreshRendererVisibility();
    }

    /// <summary>
    /// Unlike ShouldRender, this ignores the owner renderer's state.
    /// </summary>
    public bool ShouldTick => _shadowVisible && !GloballyDisabled;

    public bool ContinuousTick => _continuousTick;

    public void SetContinuousTick(bool continuous)
    {
        if (_continuousTick == continuous) return;
        // Syncs once while the flag is still true, so the shadow is left at the owner's current
        // position.
        if (!continuous) TickShadow();
        _continuousTick = continuous;
    }

    private void RefreshRendererVisibility()
    {
        if (shadowSprite == null) return;
        bool wasVisible = shadowSprite.enabled;
        // Syncs only on a hidden-to-shown change so the shadow does not reappear at a stale
        // position.
        if (ApplyRendererVisibility() && !wasVisible)
            TickShadow();
    }

    private bool ApplyRendererVisibility()
    {
        bool show = ShouldRender();
        shadowSprite.enabled = show;
        return show;
    }

    private bool ShouldRender()
    {
        return _shadowVisible && !GloballyDisabled && !OwnerInactive();
    }

    public void SetTransparency(float value)
    {
        transparency = value;
        // Before the shadow exists only the field is stored; EnsureShadow reads it when building
        // the color.
        if (shadowSprite != null)
        {
            Color c = shadowSprite.color;
            c.a = value;
            shadowSprite.color = c;
        }
    }

    private void OnDrawGizmosSelected()
    {
        SpriteRenderer sr = _spriteRenderer;
        if (sr == null) sr = GetComponent<SpriteRenderer>();
        if (sr == null) return;
        Vector3 center = transform.position + offset;
        Vector3 size = sr.bounds.size;
        // Previews the shadow footprint: owner bounds of 1 by 2 units with squash 0.5 give a 1 by
        // 1 box.
        size.y *= squash;
        size.z = 0.1f;
        Gizmos.color = new Color(0f, 0f, 0f, 0.25f);
        Gizmos.DrawCube(center, size);
        Gizmos.color = new Color(0.2f, 0.2f, 0.2f, 1f);
        Gizmos.DrawWireCube(center, size);
        Gizmos.color = Color.white;
        Gizmos.DrawLine(transform.position, center);
        Gizmos.DrawWireSphere(center, 0.1f);
    }

    /// <summary>
    /// Double check that the shadow is allowed to be visible.
    /// </summary>
    public bool OwnerInactive()
    {
        if (_spriteRenderer == null)
            return true;
        if (!_spriteRenderer.enabled)
            return true;
        if (!_spriteRenderer.gameObject.activeInHierarchy)
            return true;
        return false;
    }

    public void EnforceOwnerVisibility()
    {
        if (shadowSprite == null) return;
        ApplyRendererVisibility();
    }

    /// <summary>
    /// Moves the shadow to the owner and copies its sprite and flipping.
    /// </summary>
    public void TickShadow()
    {
        if (_shadowTransform == null || shadowSprite == null)
            return;
        if (!ApplyRendererVisibility())
            return;
        _shadowTransform.SetPositionAndRotation(transform.position + offset, Quaternion.Euler(0f, 180f, 180f));
        if (_spriteRenderer.sprite != shadowSprite.sprite)
            shadowSprite.sprite = _spriteRenderer.sprite;

        // A negative world X scale mirrors the owner, so flipX is inverted to match: scale.x of -1
        // with flipX false gives the shadow flipX true.
        bool flipX = _spriteRenderer.transform.lossyScale.x >= 0 ? _spriteRenderer.flipX : !_spriteRenderer.flipX;
        if (flipX != shadowSprite.flipX)
            shadowSprite.flipX = flipX;
        if (_spriteRenderer.flipY != shadowSprite.flipY)
            shadowSprite.flipY = _spriteRenderer.flipY;
    }
}
