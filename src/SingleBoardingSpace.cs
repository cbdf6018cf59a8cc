using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds at most one passenger: a new arrival replaces the first entry instead of being added.
/// </summary>
public class SingleBoardingSpace : BoardingSpace
{
    [SerializeField] GameObject SpecificObject;
    private void OnTriggerEnter2D(Collider2D collision)
    {
        // With SpecificObject set, any other collider is ignored.
        if(SpecificObject != null && collision.gameObject != SpecificObject) // If a specific object is set, only add that object.
        {
            return;
        }
        PhysicsObject obj = collision.GetComponent<PhysicsObject>();
        if (obj != null && !linkedObjects.Contains(obj))
        {
            // The player is refused unless allowPlayerLoading is set.
            if (!allowPlayerLoading && obj.CompareTag("Player"))
            {
                return;
            }
            
            if(linkedObjects.Count > 0) //If there already is an object in the boarding space, replace it, as there needs to be only one boarded passenger at a time.
                linkedObjects[0] = obj;
            else
            {
                linkedObjects.Add(obj);
            }
        }
    }
    private void OnTriggerExit2D(Collider2D collision)
    {
        PhysicsObject obj = collision.GetComponent<PhysicsObject>();
        if (obj != null && linkedObjects.Contains(obj))
        {
            // Once the only passenger leaves the space is empty, and the next arrival is added
            // fresh.
            linkedObjects.Remove(obj);
        }
    }
}
