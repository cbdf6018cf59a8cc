/*
 * Chains small explosions. Trigger disables the collider, plays a random animation and an optional
 * camera impulse, then after 0.15 to 0.25 seconds triggers nearby explosions that share its
 * parent. Each explosion destroys itself when its animation finishes.
 */
using Cinemachine;
using Elendow.SpritedowAnimator;
using UnityEngine;

public class MiniExplosion : MonoBehaviour
{
    public SpriteAnimator animator;

    public bool Triggered { get; private set; }

    private Collider2D miniExplosionCollider;



    private void Awake()
    {
        miniExplosionCollider = GetComponent<Collider2D>();
        animator = GetComponent<SpriteAnimator>();
        animator.onFinish.AddListener(RemoveExplosion);
        Triggered = false;
    }


    public void Trigger()
    {        
        // Disabling the collider first keeps this explosion out of later overlap checks, so the
        // chain cannot trigger it twice and ends once its neighbours are used up.
        miniExplosionCollider.enabled = false;

        animator.PlayRandom();
        
        CinemachineImpulseSource impulse = GetComponentInParent<CinemachineImpulseSource>();
        if (impulse != null)
        {
            ImpulseOverride.GenerateImpulse(impulse, 1f);
        }

        Invoke(nameof(TriggerNext), Random.Range(0.15f, 0.25f));
    }


    private void RemoveExplosion()
    {
        animator.onFinish.RemoveAllListeners();
        Destroy(gameObject);
    }

    private void TriggerNext()
    {
        Triggered = true;

        Collider2D[] nearbyExplosions = Physics2D.OverlapCircleAll(transform.position, 0.4f, LayerMask.GetMask("Destructible Surface"));

        foreach (var explosion in nearbyExplosions)
        {
            // Only siblings under the same parent count, so separate clusters do not set each
            // other off.
            if (explosion.transform.parent != transform.parent) continue;

            MiniExplosion nextExplosion = explosion.GetComponent<MiniExplosion>();

            if (nextExplosion == null) continue;

            nextExplosion.Trigger();
        }
    }

}
