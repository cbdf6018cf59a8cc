/*
 * Gives an AI character a vision cone. Each LateUpdate it places itself beside the linked sprite,
 * mirroring the horizontal offset when the sprite is turned around. It then rebuilds a fan-shaped
 * mesh whose rays stop at blocking colliders and tests whether the player can be seen. A positive
 * test, while the shared static CaughtPlayer flag is still false, runs TriggerCatch: that sets the
 * flag, then either freezes patrol agents and starts a dialogue coroutine or hands off to the
 * agent's own TalkToPlayer. Start must run first, since it creates the mesh and caches the agent
 * and renderer that LateUpdate reads.
 */
using FMODUnity;
using PixelCrushers.DialogueSystem;
using System.Collections;
using UnityEngine;

public class FieldOfView : MonoBehaviour
{
    public delegate void CatchPlayer();
    /// <summary>
    /// Static, so subscribers hear catches from any instance; it is raised only through
    /// FOVCatchPlayer, not by TriggerCatch.
    /// </summary>
    public static event CatchPlayer OnCaughtPlayer;
    public static void FOVCatchPlayer() { OnCaughtPlayer?.Invoke(); }

    /// <summary>
    /// Horizontal threshold for sensing the player without sight; a value of 0 or less turns
    /// sensing off (see CheckForPlayer).
    /// </summary>
    [SerializeField] private float hardDiscoverDistance = -1;
    /// <summary>
    /// Largest vertical gap allowed between the player's bottom raycast origin and this object
    /// before the player is ignored.
    /// </summary>
    [SerializeField] private float yViewCheck = 1;
    [SerializeField] private float fov = 45;
    /// <summary>
    /// Number of mesh triangles; rayCount + 1 rays are cast, one at each edge of every triangle.
    /// </summary>
    [SerializeField] private int rayCount = 10;
    [SerializeField] private float viewDistance = 2;
    [SerializeField] private SpriteRenderer linkedCharacter;

    [Space]
    [SerializeField] private Vector3 offset;
    /// <summary>
    /// Cone start angle in degrees for the sprite's default facing; the cone then sweeps fov
    /// degrees clockwise from it.
    /// </summary>
    [SerializeField] private float startingAngle;
    /// <summary>
    /// Start angle used instead when the sprite's y rotation is above 90 degrees.
    /// </summary>
    [SerializeField] private float rotatedStartingAngle;
    [SerializeField] private LayerMask blockingLayers;
    /// <summary>
    /// Picked each frame from the two angles above; SetMesh and CheckForPlayer both read it, so it
    /// must be set before either runs.
    /// </summary>
    [SerializeField] private float realStartingAngle = 0;

    private Mesh mesh;

    [Space]
    [SerializeField] private EventReference OnDetectedSFX;

    /// <summary>
    /// Shared by every instance: once one cone catches the player, no cone triggers again until
    /// something outside this class resets it.
    /// </summary>
    public static bool CaughtPlayer;
    private AIAgent agent;
    private MeshRenderer meshRenderer;

    void Start()
    {
        mesh = new Mesh();
        // Taken from the linked sprite's object; LateUpdate reads it every frame, so that object
        // needs an AIAgent.
        agent = linkedCharacter.GetComponent<AIAgent>();
        GetComponent<MeshFilter>().mesh = mesh;
        meshRenderer = GetComponent<MeshRenderer>();
        meshRenderer.sortingLayerName = linkedCharacter.sortingLayerName;
        // One sorting step behind the character, so the cone draws under its sprite.
        meshRenderer.sortingOrder = linkedCharacter.sortingOrder - 1;
    }

    void LateUpdate()
    {
        // A sleeping or blind agent hides its cone and, through the return below, also stops
        // detecting.
        meshRenderer.enabled = !agent.IsSleeping && !agent.IsBlind;

        if (!meshRenderer.enabled || !linkedCharacter.enabled)
            return;

        // eulerAngles.y lies in [0, 360), so a sprite turned to 180 counts as rotated; the x
        // offset is then subtracted to keep the cone on the facing side.
        bool rotated = Mathf.Abs(linkedCharacter.transform.eulerAngles.y) > 90;
        transform.position = new Vector3(
            rotated ? linkedCharacter.transform.position.x - offset.x : linkedCharacter.transform.position.x + offset.x,
            linkedCharacter.transform.position.y + offset.y, 0);

        realStartingAngle = rotated ? rotatedStartingAngle : startingAngle;

        SetMesh();

        // The mesh is rebuilt before the check so both use this frame's position and start angle.
        if (CheckForPlayer() && !CaughtPlayer)
            TriggerCatch();
    }

    /// <summary>
    /// Builds the cone in local space: vertex 0 is the origin and vertices 1..rayCount+1 are ray
    /// endpoints, each cut short at the first blocking hit. With fov 45 and rayCount 10, rays run
    /// at start, start-4.5, ... start-45 degrees, giving 12 vertices and 10 triangles of the form
    /// (0, k-1, k).
    /// </summary>
    void SetMesh()
    {
        float angle = realStartingAngle;
        float angleIncrease = fov / rayCount;

        Vector3[] vertices = new Vector3[rayCount + 1 + 1];
        Vector2[] uv = new Vector2[vertices.Length];
        int[] triangles = new int[rayCount * 3];

        vertices[0] = Vector3.zero;

        int vertexIndex = 1;
        int triangleIndex = 0;

        Debug.DrawRay(transform.position, GetVectorFromAngle(angle), Color.yellow);

        for (int i = 0; i <= rayCount; i++)
        {
            Vector3 vertex;
            Vector3 direction = GetVectorFromAngle(angle);
            RaycastHit2D hit = Physics2D.Raycast(transform.position, direction, viewDistance, blockingLayers);

            vertex = hit ? direction * hit.distance : direction * viewDistance;

            vertices[vertexIndex] = vertex;

            // The first ray has no previous endpoint, so triangles begin with the second ray.
            if (i > 0)
            {
                triangles[triangleIndex] = 0;
                triangles[triangleIndex + 1] = vertexIndex - 1;
                triangles[triangleIndex + 2] = vertexIndex;

                triangleIndex += 3;
            }
            vertexIndex++;
            angle -= angleIncrease;
        }

        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles;
    }

    /// <summary>
    /// Converts degrees to a unit vector in the XY plane: 0 points along +x and 90 along +y.
    /// </summary>
    public static Vector3 GetVectorFromAngle(float angle)
    {
        //Angle to radians
        float angleRad = angle * (Mathf.PI / 180);
        return new Vector3(Mathf.Cos(angleRad), Mathf.Sin(angleRad));
    }

    /// <summary>
    /// Returns degrees in (0, 360]: (0,-1) gives 270, and (1,0) gives 360 rather than 0, because
    /// any result at or below zero gets a full turn added.
    /// </summary>
    public static float GetAngleFromVector(Vector3 dir)
    {
        dir = dir.normalized;
        float n = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

        if (n <= 0) n += 360;

        return n;
    }

    /// <summary>
    /// Sets the shared flag first so later frames skip this, and closes an open item selector. An
    /// agent that is missing or exactly a PatrolAgent (subclasses fail the type test) starts the
    /// dialogue, stops and blocks every PatrolAgent among the character's siblings, costs 10 energy
    /// and plays the sound. Any other agent talks to the player instead and plays the sound unless
    /// it is exactly a MonsterCaveAgent.
    /// </summary>
    private void TriggerCatch()
    {
        CaughtPlayer = true;
        if (UIManager.Instance.State == UIManager.UIState.SELECTINGITEM)
            UIManager.Instance.CurrentItemSelector.Close();

        AIAgent agentScript = linkedCharacter.GetComponent<AIAgent>();
        if (agentScript == null || agentScript.GetType() == typeof(PatrolAgent))
        {
            StartCoroutine(TriggerDialogue());
            foreach (Transform sibling in linkedCharacter.transform.parent)
            {
                PatrolAgent script = sibling.GetComponent<PatrolAgent>();
                if (script == null)
                    continue;

                script.NPCController.StopMovement();
                script.NPCController.SwitchCharacterControllerState(CharacterController2D.State.BLOCKED);
            }
            GameManager.Instance.PlayerStats.SpendEnergy(10, true);
            RuntimeManager.PlayOneShot(OnDetectedSFX);
            return;
        }

        agentScript.TalkToPlayer(1);

        if (agentScript == null || agentScript.GetType() != typeof(MonsterCaveAgent))
            RuntimeManager.PlayOneShot(OnDetectedSFX);
    }
    /// <summary>
    /// Locks input while the catch dialogue starts. An item in use is cancelled and the coroutine
    /// waits for the player to return to NORMAL, then OnUse is broadcast to the linked character
    /// and its children. Input comes back after 0.1 real seconds, which the time scale does not
    /// stretch.
    /// </summary>
    private IEnumerator TriggerDialogue()
    {
        GameManager.Instance.InputHandler.DeactivateInput();
        if (PlayerController.Instance.CharacterState == CharacterController2D.State.USING)
        {
            PlayerController.Instance.lastTargetInteracted.GetComponent<IUsable>().OnCancel();
            yield return new WaitUntil(() => PlayerController.Instance.CharacterState == CharacterController2D.State.NORMAL);
        }
        linkedCharacter.transform.BroadcastMessage("OnUse", linkedCharacter.transform, SendMessageOptions.DontRequireReceiver);
        yield return new WaitForSecondsRealtime(0.1f);
        GameManager.Instance.InputHandler.ActivateInput();
    }

    private bool CheckForPlayer()
    {
        // True when the Hiding Zone layer is not already in blockingLayers, because ORing in its
        // bit changes the mask only in that case.
        bool enteringStructure = blockingLayers != (blockingLayers | (1 << LayerMask.NameToLayer("Hiding Zone")));

        // A blocked player cannot be seen, unless the block comes only from an open item selector,
        // which TriggerCatch closes.
        if (PlayerController.Instance.CharacterState == CharacterController2D.State.BLOCKED &&
            UIManager.Instance.State != UIManager.UIState.SELECTINGITEM)
            return false;

        // Player climbing and not playing the right climbing state, player crouched, player sliding
        if (PlayerController.Instance.CharacterState == CharacterController2D.State.CLIMBING &&
            !PlayerController.Instance.Animator.GetCurrentAnimatorStateInfo(0).IsName("STEP UP") ||
            !enteringStructure && PlayerController.Instance.IsCrouched ||
            PlayerController.Instance.Animator.GetCurrentAnimatorStateInfo(0).IsName("SLIDE/LEAP"))
        {
            // Crouching hides the player only when blockingLayers already holds the Hiding Zone
            // layer.
            return false;
        }

        // Player too high/low
        if (Mathf.Abs(PlayerController.Instance.BottomRaycastOrigin.y - transform.position.y) > yViewCheck)
            return false;

        // Aimed at the middle of the player, while the height test above used the player's bottom.
        Vector3 dirToTarget = ((Vector3)PlayerController.Instance.MiddleRaycastOrigin - transform.position).normalized;

        // Seen inside the cone sweeping fov degrees clockwise from the start direction, or sensed
        // when the normalized horizontal direction is below hardDiscoverDistance; a value of 0 or
        // less disables sensing.
        if (Vector3.Angle(GetVectorFromAngle(realStartingAngle - fov / 2), dirToTarget) < fov / 2 || // Can see player
           (hardDiscoverDistance > 0 && Mathf.Abs(dirToTarget.x) < hardDiscoverDistance)) // Can sense player
        {
            // The player layer is added so the ray can stop on the player. A true result needs the
            // first hit to be tagged Player, so any blocking collider in between hides them.
            LayerMask mask = blockingLayers + LayerMask.GetMask("Player");
            RaycastHit2D hit = Physics2D.Raycast(transform.position, dirToTarget, viewDistance, mask);

            Debug.DrawRay(transform.position, dirToTarget * viewDistance, Color.cyan);

            if (hit && hit.collider.CompareTag("Player"))
            {
                return true;
            }
        }
        return false;
    }
}
