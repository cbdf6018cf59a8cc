/*
 * Ends the running game process at once when quitting is confirmed outside the editor.
 */
using System.Diagnostics;
using UnityEngine;

public class ConfirmQuit : MonoBehaviour
{
   public void OnQuitConfirmed()
    {
        if(!Application.isEditor)
            Process.GetCurrentProcess().Kill();    
    }
}
