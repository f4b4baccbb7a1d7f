using UnityEngine;

// Add this component to a sprite that SeaHideable should leave visible.
[RequireComponent(typeof(SpriteRenderer))]
public class SeaHideableIgnore : MonoBehaviour {}
