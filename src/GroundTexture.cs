/*
 * An empty behaviour whose Start and Update do nothing.
 */
using UnityEngine;
public class GroundTexture : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }

    
}
