/// <summary>
/// An object the player's tool can hit.
/// </summary>
public interface IHittable
{
    void GetHit(Item hitBy = null, bool strongAttack = false);
}
