/*
 * Keeps four offspring shares (crossover, mutation, copy, new) as fractions of one population and
 * converts them into whole counts. Check reads the slider that moved and changes its share. A
 * raise is paid for by the other shares through CalculateInternalScrolls, and a drop is handed to
 * New, or to Copy when New itself moved. DrawEm then writes all four shares back to the sliders
 * and recomputes counts and labels. GetCounts returns the counts from the last redraw.
 */
using UnityEngine;
using UnityEngine.UI;

public class GeneticsSlidersLink : MonoBehaviour
{

    /// <summary>
    /// Set in Start, and fetched again in CalculateInternalScrolls in case a slider fires before
    /// Start has run.
    /// </summary>
    private GeneticsController GeneticsControllerScript;

    [Header("Controls")]
    public Slider CrossoverSlider;
    public Slider MutationSlider;
    public Slider CopySlider;
    public Slider NewSlider;

    /// <summary>
    /// Fractions of the population; the defaults add up to 1.0, and Check only moves amounts
    /// between shares, so the sum holds whenever the other shares can cover a raise.
    /// </summary>
    public float PopCrossoverValue = .2f;
    public float PopMutationValue = .3f;
    public float PopCopyValue = .3f;
    public float PopNewValue = .2f;

    /// <summary>
    /// Recomputed by DrawEm from the shares and TotalPopulation.
    /// </summary>
    private int CrossoverCount;
    private int MutationCount;
    private int CopyCount;
    private int NewCount;
    /// <summary>
    /// Read from the population input field (child 6, then its child 1); DrawEm re-reads it on
    /// every redraw.
    /// </summary>
    private int TotalPopulation;

    public enum SliderTypes { Crossover, Mutate, Copy, New }

    // Use this for initialization
    void Start ()
    {

        // int.Parse throws if the field does not hold a whole number at start-up.
        TotalPopulation = int.Parse (this.transform.GetChild (6).GetChild (1).GetComponent<InputField> ().text);
        GeneticsControllerScript = GameObject.Find ("MainCanvas").transform.GetChild (3).GetComponent<GeneticsController> ();
        DrawEm ();


    }

    //Return the numbers for each category
    public int[] GetCounts()
    {
    
        // Order is crossover, mutation, copy, new.
        return new int[]{ CrossoverCount,MutationCount,CopyCount,NewCount};
    
    }

    /// <summary>
    /// Parent's name picks the slider, and any name other than the first three falls to the New
    /// case. Each raise is measured against the old share, so the new share is stored only after
    /// the others have been adjusted.
    /// </summary>
    public void Check(GameObject Parent)
    {
    
        switch (Parent.name)
        {
             case "Genetics_Crossover":
            
                float NewVal = this.CrossoverSlider.value / 100f;

                if (NewVal > this.PopCrossoverValue)
                {
                
                    // Example with the defaults: Crossover moved to 50 raises its share by 0.3.
                    // New gives all its 0.2 and Copy gives the remaining 0.1, leaving 0.5, 0.3,
                    // 0.2, 0.0.
                    CalculateInternalScrolls(SliderTypes.Crossover,(NewVal - this.PopCrossoverValue));
                
                }

               else
               {
                    // The freed difference all goes to New; e.g. Crossover going from 0.2 to 0.1
                    // lifts New from 0.2 to 0.3.
                    this.PopNewValue+=  (this.PopCrossoverValue - NewVal);
               }
            
                this.PopCrossoverValue = NewVal;

                break;
                case "Genetics_Mutation":

                NewVal = MutationSlider.value / 100f;
                if (NewVal > this.PopMutationValue)
                {
                
                       CalculateInternalScrolls(SliderTypes.Mutate,(NewVal - this.PopMutationValue));
                }

                else
                {
                    this.PopNewValue+=  (this.PopMutationValue - NewVal);
                }

                this.PopMutationValue = NewVal;
                break;

                case "Genetics_Copy":

                NewVal = CopySlider.value / 100f;

                if (NewVal > this.PopCopyValue)
                {
                
                      CalculateInternalScrolls(SliderTypes.Copy,(NewVal - this.PopCopyValue));
                }

                else
                {
                    this.PopNewValue+=  (this.PopCopyValue - NewVal);
                }
                this.PopCopyValue = NewVal;
                break;


                case "Genetics_New":
                // Shares its body with Genetics_New, so an unexpected name is handled as the New
                // slider.
                default:
                
                NewVal = NewSlider.value/ 100f;

                if (NewVal > this.PopNewValue)
                {
                    CalculateInternalScrolls(SliderTypes.New,(NewVal - this.PopNewValue));
                }

                else
                {
                    // New cannot receive its own drop, so the freed amount goes to Copy.
                    this.PopCopyValue+=  (this.PopNewValue - NewVal);
                }

                this.PopNewValue = NewVal;
                break;
    

        }

        // Writes the adjusted shares back to all four sliders, not just the moved one, and
        // refreshes counts and labels.
        DrawEm ();



    }

    //We're gonna have to "close the gap" of the lower value.
    private void CalculateInternalScrolls(SliderTypes JustChanged, float AmountToIncrease)
    {

        // Takes the raise from the other shares in the fixed order New, Copy, Mutation, Crossover,
        // skipping the one just changed. Each donor gives what it can down to zero, and the method
        // returns as soon as the raise is covered.
        if (this.GeneticsControllerScript == null)
        {
            this.GeneticsControllerScript = GameObject.Find ("MainCanvas").transform.GetChild (3).GetComponent<GeneticsController> ();
        }

        this.GeneticsControllerScript.AppendToConsole ("Offsprings percentages modified.", GlobalUtilities.Severities.Info, 0);

        if (JustChanged != SliderTypes.New && AmountToIncrease > 0.0f)
        {

            if (this.PopNewValue >= AmountToIncrease)
            {
            
                this.PopNewValue -= AmountToIncrease;
                return;
            
            }

            else
            {
                // A donor that cannot cover the rest is emptied, and the remainder passes to the
                // next donor.
                AmountToIncrease -= this.PopNewValue;
                this.PopNewValue = 0.0f;
            }
        


        }

        if (JustChanged != SliderTypes.Copy && AmountToIncrease > 0.0f)
        {

            if (this.PopCopyValue >= AmountToIncrease)
            {

                this.PopCopyValue -= AmountToIncrease;
                return;

            }

            else
            {
                AmountToIncrease -= this.PopCopyValue;
                this.PopCopyValue = 0.0f;
            }



        }

        if (JustChanged != SliderTypes.Mutate && AmountToIncrease > 0.0f)
        {

            if (this.PopMutationValue >= AmountToIncrease)
            {

                this.PopMutationValue -= AmountToIncrease;
                return;

            }

            else
            {
                AmountToIncrease -= this.PopMutationValue;
                this.PopMutationValue = 0.0f;
            }



        }


        if (JustChanged != SliderTypes.Crossover && AmountToIncrease > 0.0f)
        {

            if (this.PopCrossoverValue >= AmountToIncrease)
            {

                this.PopCrossoverValue -= AmountToIncrease;
                return;

            }

            else
            {
                AmountToIncrease -= this.PopCrossoverValue;
                this.PopCrossoverValue = 0.0f;
            }



        }



    }

    /// <summary>
    /// Sliders show each share times 100, and the shares are turned into counts for the current
    /// population.
    /// </summary>
    public void DrawEm()
    {

        // A field being edited may hold no number yet; the counts are then drawn for 0.
        int.TryParse (this.transform.GetChild (6).GetChild (1).GetComponent<InputField> ().text, out TotalPopulation);

        this.CrossoverSlider.value = this.PopCrossoverValue * 100.0f;
        this.MutationSlider.value = this.PopMutationValue * 100.0f;
        this.CopySlider.value = this.PopCopyValue * 100.0f;
        this.NewSlider.value = this.PopNewValue * 100.0f;

        // Crossover, Mutation and New are rounded down and Copy takes the remainder, so the four
        // counts always add up to TotalPopulation. Example: population 7 with 0.2, 0.3, 0.3, 0.2
        // gives 1, 2, 1, and Copy gets 7 − 4 = 3.
        this.CrossoverCount = (int)(System.Math.Floor (this.PopCrossoverValue * TotalPopulation));
        this.MutationCount = (int)(System.Math.Floor (this.PopMutationValue * TotalPopulation));
        this.NewCount = (int)(System.Math.Floor (this.PopNewValue * TotalPopulation));
        this.CopyCount = TotalPopulation - this.CrossoverCount - this.MutationCount - this.NewCount;
        
        // Each label is child 1 of the slider's parent and shows the share to two decimals
        // followed by its count, e.g. "0.30 (2)".
        this.CrossoverSlider.transform.parent.GetChild (1).GetComponent<Text> ().text = this.PopCrossoverValue.ToString ("0.00") + " (" + this.CrossoverCount + ")";
        this.MutationSlider.transform.parent.GetChild (1).GetComponent<Text> ().text = this.PopMutationValue.ToString ("0.00") + " (" + this.MutationCount + ")";
        this.CopySlider.transform.parent.GetChild (1).GetComponent<Text> ().text = this.PopCopyValue.ToString ("0.00") + " (" + this.CopyCount + ")" ;
        this.NewSlider.transform.parent.GetChild (1).GetComponent<Text> ().text = this.PopNewValue.ToString ("0.00") + " (" + this.NewCount + ")";
    }
}
