/*
 * After save data is applied, moves each listed transform to the x of its node position when the
 * named quest node is in the required state. y and z stay as they are.
 */
using System.Collections.Generic;
using PixelCrushers.QuestMachine;
using UnityEngine;

public class SetPositionBasedOnQuestState : MonoBehaviour
{
    [SerializeField] private bool testScene;
    [SerializeField] private List<ObjectQuestPosLink> objectsToSet;

    public void OnEnable()
    {
        // Removing the handler before adding it keeps a re-enabled object from subscribing twice.
        PixelCrushers.SaveSystem.saveDataApplied -= SetObjects;
        PixelCrushers.SaveSystem.saveDataApplied += SetObjects;

        // testScene is cleared in the editor, so the immediate pass, which does not wait for save
        // data, runs only in a player build.
        if (testScene && Application.isEditor)
        {
            testScene = false;
        }

        if (testScene)
        {
            SetObjects();
        }
    }
    public void OnDestroy()
    {
        PixelCrushers.SaveSystem.saveDataApplied -= SetObjects;
    }

    private void SetObjects()
    {
        foreach (ObjectQuestPosLink objectToSet in objectsToSet)
        {
            if (QuestMachine.GetQuestNodeState(objectToSet.quest, objectToSet.questNode) ==
                objectToSet.stateRequired)
            {
                objectToSet.gameObject.position = new Vector3(objectToSet.positionAtNode.position.x,
                    objectToSet.gameObject.position.y, objectToSet.gameObject.position.z);
            }
        }
    }
}

[System.Serializable]
public class ObjectQuestPosLink
{
    public Transform gameObject;
    public Transform positionAtNode;
    [Space]
    public string quest;
    public string questNode;
    public QuestNodeState stateRequired;
}
