/*
 * Ambient walker. StartMovement sets the sprite order, the animator controller, the horizontal
 * bounds and a random speed between 1.25 and 1.75. FixedUpdate then alternates between waiting a
 * random 4 to 12 seconds and walking to a random x between the bounds. StartMovement must run
 * before FixedUpdate, which uses the animator it assigns. The animator's IsMoving flag mirrors
 * whether the agent is walking.
 */
using UnityEngine;

public class SimpleAgent : MonoBehaviour
{
    private Animator animator;
    private SpriteRenderer spriteRenderer;

    private float nextXPos;
    private float maxLeftPos;
    private float maxRightPos;
    private float speed;
    private float timeBeforeNextPos;
    private bool atPosition;
    
    public void StartMovement(RuntimeAnimatorController animatorOverride, int correctSortingOrder, float leftLimit, float rightLimit)
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        spriteRenderer.sortingOrder = correctSortingOrder;
       
        
        animator = GetComponent<Animator>();
        animator.runtimeAnimatorController = animatorOverride;

        maxLeftPos = leftLimit;
        maxRightPos = rightLimit;

        atPosition = true;
        
        speed = Random.Range(1.25f, 1.75f);
        timeBeforeNextPos = Random.Range(4f, 12f);
        nextXPos = Random.Range(maxLeftPos, maxRightPos);
    }
    
    private void FixedUpdate()
    {
        if (atPosition)
        {
            timeBeforeNextPos -= Time.fixedDeltaTime;
            // When the countdown runs out the agent starts walking; the next target x was already
            // chosen.
            if (timeBeforeNextPos <= 0)
                atPosition = false;
        }
        else
            atPosition = MoveTowardsEndPoint();
        
        animator.SetBool("IsMoving", !atPosition);
    }

    private bool MoveTowardsEndPoint()
    {
        // Being within 0.1 on x counts as arrived, and the next target and wait time are picked
        // right away.
        if (Mathf.Abs(transform.position.x - nextXPos) < 0.1f)
        {
            nextXPos = Random.Range(maxLeftPos, maxRightPos);
            timeBeforeNextPos = Random.Range(4f, 12f);
            return true;
        }
            
        float moveXIncr = nextXPos < transform.position.x ? -1 : 1;
        // Turns the agent 180 degrees on y when it moves toward lower x.
        transform.eulerAngles = new Vector3(0, moveXIncr < 0 ? 180 : 0, 0);
        // y and z are forced to 0 on every step. Example: speed 1.5 with a 0.02 fixed step moves
        // 0.03 per tick.
        transform.position = new Vector3(transform.position.x + moveXIncr * speed * Time.fixedDeltaTime, 0f, 0f);
        return false;
    }
}
