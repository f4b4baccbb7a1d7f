/*
 * At start, flips the object horizontally half the time by negating scale x.
 */
using UnityEngine;

public class RandomReverse : MonoBehaviour
{
    private void Start()
    {
        if (Random.value < 0.5f) return;
        Vector3 s = transform.localScale;
        s.x *= -1;
        transform.localScale = s;
    }
}
