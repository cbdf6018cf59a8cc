/*
 * Each frame, and also in the editor, passes one time value in the 0 to 1 range to every child
 * DayNightInterface. When this object is enabled, each child is first asked to fetch its own
 * components.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DayNightManager : MonoBehaviour
{
    [Range(0,1)]
    public float time;

    public DayNightInterface[] setters;

    private void OnEnable()
    {
        GetSetters();
    }

    private void GetSetters()
    {
        setters = GetComponentsInChildren<DayNightInterface>();
        foreach (DayNightInterface setter in setters)
        {
            setter.GetComponent();
        }
    }

    // Update is called once per frame
    void Update()
    {

        if(setters.Length != 0)
        {
            foreach (DayNightInterface setter in setters)
            {
                setter.SetParameter(time);
            }
        }
    }
}
