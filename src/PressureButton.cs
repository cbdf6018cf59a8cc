/*
 * Pressure plate that tracks each PhysicsObject resting on it and stays pressed while at least one
 * remains. The Pressed setter swaps the sprite and plays the press or release sound only on a real
 * change. The trigger handlers raise the static OnButtonMoved in the same case, and gates use it
 * to recount their buttons.
 */
using PixelCrushers;
using PixelCrushers.QuestMachine;
using UnityEngine;
using FMODUnity;
using System.Collections.Generic;
using System;

public class PressureButton : MonoBehaviour
{
    public delegate void ButtonMoved();
    public static event ButtonMoved OnButtonMoved;

    [SerializeField]
    private EventReference OnPressedSFX;
    [SerializeField]
    private EventReference OnUnpressedSFX;
    
    private bool pressed;
    public bool Pressed
    {
        get => pressed;
        private set
        {
            bool prevState = pressed;
            pressed = value;

            

            // The sprite is set even when the state is unchanged; only the sounds wait for a
            // change.
            spriteRenderer.sprite = Pressed ? pressedPlate : unpressedPlate;
            if (prevState == pressed) return;
            if (Pressed && !OnPressedSFX.IsNull)
            {
                RuntimeManager.PlayOneShotAttached(OnPressedSFX, gameObject);
            }
            else if (!Pressed && !OnUnpressedSFX.IsNull)
            {
                RuntimeManager.PlayOneShotAttached(OnUnpressedSFX, gameObject);
            }
        }
    }
    
    /// <summary>
    /// Holds distinct weights on the plate, and their count decides whether the plate stays down.
    /// </summary>
    List<PhysicsObject> weights;
    
    [SerializeField]
    SpriteRenderer spriteRenderer;
    [SerializeField]
    Sprite pressedPlate;
    [SerializeField]
    Sprite unpressedPlate;

    private void Awake()
    {
        weights = new List<PhysicsObject>();
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        PhysicsObject weight = col.GetComponent<PhysicsObject>();
        if (weight != null)
        {
            weight.ButtonPressed = this;

            bool prevState = Pressed;
            // Entering always presses, but OnButtonMoved fires only on the change from up to down,
            // not for a second weight.
            Pressed = true;
            if (prevState != Pressed) // if it changed its state
            {
                OnButtonMoved?.Invoke();
            }

            if (!weights.Contains(weight))
            {
                weights.Add(weight);
            }
        }
    }

    private void OnTriggerExit2D(Collider2D col)
    {
        PhysicsObject weight = col.GetComponent<PhysicsObject>();
        if (weight != null && weights.Contains(weight))
        {
            weights.Remove(weight);
            weight.ButtonPressed = null;

            bool prevState = Pressed;
            // E.g. with two stones on the plate, the first leaving keeps it pressed and raises no
            // event; the second one raises it.
            Pressed = weights.Count > 0;
            if (prevState != Pressed) // if it changed its state
            {
                OnButtonMoved?.Invoke();
            }
        }
    }
}
