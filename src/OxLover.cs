/*
 * Sneeze shows the sneeze effect; 0.15 seconds later the player is knocked down, the secret item
 * appears and the "SneezeDown" sequencer message is sent.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;

public class OxLover : MonoBehaviour
{
    [SerializeField] private GameObject sneezeFX, secretItem;
    [SerializeField] private Vector2 sneezeForce;

    public void Sneeze()
    {
        sneezeFX.SetActive(true);
        // Invoke finds the method by its name string, so renaming RevealSecretItem stops the
        // reveal.
        Invoke("RevealSecretItem", 0.15f);
    }

    void RevealSecretItem()
    {
        PlayerController.Instance.Animator.Play("KNOCKED DOWN");
        secretItem.SetActive(true);
        Sequencer.Message("SneezeDown");
    }
}
