/// <summary>
/// A setter that DayNightManager drives with the time of day.
/// </summary>
public interface DayNightInterface
{
    void GetComponent();
    void SetParameter(float time);
}
