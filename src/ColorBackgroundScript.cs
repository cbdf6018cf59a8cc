using UnityEngine;

public class ColorBackgroundScript : MonoBehaviour
{
    public DayNightManager dayNightManager;

    public Gradient colorGradient;
    public float timeOfDay;
    public Color colorToUseInMaterial;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        //For whatever reason, the script does not work if I do not set the 
        //time to the same variable as inside the day - night manager
        timeOfDay = dayNightManager.time;
        colorToUseInMaterial = colorGradient.Evaluate(timeOfDay);
        // All three background layers share one blend colour.
        materialClose.SetColor("_Blend_Color", colorToUseInMaterial);
        materialHalf.SetColor("_Blend_Color", colorToUseInMaterial);
        materialFull.SetColor("_Blend_Color", colorToUseInMaterial);
    }

    public Material materialClose;
    public Material materialHalf;
    public Material materialFull;
}
