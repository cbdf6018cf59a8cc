using UnityEngine;


public class Bird : MonoBehaviour
{
    /// <summary>
    /// x is horizontal speed, y vertical; a random offset within ±0.5 is added to y.
    /// </summary>
    [Tooltip("The speed at which the birds fly. Technically, the bird should have a higher speed if he flies away (i.e: InSky == false)")]
    [SerializeField] private Vector2 speed;
    
    [Tooltip("Bird is always afraid of the player, but do you want him to be afraid of NPCs as well?")]
    [SerializeField] private bool afraidOfNPC;
    
    [Tooltip("Is it a bird that should fly around in the sky. If true, set the direction in the enum right after.")]
    [SerializeField] private bool InSky;
    
    [Tooltip("Whether the bird is flying straight or not")]
    [SerializeField] private bool horizontalFlight;
    
    // only used for the bird(s) that will fly around the whole scene, to know
    // whether they reached a boundary and should change directions.
    [SerializeField] private Transform leftBoundary;
    [SerializeField] private Transform rightBoundary;
    
    // set the interval at which the Guinea Fowls peck at food
    [Space]
    [SerializeField] private float[] peckInterval;

    private bool flyingAway;
    private Vector3 lastPosition;
    private Quaternion lastRotation;
    
    private Animator animator;
    private Vector2 velocity;
    private float timeUntilNextPeck;
    
    private void OnEnable()
    {
        animator = GetComponent<Animator>();
        // Sky birds start moving at once; ground birds stand still until startled.
        velocity = InSky ? speed + new Vector2(0, Random.Range(-0.5f, 0.5f)) : Vector2.zero;
    }
    private void LateUpdate()
    {
        // Grounded birds that are not fleeing are held still and peck every peckInterval[0]–[1]
        // seconds.
        if (!InSky && !flyingAway)
        {
            velocity = Vector2.zero;
    
            // checking if Guinea Fowls should peck here
            if (Time.time >= timeUntilNextPeck)
            {
                timeUntilNextPeck = Time.time + Random.Range(peckInterval[0], peckInterval[1]);
                animator.SetTrigger("Peck");
            }
        }
    
        Fly();
        CheckOutOfView();
    }
    
    private void OnTriggerEnter2D(Collider2D col)
    {
        // The player always startles it; other non-bird colliders only when afraidOfNPC is set.
        if (col.CompareTag("Player") || (afraidOfNPC && !col.CompareTag("Bird")))
        {
            flyingAway = true;
            velocity = speed + new Vector2(0, Random.Range(-0.5f, 0.5f));
        }
    }
    
    private void Fly()
    {
        var flyingBoolean = velocity != Vector2.zero;
        animator.SetBool("IsMoving", flyingBoolean);
        // Yaw above 90 means the sprite faces left, so movement is mirrored; y is mirrored too.
        var direction = transform.eulerAngles.y > 90 ? -1 : 1;
        
        var newX = transform.position.x + (velocity.x * Time.deltaTime * direction);
        var newY = transform.position.y + (velocity.y * Time.deltaTime * direction);
        
        transform.position = new Vector3(newX, horizontalFlight ? transform.position.y : newY, transform.position.z);
    }
    
    private void CheckOutOfView()
    {
        // checking whether the bird reached the left boundary and is flying left
        if (transform.position.x < leftBoundary.transform.position.x && transform.eulerAngles.y > 90)
        {
            ChangeDirection(false);
            return;
        }
    
        // checking whether the bird reached the right boundary and is flying right
        if (transform.position.x > rightBoundary.transform.position.x && transform.eulerAngles.y < 90)
        {
            ChangeDirection(true);
        }
    }
    
    private void ChangeDirection(bool toTheLeft)
    {
        transform.eulerAngles = new Vector3(0f, toTheLeft ? 180 : 0, 0f);
        velocity = speed;

        // A fleeing bird is removed once it leaves the area instead of turning back.
        if (flyingAway) Destroy(gameObject);
    }
}
