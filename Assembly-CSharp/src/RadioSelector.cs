using UnityEngine;

public class RadioSelector : MonoBehaviour
{

    public BasicButton[] AllRadios;

    /// <summary>
    /// Radios are matched by name, so buttons with the same name count as the clicked one. Every
    /// other lit radio is turned off; the unlit ones are lit only when the clicked one goes off.
    /// </summary>
    public void SomeoneGotClicked(GameObject MeGotClicked)
    {
        // Read before the loop, because setting the clicked radio's state overwrites it.
        bool ClickedWasLit = MeGotClicked.GetComponent<BasicButton>().PrevButtonState == BasicButton.ButtonStates.Lit;
        for (int i = 0; i < this.AllRadios.Length; i++)
        {
            if (this.AllRadios[i].name != MeGotClicked.name)
            {
                if (this.AllRadios[i].MyButtonState == BasicButton.ButtonStates.Lit)
                {
                    this.AllRadios[i].SetState(BasicButton.ButtonStates.Unlit);


                }

                // An unlit radio is lit only when the clicked one is being turned off.
                else if (ClickedWasLit)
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
