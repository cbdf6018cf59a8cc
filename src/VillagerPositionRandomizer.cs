/*
 * On start, collects every child villager, including inactive ones, and gives each a vertical
 * offset and a unique sorting order.
 */
using System.Collections.Generic;
using UnityEngine;

public class VillagerPositionRandomizer : MonoBehaviour
{
    [SerializeField] private NPCMovementController[] villagers = default;
    private List<int> sortingOrdersTaken;

    private void Start()
    {
        villagers = GetComponentsInChildren<NPCMovementController>(true);
        sortingOrdersTaken = new List<int>();
        for(int v = 0; v < villagers.Length; v++)
            RandomizeVillager(v);
    }

    private void RandomizeVillager(int index)
    {
        NPCMovementController villager = villagers[index];
        // The first half of the villagers (by integer division) get 4, and the rest get a value
        // from 5 to 10. For example, with 5 villagers, indexes 0-1 get 4 and indexes 2-4 get a
        // random value.
        int rand = index < villagers.Length / 2 ? 4 : Random.Range(5, 11);
        villager.transform.localPosition = new Vector3(villager.transform.localPosition.x, -rand / 32f, villager.transform.localPosition.z);
        int difference = rand * 5;
        villager.SpriteRenderer.sortingOrder = rand == 4 ? 40 : 100 + difference;
        // Incrementing until the order is free keeps orders unique. For example, two villagers
        // with 4 get 40 and 41.
        while(sortingOrdersTaken.Contains(villager.SpriteRenderer.sortingOrder))
            villager.SpriteRenderer.sortingOrder++;
        sortingOrdersTaken.Add(villager.SpriteRenderer.sortingOrder);
        villager.animatorControl.Set(villager);
        villager.changeSortingOrderDuringConversation = false;
    }
}
