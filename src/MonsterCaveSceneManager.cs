/*
 * On enable, picks the plain or the valley setup from the last biome the player stood in. It sets
 * which travel sign resets the camp on exit, offsets the entrance timeline for the plain side, and
 * points the camera manager at the matching virtual camera.
 */
using Cinemachine;
using Elendow.SpritedowAnimator;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

public class MonsterCaveSceneManager : MonoBehaviour
{
    [SerializeField] PlayableDirector entrance;
    [SerializeField] CinemachineVirtualCamera valleyCamera;
    [SerializeField] CinemachineVirtualCamera plainCamera;
    [SerializeField] TravelSign valleyTravelSign;
    [SerializeField] TravelSign plainTravelSign;
    [SerializeField] Vector3 entranceOffset;
    [SerializeField] Quaternion rotationOffset;

    private void OnEnable() 
    {
        bool setToPlain = MapManager.LastPlayerBiome == TileSettings.Biome.PLAIN;
        // Exactly one of the two signs resets the camp: the one on the side the player did not
        // arrive from.
        valleyTravelSign.ResetCampOnExit = setToPlain;
        plainTravelSign.ResetCampOnExit = !setToPlain;

        if (setToPlain)
        {
            // The offset is written only for the plain side; the valley side uses whatever values
            // the component already holds.
            ApplyRuntimeTrackOffset componenetToOffset = entrance.GetComponent<ApplyRuntimeTrackOffset>();
            componenetToOffset.newPosition = entranceOffset;
            componenetToOffset.newRotation = rotationOffset;
        }

        CinemachineVirtualCamera cameraToSwitch = setToPlain ? plainCamera : valleyCamera;
        CameraManager.Instance.LookAtCamera(cameraToSwitch);
    }
}
