/*
 * Shows a slider's value in a sibling Text, either raw or mapped linearly onto Min..Max with an
 * integer count scaled by the surface controller's granularity. Start binds the slider, text and
 * controller by fixed child indices, then calls Check, which can be called again to refresh the
 * label.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SliderToText : MonoBehaviour 
{
    private SurfaceDefinitionController SurfaceDefinitionControllerScript;
    private Slider MySlider;
    private Text MyText;

    public bool Transform;

    public float Min;
    public float Max;

    // Start is called before the first frame update
    public void Start()
    {
        //Script binding
        SurfaceDefinitionControllerScript = GameObject.Find("MainCanvas").transform.GetChild(2).GetComponent<SurfaceDefinitionController>();

        // The slider must be child 2 and the label child 1 of this object.
        MySlider = transform.GetChild(2).GetComponent<Slider>();
        MyText = transform.GetChild(1).GetComponent<Text>();

        Check();
    }

    public void Check()
    {
        if (MySlider == null) return;
        string sliderText = string.Empty;
        int sliderInt = 0;
        if (Transform)
        {
            float tempSlider = MySlider.maxValue - MySlider.minValue;
            // With slider range 0..1, value 0.5, Min 0, Max 2 and granularity (2,2,2), Amount is 1
            // and the integer is 1 × 9 × 8 = 72, shown as "1.000 (72)"; the int cast drops any
            // fraction.
            float sliderPercent = (MySlider.value - MySlider.minValue) / tempSlider;
            float tempMinMax = Max - Min;
            float amountToAdd = sliderPercent * tempMinMax;
            float Amount = amountToAdd + Min;
            MnesicSurfaceContainer.Vector3Short granularity = SurfaceDefinitionControllerScript.GetGranularity();
            sliderInt = (int)(Amount * (9 * granularity.X * granularity.Y * granularity.Z));
            sliderText = Amount.ToString("0.000") + " (" + sliderInt + ")";
        }
        else
        {
            sliderText = MySlider.value.ToString("0.000");
        }
        MyText.text = sliderText;
    }
}
