/*
 * At start, shows a random sprite from the list; integer Random.Range excludes its upper bound, so
 * each index drawn is in range.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomSprite : MonoBehaviour
{
    [SerializeField] private SpriteRenderer spriteRenderer;
    [SerializeField] private List<Sprite> sprites = new List<Sprite>();

    private void Start()
    {
        int index = Random.Range(0, sprites.Count);
        spriteRenderer.sprite = sprites[index];
    }

    private void Update()
    {
    }
}
