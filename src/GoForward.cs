/*
 * Shifts the object along world x by speed every frame.
 */
using UnityEngine;

public class GoForward : MonoBehaviour
{
    [SerializeField] private float speed;
    void Start()
    {
        
    }

    void Update()
    {
        transform.position += new Vector3(speed, 0, 0);
    }
}
