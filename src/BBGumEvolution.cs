/*
 * Moves this object onto the assigned item's position every frame, and leaves it in place while
 * item is null.
 */
using UnityEngine;

    public class BBGumEvolution : MonoBehaviour
    {
        public GameObject item;

        // Update is called once per frame
        private void Update()
        {
            FollowItem();
        }

        private void FollowItem()
        {
            if (item == null) return;
            transform.position = item.transform.position;
        }
    }
