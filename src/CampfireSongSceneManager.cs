/*
 * Lights the campfire and updates the music as the listed instruments get repaired.
 * CheckInstruments runs after save data is applied and on every "Repaired" message. It sets one
 * music parameter per instrument, and it calls ActivateFire only when every instrument reports
 * WORKING. OnMessage then plays a quest-done sound whenever activatedFire is set.
 */
using FMOD;
using FMODUnity;
using PixelCrushers;
using UnityEngine;
using Debug = FMOD.Debug;

public class CampfireSongSceneManager : MonoBehaviour, IMessageHandler
{
    [SerializeField] private MusicAndAmbiancePlayer musicPlayer;
    [SerializeField] private GameObject dancingSpot;
    [SerializeField] private Animator campfire;
    [SerializeField] private RepairableObject[] instrumentsToRepair;

    private bool activatedFire;

    private void OnEnable()
    {
        activatedFire = false;

        SaveSystem.saveDataApplied += CheckInstruments;
        
        MessageSystem.AddListener(this, "Repaired", string.Empty);
    }

    private void OnDisable()
    {
        SaveSystem.saveDataApplied -= CheckInstruments;
        
        MessageSystem.RemoveListener(this);
    }

    private void CheckInstruments()
    {
        // Starts true, so an empty instrument array lights the fire on the first check.
        bool fireCanLight = true;
        
        foreach (var instrument in instrumentsToRepair)
        {
            bool instrumentWorks = instrument.GetStatus() == IRepairable.RepairStatus.WORKING;
            
            if (!instrumentWorks)
            {
                fireCanLight = false;
            }
            
            // The parameter name is "Repaired" plus the object's name. For example, a working
            // object named Drum sets "RepairedDrum" to 1, and a broken one sets it to 0.
            musicPlayer.Music.setParameterByName("Repaired" + instrument.gameObject.name, instrumentWorks ? 1 : 0);
        }

        if (fireCanLight)
        {
            ActivateFire();
        }
    }

    private void ActivateFire()
    {
        activatedFire = true;
        dancingSpot.SetActive(true);
        //This animation already shows the particles
        campfire.Play("Campfire_Lit");
    }

    public void OnMessage(MessageArgs messageArgs)
    {
        CheckInstruments();

        if (activatedFire)
        {
            RuntimeManager.PlayOneShot("event:/UI/Misc/Quest Done Campfire");
        }
    }
}
