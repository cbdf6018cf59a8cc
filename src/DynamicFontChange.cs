using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;

public class DynamicFontChange : MonoBehaviour
{

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
