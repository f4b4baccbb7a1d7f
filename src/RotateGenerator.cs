/*
 * Trigger that flips a generator's sprite and reverses its horizontal moveDirection when a
 * collider carrying a Generator enters.
 */
using UnityEngine;

public class RotateGenerator : MonoBehaviour
{
    [SerializeField] float rotation;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.GetComponent<Generator>())
        {
            // The Generator is found on the collider but read from the root, so the root needs a
            // Generator and a child SpriteRenderer.
            Generator generator = collision.transform.root.GetComponent<Generator>();

            SpriteRenderer spriteRenderer = collision.transform.root.GetComponentInChildren<SpriteRenderer>();
            spriteRenderer.flipX = !spriteRenderer.flipX;
            // This compares vectors exactly. Any direction other than +right, including one set
            // elsewhere, becomes +right.
            if (generator.moveDirection == generator.transform.right)
            {
                generator.moveDirection = -generator.transform.right;
            }
            else
            {
                generator.moveDirection = generator.transform.right;
            }
        }
    }
}
