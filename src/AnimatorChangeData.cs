/*
 * Serializable record of which animator override index an object last used.
 */
using UnityEngine;

[System.Serializable]
public class AnimatorChangeData
{
    public int animatorIndex;
}
