/// <summary>
/// Which way a doorway leads; the name is also the animator's integer parameter.
/// </summary>
public enum EntryType
{
    Entrance,
    Exit,
    DOOR
}
