/*
 * Spawns the spell effect as a child at the serialized local offset, with this object's local
 * rotation. It then hands the serialized event to the effect's TriggerEventOnRenderDisable as its
 * ActionToCall.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class SimpleSpellCaster : MonoBehaviour
{
    [SerializeField] private GameObject spellVFXPrefab = default;
    [SerializeField] private Vector3 offsetToCastFrom = default;
    [Space]
    [SerializeField] private UnityEvent actionToCallAfterSpell = default;
    public void CastSpell()
    {
        GameObject spell = Instantiate(spellVFXPrefab, transform);
        spell.transform.localRotation = transform.localRotation;
        spell.transform.localPosition = offsetToCastFrom;
        spell.GetComponent<TriggerEventOnRenderDisable>().ActionToCall = new Action(actionToCallAfterSpell.Invoke);
    }
}
