/*
 * Repeatedly triggers a camera impulse, plus an optional FMOD one-shot, every timeBetweenImpulse
 * seconds while the object is active. OnEnable starts the timing coroutine and OnDisable stops it.
 * A Lua condition checked in each LateUpdate can switch the object off, which ends the loop
 * through OnDisable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
using FMODUnity;
using PixelCrushers.DialogueSystem;

public class GenerateImpulseLoop : MonoBehaviour
{
    [SerializeField] private float timeBetweenImpulse = 2;
    [SerializeField] private CinemachineImpulseSource impulseSource;
    [SerializeField] private EventReference accompanyingSFX;
    [Space, TextArea, SerializeField] private string luaCondition;
    private Coroutine impulseGeneration;

    private void LateUpdate()
    {
        if (!string.IsNullOrEmpty(luaCondition))
        {
            // The condition is wrapped as a return expression. An empty condition skips the check
            // entirely.
            if (!Lua.Run("return (" + luaCondition + ")").asBool)
            {
                gameObject.SetActive(false);
            }
        }
    }

    private void OnEnable()
    {
        if(impulseGeneration != null)
        {
            StopCoroutine(impulseGeneration);
        }

        // Any earlier loop is stopped first, so only one runs at a time. The first impulse comes a
        // full interval after enabling.
        impulseGeneration = StartCoroutine(RepeatImpulse());
    }

    private void OnDisable()
    {
        if (impulseGeneration != null)
        {
            StopCoroutine(impulseGeneration);
            impulseGeneration = null;
        }
    }

    private IEnumerator RepeatImpulse()
    {
        while (true)
        {
            yield return new WaitForSeconds(timeBetweenImpulse);

            if (!accompanyingSFX.IsNull)
            {
                RuntimeManager.PlayOneShot(accompanyingSFX);
            }

            ImpulseOverride.GenerateImpulse(impulseSource, 1);
        }
         
    }
}
