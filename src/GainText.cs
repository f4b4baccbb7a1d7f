/*
 * Resets and returns a pooled popup made of TextMeshPro texts and sprites. Awake snapshots each
 * text's font size, sorting order, sorting layer and color, plus each sprite's color, in parallel
 * arrays. ResetAndDespawn writes those back, turns off Wave, clears Protected, restores unit
 * scale, removes the popup from Bin and despawns it through LeanPool. OnDoneCallback holds
 * ResetAndDespawn so a tween can end the popup on completion, and ExpireEarly does the same at
 * once.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;
using Lean.Pool;
using UnityEngine.UI;

public class GainText : MonoBehaviour
{
    public TextMeshPro[] Texts;
    public MeshRenderer[] Renderers;
    public float[] OriginalFontSizes;
    public int[] OriginalSortingOrders;
    public int[] OriginalSortingLayerIDs;
    public Color[] OriginalColors;
    public Color OriginalColor0;
    public SpriteRenderer[] Sprites;
    public Color[] OriginalSpriteColors;
    public TextWave Wave;
    public bool Protected = false;
    public TweenCallback OnDoneCallback;

    void Awake()
    {
        // The arrays below share the index of Texts; at least one TextMeshPro child is required
        // because Texts[0] is read afterwards.
        Texts = GetComponentsInChildren<TextMeshPro>();
        Renderers = new MeshRenderer[Texts.Length];
        OriginalFontSizes = new float[Texts.Length];
        OriginalSortingOrders = new int[Texts.Length];
        OriginalSortingLayerIDs = new int[Texts.Length];
        OriginalColors = new Color[Texts.Length];
        for (int i = 0; i < Texts.Length; i++)
        {
            Renderers[i] = Texts[i].GetComponent<MeshRenderer>();
            OriginalFontSizes[i] = Texts[i].fontSize;
            OriginalSortingOrders[i] = Renderers[i].sortingOrder;
            OriginalSortingLayerIDs[i] = Renderers[i].sortingLayerID;
            OriginalColors[i] = Texts[i].color;
        }
        OriginalColor0 = Texts[0].color;

        Sprites = GetComponentsInChildren<SpriteRenderer>();
        OriginalSpriteColors = new Color[Sprites.Length];
        for (int i = 0; i < Sprites.Length; i++)
        {
            OriginalSpriteColors[i] = Sprites[i].color;
        }

        // Bound once here so callers can pass it as a tween's completion callback.
        OnDoneCallback = ResetAndDespawn;
    }

    void ResetAndDespawn()
    {
        Bin.UnregisterPopup(this);
        for (int i = 0; i < Texts.Length; i++)
        {
            Texts[i].fontSize = OriginalFontSizes[i];
            Renderers[i].sortingOrder = OriginalSortingOrders[i];
            Renderers[i].sortingLayerID = OriginalSortingLayerIDs[i];
            Texts[i].color = OriginalColors[i];
        }
        for (int i = 0; i < Sprites.Length; i++)
        {
            Sprites[i].color = OriginalSpriteColors[i];
        }
        if (Wave != null) Wave.enabled = false;
        Protected = false;

        transform.localScale = Vector3.one; // reset popped-up scale
        LeanPool.Despawn(gameObject);
    }

    // Ends the popup early by killing every running tween on its transform, texts
    // and sprites. Killing skips the tweens' completion callbacks, so the reset and
    // despawn is run directly afterwards.
    public void ExpireEarly()
    {
        // Unity's overloaded equality makes this true once the object has been destroyed, so the
        // method does nothing then.
        if (this == null)
            return;

        transform.DOKill();
        foreach (TextMeshPro text in Texts)
            text.DOKill();
        foreach (SpriteRenderer sprite in Sprites)
            sprite.DOKill();

        ResetAndDespawn();
    }

    void OnDisable()
    {
        // Also unregisters when the popup is disabled without going through ResetAndDespawn.
        Bin.UnregisterPopup(this);
    }
}
