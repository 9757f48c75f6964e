/*
 * Steps a BasicButton through paired lit and unlit sprites, where each array index is one state,
 * and has the button redraw.
 */
using UnityEngine;

public class InternalButtonStates : MonoBehaviour {

    public Sprite[] LitSprites;
    public Sprite[] UnlitSprites;
    private BasicButton BasicButtonScript;
    /// <summary>
    /// Stays -1 until Awake forces state 0.
    /// </summary>
    private int StatePointer = -1;

	// Use this for initialization
	void Awake () 
    {

        BasicButtonScript = this.GetComponent<BasicButton>();
        // Both arrays must be non-empty and equally long, since each state indexes both.
        if (LitSprites.Length == 0 || LitSprites.Length != UnlitSprites.Length)
        {
            throw new System.Exception("Check your state sprites in : "+this.transform.parent.name);
        }
        this.SetState(0);
        
	}

    public int GetState()
    {
        return StatePointer;
    }

    /// <summary>
    /// With no argument it advances one state, wrapping from the last back to 0 (with three
    /// sprites, 2 becomes 0). Any other value is used directly as the index, so it must lie within
    /// the arrays. The button is fetched here too, in case this runs before Awake.
    /// </summary>
    public void SetState(int ForceState = -1)
    {

        if (this.BasicButtonScript==null)
        {
            this.BasicButtonScript = GetComponent<BasicButton>();
        
        }

        if (ForceState == -1)
        {
            if (this.StatePointer == this.LitSprites.Length-1)
            {
                this.StatePointer = 0;
            }

            else
            {
                this.StatePointer++;
            }
        }

        else
        {
            this.StatePointer = ForceState;

        }


        this.BasicButtonScript.SpriteLit = LitSprites[StatePointer];
        this.BasicButtonScript.SpriteUnlit = UnlitSprites[StatePointer];
        // The pressed look reuses the lit sprite.
        this.BasicButtonScript.SpritePressed = LitSprites[StatePointer];

        this.BasicButtonScript.RefreshSprite();



    }

}
