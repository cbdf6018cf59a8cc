/*
 * Deactivates this object once its parent, or itself when useParent is off, becomes the last
 * sibling under its own parent.
 */
using UnityEngine;

public class HideIfLastChild : MonoBehaviour
{
    [SerializeField] private bool useParent = true;

    private void LateUpdate()
    {
        Transform target = useParent ? transform.parent : transform;

        if (target.GetSiblingIndex() == target.parent.childCount - 1)
        {
            gameObject.SetActive(false);
        }
    }
}
