/*
 * Keeps an input field's number between Min and Max, each bound inclusive or exclusive by its
 * flag. The text is parsed as a whole number or a float depending on IntegerNFloating. Afterwards
 * the object's EventTrigger callbacks run, so listeners see the corrected text.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputChecker : MonoBehaviour
{

    public float Max = 1.0f;
    public float Min;

    public bool IntegerNFloating;
    public bool MinEquals;
    public bool MaxEquals;

    private InputField MyField;

    public EventTrigger MyEvelts;

    void Start()
    {
        MyField = GetComponent<InputField>();
        // Replaces any EventTrigger set in the Inspector with the one on this object, which may be
        // null.
        MyEvelts = GetComponent<EventTrigger>();
    }

    /// <summary>
    /// Only the first failing bound is corrected, and an exclusive bound becomes a value one step
    /// inside it (1 for integers, 0.1 for floats). Example with Min 0 and Max 1, both exclusive, in
    /// float mode: "1.5" becomes "0.9" and "0" becomes "0.1"; valid text is left as is.
    /// </summary>
    public void Check()
    {

        if (IntegerNFloating)
        {
            // An empty or non-numeric value is taken as below the range, so it is set to Min.
            int MyInt;
            if (!int.TryParse(MyField.text, out MyInt))
            {
                MyInt = int.MinValue;
            }
            if (MinEquals && MyInt < this.Min)
            {
                MyField.text = Min.ToString();
            }

            else if (!MinEquals && MyInt <= this.Min)
            {

                MyField.text = (Min + 1.0f).ToString();

            }

            else if (MaxEquals && MyInt > this.Max)
            {
                MyField.text = Max.ToString();
            }

            else if (!MaxEquals && MyInt >= this.Max)
            {

                MyField.text = (Max - 1.0f).ToString();

            }
        }
        else
        {
            float MyFloat;
            if (!float.TryParse(MyField.text, out MyFloat))
            {
                MyFloat = float.MinValue;
            }
            if (MinEquals && MyFloat < Min)
            {
                MyField.text = Min.ToString();
            }

            else if (!MinEquals && MyFloat <= this.Min)
            {

                MyField.text = (Min + 0.1f).ToString();
                
            }

            else if (MaxEquals && MyFloat > Max)
            {
                MyField.text = Max.ToString();
            }

            else if (!MaxEquals && MyFloat >= this.Max)
            {

                MyField.text = (Max - 0.1f).ToString();
                
            }
        }
        
        if (this.MyEvelts != null) 
        {
			for (int i = 0; i < MyEvelts.triggers.Count; i++)
			{
				// Each trigger's callback runs with null event data, whatever its event type.
				MyEvelts.triggers[i].callback.Invoke(null);
			}
        }


    }
}
