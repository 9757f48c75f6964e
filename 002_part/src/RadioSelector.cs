using UnityEngine;

public class RadioSelector : MonoBehaviour
{

    public BasicButton[] AllRadios;

    /// <summary>
    /// Radios are matched by name, so buttons with the same name count as the clicked one. Every
    /// other radio has its lit and unlit state swapped, not simply turned off.
    /// </summary>
    public void SomeoneGotClicked(GameObject MeGotClicked)
    {
        for (int i = 0; i < this.AllRadios.Length; i++)
        {
            if (this.AllRadios[i].name != MeGotClicked.name)
            {
                if (this.AllRadios[i].MyButtonState == BasicButton.ButtonStates.Lit)
                {
                    this.AllRadios[i].SetState(BasicButton.ButtonStates.Unlit);


                }

                else
                {
                    this.AllRadios[i].SetState(BasicButton.ButtonStates.Lit);
                }

            }

            else
            {
                // The clicked radio is judged by its state before the click, so it ends up as the
                // opposite of that state.
                if (this.AllRadios[i].PrevButtonState == BasicButton.ButtonStates.Lit)
                {

                    this.AllRadios[i].SetState(BasicButton.ButtonStates.Unlit);
                }

                else
                {
                    this.AllRadios[i].SetState(BasicButton.ButtonStates.Lit);
                }

            }


        }
    }


}
