/*
 * Each frame, tests every active RecycleCar position against this box's bounds. It calls the sea
 * manager's throw once when a car enters, and a car must leave before it can trigger again. Two
 * sets track last frame's cars and this frame's cars.
 */
using System.Collections.Generic;
using UnityEngine;

public class ThrowTrashBag : MonoBehaviour
{
    BoxCollider2D boxCollider2D;
    [SerializeField] private SeaManager seaManager;
    private HashSet<RecycleCar> carsInside = new HashSet<RecycleCar>();
    private HashSet<RecycleCar> stillInside = new HashSet<RecycleCar>();
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        boxCollider2D = GetComponent<BoxCollider2D>();
    }

    // Update is called once per frame
    void Update()
    {
        CheckCars();
    }

    void CheckCars()
    {
        Bounds b = boxCollider2D.bounds;
        stillInside.Clear();
        foreach (RecycleCar car in RecycleCar.Active)
        {
            if (car == null) continue;
            var go = car.gameObject;
            if (go == null) continue;
            if (!b.Contains(go.transform.position)) continue;

            stillInside.Add(car);
            // Only cars absent from last frame's set count as new arrivals.
            if (!carsInside.Contains(car)) CarTouched(go);
        }
        // Swapping reuses both sets without allocating, and the old set is cleared at the start of
        // the next check.
        var swap = carsInside;
        carsInside = stillInside;
        stillInside = swap;
    }

    void CarTouched(GameObject car)
    {
        seaManager.CarThrow(car);
    }
}
