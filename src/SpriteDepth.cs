using UnityEngine;

public class SpriteDepth : MonoBehaviour
{
    private GameObject player;
    private SpriteRenderer spriteRenderer;
    float depthDistance = 0f;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        player = GameObject.FindGameObjectWithTag("Player");
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Runs after all Update movement, so it compares this frame's final positions.
    /// </summary>
    void LateUpdate()
    {
        if (player)
        {
            depthDistance = player.transform.position.y - transform.position.y;
            // Objects above the player's y use "Default". Objects at or below it use "Above All"
            // and draw in front.
            if (depthDistance < 0f)
            {
                spriteRenderer.sortingLayerName = "Default";
            }
            else
            {
                spriteRenderer.sortingLayerName = "Above All";
            }
        }
    }


}
