/*
 * Component whose Start and Update methods are empty, so it adds no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;
using UnityEngine.InputSystem.Users;

public class ControlsRemap : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
        
    }
    
}
