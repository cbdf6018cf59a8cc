/*
 * Bridge that shows as broken whenever a watched quest node is in the configured state. On enable,
 * it disables the polygon collider and plays Broken in that case, or enables the collider
 * otherwise. DeactivateComponent removes the collider and sends a Broke message named after the
 * object.
 */
using FMODUnity;
using PixelCrushers.QuestMachine;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using PixelCrushers;

public class DestroyableBridge : MonoBehaviour
{
    #region Animation
    [SerializeField] private Quest questToWatch = default;
    [SerializeField] private string questNodeIDToWatch = default;
    [SerializeField] private QuestNodeState nodeState = default;
    [Space]
    [SerializeField] private Animator bridgeAnimator = default;
    [SerializeField] private PolygonCollider2D polygonCollider2D = default;
    #endregion
    private void OnEnable()
    {
        CheckActivation();
    }

    public void CheckActivation()
    {
        bool causePlay = QuestMachine.GetQuestNodeState(questToWatch.id.value, questNodeIDToWatch) == nodeState;
        // Falls back to this object's own collider when none is assigned in the inspector.
        if (polygonCollider2D == null)
            polygonCollider2D = GetComponent<PolygonCollider2D>();
        polygonCollider2D.enabled = !causePlay;
        if (causePlay && bridgeAnimator != null)
            bridgeAnimator.Play("Broken");
    }

    #region Breaking
    public void DeactivateComponent()
    {
        polygonCollider2D.enabled = false;
        MessageSystem.SendMessage(this, "Broke", gameObject.name);
    }
    #endregion
}
