using System.Collections;
using UnityEngine;

public class TPGenerator : MonoBehaviour
{
    [SerializeField] private Vector3 tpTo;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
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
            // The whole root object is moved, not just the collider that entered.
            StartCoroutine(DelayTp(collision.transform.root.gameObject));
        }
    }

    IEnumerator DelayTp(GameObject generator)
    {
        // Waits for a later frame, so the move happens outside the physics callback.
        yield return new WaitForSeconds(0);
        // Keeps the generator's own y; only x and z come from tpTo.
        tpTo.y = generator.transform.position.y;
        generator.transform.position = tpTo;
    }
}
