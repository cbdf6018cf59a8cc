/*
 * Holds a connector line's fill image, which is set fully on or off.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BuildingsTreeConnector : MonoBehaviour
{
    public Image builtFill;

    public void SetConnector(bool built)
    {
        builtFill.fillAmount = built ? 1 : 0;
    }
}
