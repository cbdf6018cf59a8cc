/// <summary>
/// How a Lock opens. Saved as its int value: keep the order.
/// </summary>
public enum LockType
{
    NONE,
    CODE,
    KEY
}
