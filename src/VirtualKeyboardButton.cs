/*
 * Stores a key's command string and shows the atlas sprite named "Keyboard_" plus the lower-cased
 * command, so "A" and "a" share the sprite "Keyboard_a".
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;

public class VirtualKeyboardButton : MonoBehaviour
{
    public string LinkedCommand { get; private set; }

    [SerializeField] private Image commandImage;
    [SerializeField] private SpriteAtlas atlas;
    
    public void SetButton(string command, bool doubleSize = false)
    {
        LinkedCommand = command;

        string spriteName = "Keyboard_" + command.ToLower();
        commandImage.sprite = atlas.GetSprite(spriteName);
        
        // Doubles the current width each time it is called with doubleSize.
        if (doubleSize) commandImage.rectTransform.sizeDelta *= new Vector2(2, 1);
    }
}
