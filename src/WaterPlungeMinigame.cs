/*
 * Breath-holding challenge started from dialogue: a Lua function fades the screen, places the
 * player in the water, counts down and starts timing. Air drains at a rate that rises from a
 * minimum to a maximum over time, while taps refill it, and a post-processing volume fades toward
 * full weight. When the air runs out, the player is restored and the run ends. The time held is
 * rounded, stored as a record if it is higher, and compared with a per-tier target. Outcomes and a
 * reward counter are kept in Dialogue System variables, which WaterPlungeReward also reads.
 */
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using TMPro;

public class WaterPlungeMinigame : Minigame
{
    [Header("Water Plunge")]
    [SerializeField] private Image airBarFill;                  /**< Air bar fill*/
    [SerializeField] private TextMeshProUGUI countdownText;     /**< Countdown before starting */

    [Space]
    [SerializeField] private float airUpBump;                       /**< Amount filled on each tap */
    [SerializeField] private float airUpAnimationTime;              /**< Amount of time for each tap fill animation*/

    [Space]
    [SerializeField] private float minAirLostSpeed;                 /**< Air lost on each frame */
    [SerializeField] private float maxAirLostSpeed;
    [SerializeField] private float timeMinToMax;
    [SerializeField] private float timeToFullFreeze;
    [Space]
    [SerializeField] private float[] timeToBeat;                    /**< Time to beat to get the resource */
    [SerializeField] private int[] lowTierResourceRange;            /**< Range for min and max for number of resource to give */
    [SerializeField] private int[] highTierResourceRange;           /**< Range for min and max for number of resource to give after 5 boss fights */
    [SerializeField] private Item[] possibleResources;        /**< Possible resources to get */
    [SerializeField, Range(0f, 1f)] private float energyPercentToRecover;  /**< Percent of max energy to recover after failing*/

    [Space]
    [SerializeField] private AnimationClip inWaterIdle;             /**< Animation for idle in water */
    [SerializeField] private NPCMovementController judge;
    [SerializeField] private CharacterController2D.DirectionFacing shouldFace;

    private float airLostSpeed;
    private Vector3 oldPlayerPosition;
    private Sequence fillAir;                                       /**< Animation for air fill */
    private Sequence difficultyIncreaseOvertime;                    /**< Minigame gets harder as time goes on */
    private Sequence freezeOvertime;                                /**< How long to fully freeze more player */

    private Volume ppVolume;
    private float secondsUnderWater;

    protected override void OnEnable()
    {
        base.OnEnable();
        ppVolume = GetComponent<Volume>();

        // Both functions are exposed to dialogue Lua under these names and unregistered in
        // OnDisable, so they exist only while the component is enabled.
        Lua.RegisterFunction("WaterPlungeMinigame", this, SymbolExtensions.GetMethodInfo(() => PutPlayerInWater()));
        Lua.RegisterFunction(nameof(WaterPlungeReward), this, SymbolExtensions.GetMethodInfo(() => WaterPlungeReward()));
    }
    public void OnDisable()
    {
        Lua.UnregisterFunction("WaterPlungeMinigame");
        Lua.UnregisterFunction(nameof(WaterPlungeReward));
    }

    private void PutPlayerInWater() //Triggered via Lua call
    {
        StartCoroutine(StartPlunge());
    }

    private void WaterPlungeReward()
    {
        // EndMinigame raises this counter on each success; above 5, the high tier range is used.
        int bossCount = DialogueLua.GetVariable("BoulderRewardCount").asInt;

        // Random.Range with ints excludes its maximum, so the +1 makes both ends inclusive: a
        // range of 2 and 4 yields 2, 3 or 4.
        int resourceCount = bossCount > 5? Random.Range(highTierResourceRange[0], highTierResourceRange[1] + 1): Random.Range(lowTierResourceRange[0], lowTierResourceRange[1] + 1);
        // Each listed resource is equally likely.
        Item offering = possibleResources[Random.Range(0, possibleResources.Length)];

        GameManager.Instance.PlayerInventory.AddItemToPlayerInventory(offering, resourceCount);
    }

    private void Update()
    {
        if (InProgress)
        {
            // Air drains only while no refill tween runs; FillAir's OnComplete nulls fillAir so
            // that draining resumes.
            if (fillAir == null)
            {
                LoseAir(airLostSpeed);
            }

            // The timer is reset in StartMinigame and displayed with two decimals.
            secondsUnderWater += Time.deltaTime;
            countdownText.text = secondsUnderWater.ToString("F2");
        }
    }

    public override void PrepareForStart()
    {
        // Shows 3 before the countdown loop begins, so a number is already visible when the screen
        // fades in.
        countdownText.text = 3.ToString();

        base.PrepareForStart();
        // Saved before SetPlayerPosition moves the player, so GetOutOfWater can return them to the
        // same spot.
        oldPlayerPosition = PlayerController.Instance.transform.position;
        PlayerController.Instance.DisableVerticalGravity();
        SetPlayerPosition(PlayerController.Instance.transform);
        // Swaps the idle clip for the in-water one; GetOutOfWater clears this override.
        PlayerController.Instance.OverrideAnimator["Idle"] = inWaterIdle;
        if (judge != null)
        {
            judge.FaceDirection(shouldFace.ToString());
        }
    }

    public override void StartMinigame()
    {
        base.StartMinigame();
        PlayerController.Instance.Animator.SetBool("PlungeUnderWater", true);

        secondsUnderWater = 0;
        airLostSpeed = minAirLostSpeed;

        difficultyIncreaseOvertime?.Kill();
        difficultyIncreaseOvertime = DOTween.Sequence();
        // The tween raises airLostSpeed from the minimum to the maximum over timeMinToMax seconds,
        // and EndMinigame kills it.
        difficultyIncreaseOvertime.Append(DOTween.To(() => airLostSpeed, x => airLostSpeed = x, maxAirLostSpeed, timeMinToMax));

        if (ppVolume != null)
        {
            freezeOvertime?.Kill();
            freezeOvertime = DOTween.Sequence();
            // The volume weight rises from its current value to 1 over timeToFullFreeze seconds;
            // GetOutOfWater resets it to 0.
            freezeOvertime.Append(DOTween.To(() => ppVolume.weight, x => ppVolume.weight = x, 1f, timeToFullFreeze));
        }
    }

    public override void PlayerAction() //Triggered via player action
    {
        base.PlayerAction();
        FillAir();
    }

    private System.Collections.IEnumerator StartPlunge()
    {
        // The player is repositioned while the screen is black. The sequence waits 0.75 s to black
        // and 0.75 s after the fade in, then counts three one-second steps, so timing starts after
        // about 4.5 s.
        CameraManager.Instance.FadeBlack(true, 0.5f, false);
        yield return new WaitForSeconds(0.75f);
        PrepareForStart();
        CameraManager.Instance.FadeBlack(false, 0.5f, false);

        yield return new WaitForSeconds(0.75f);
        for (int i = 3; i > 0; i--)
        {
            countdownText.text = i.ToString();
            yield return new WaitForSeconds(1f);
        }

        StartMinigame();
    }

    private void FillAir()
    {
        // A tap during a refill completes the previous one first, so taps add up from the target
        // already reached.
        fillAir?.Kill(true);
        fillAir = DOTween.Sequence();
        float result = Mathf.Clamp(airBarFill.fillAmount + airUpBump, 0f, 1f);
        fillAir.Append(airBarFill.DOFillAmount(result, airUpAnimationTime));
        fillAir.OnComplete(() => { fillAir = null; });
    }

    private void LoseAir(float speed)
    {
        float result;
        // Image.fillAmount clamps to 0 to 1, so a drain past zero lands on 0, and the next frame
        // ends the run here.
        if (airBarFill.fillAmount <= 0)
        {
            result = 0f;
            // This coroutine starts only once, because GetOutOfWater clears inProgress at once and
            // Update then stops calling LoseAir.
            StartCoroutine(GetOutOfWater());
        }
        else result = airBarFill.fillAmount - speed * Time.deltaTime;
        airBarFill.fillAmount = result;
    }

    public override void EndMinigame()
    {
        float waterPlungePR = DialogueLua.GetVariable("WaterPlungePR").asFloat;
        // Rounds to hundredths, so 12.347 becomes 12.35, before comparing with the stored record
        // and the target.
        secondsUnderWater = Mathf.Round(secondsUnderWater * 100.0f) / 100.0f;
        if (waterPlungePR < secondsUnderWater) { DialogueLua.SetVariable("WaterPlungePR", secondsUnderWater); }

        int bossCount = DialogueLua.GetVariable("BoulderRewardCount").asInt;
        // The counter picks the target, with counts above 4 reusing the last entry, and the target
        // is clamped to 10 to 27.5 s; a count of 7 with a 30 s entry needs 27.5 s.
        float timeToBeatClamped = Mathf.Clamp(timeToBeat[Mathf.Clamp(bossCount, 0, 4)], 10, 27.5f);
        bool minigameSuccess = secondsUnderWater >= timeToBeatClamped;

        // Dialogue reads the outcome from this variable. Success also raises the counter, so the
        // next run uses the next target and, past 5, the high reward tier.
        DialogueLua.SetVariable("LastLuaMinigameSuccess", minigameSuccess);
        if (minigameSuccess)
        {
            DialogueLua.SetVariable("BoulderRewardCount", bossCount + 1);
        }

        difficultyIncreaseOvertime?.Kill();
        fillAir?.Kill(true);
        if (minigameCamera != null)
        {
            CameraManager.Instance.LookAtCamera(CameraManager.Instance.LastCameraUsed);
        }
        PlayerController.Instance.MinigameController.CurrentMinigame = null;
        GameManager.Instance.InputHandler.SwitchCurrentActionMap("Player");
        PlayerController.Instance.ReactivateVerticalGravity();
        // Energy is restored on every run, whether or not it succeeds; 25% of 100 max energy gives
        // 25.
        GameManager.Instance.PlayerStats.RecoverEnergy(GameManager.Instance.PlayerStats.Energy.MaxEnergy * energyPercentToRecover);
        // Tells the Dialogue System sequencer that the plunge has finished.
        Sequencer.Message("Finished Water Plunge");
    }
    private System.Collections.IEnumerator GetOutOfWater()
    {
        // Cleared first so that Update stops draining air and advancing the timer during the exit.
        inProgress = false;
        PlayerController.Instance.Animator.SetBool("PlungeUnderWater", false);
        yield return new WaitForSeconds(1.25f);
        CameraManager.Instance.FadeBlack(true, 0.5f, false);
        yield return new WaitForSeconds(0.75f);
        // The position is restored while the screen is black.
        PlayerController.Instance.transform.position = oldPlayerPosition;
        CameraManager.Instance.FadeBlack(false, 0.5f, false);
        PlayerController.Instance.OverrideAnimator["Idle"] = null;
        if (ppVolume != null) 
        { 
            freezeOvertime?.Kill();
            ppVolume.weight = 0; 
        }
        // The air bar is refilled and the UI hidden, so the next plunge starts with a full bar.
        airBarFill.fillAmount = 1;
        minigameUI.SetActive(false);
        yield return new WaitForSeconds(0.75f);
        EndMinigame();
    }
}
