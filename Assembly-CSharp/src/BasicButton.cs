using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sprite-swapping button with lit, unlit, pressed and disabled states; as a switch it toggles
/// between lit and unlit on release.
/// </summary>
public class BasicButton : MonoBehaviour
{
    GlobalUtilities GlobalUtilitiesScript;
    InternalButtonStates InternalButtonStatesScript;

    public Sprite SpriteLit;
    public Sprite SpriteUnlit;
    public Sprite SpritePressed;
    public Sprite SpriteDisabled;
    public Sprite SpriteHoveredLit;
    public Sprite SpriteHoveredUnlit;

    public enum ButtonStates { Lit, Unlit, Pressed, Disabled }
    public ButtonStates MyButtonState;
    public ButtonStates PrevButtonState;

    public bool SwitchNButton, AllowHovering;

    bool PointerIn;
    

    // Start is called before the first frame update
    public void Start()
    {
        GlobalUtilitiesScript = GameObject.Find("Controller").GetComponent<GlobalUtilities>();

        InternalButtonStatesScript = GetComponent<InternalButtonStates>();

        SetState(MyButtonState);
    }

    // Update is called once per frame
    void Update()
    { 

    }

    /// <summary>
    /// Records the outgoing state in PrevButtonState, which PointerUp uses to decide where a press
    /// lands.
    /// </summary>
    public void SetState(ButtonStates NewState)
    {
        // If the new state is lit, let the sprite be lit
        if (NewState == ButtonStates.Lit)
        {
            transform.GetComponent<Image>().sprite = (PointerIn && AllowHovering) ? SpriteHoveredLit : SpriteLit;
        }
        // Otherwise, if the new state is unlit, let the sprite be unlit
        else if (NewState == ButtonStates.Unlit)
        {
            transform.GetComponent<Image>().sprite = (PointerIn && AllowHovering) ? SpriteHoveredUnlit : SpriteUnlit;
        }
        // Otherwise, if the new state is pressed, let the sprite be pressed
        else if (NewState == ButtonStates.Pressed)
        {
            transform.GetComponent<Image>().sprite = SpritePressed;
        }
        // Otherwise, (the new state is disabled), let the sprite be disabled
        else
        {
            transform.GetComponent<Image>().sprite = SpriteDisabled;
        }

        PrevButtonState = MyButtonState;
        MyButtonState = NewState;
    }

    public void ForceLit(bool LitNUnlit)
    {
        if(MyButtonState != ButtonStates.Disabled)
            SetState((LitNUnlit)?ButtonStates.Lit:ButtonStates.Unlit);
    }

    /// <summary>
    /// Ignores hover, unlike SetState.
    /// </summary>
    public void RefreshSprite()
    {
        switch(MyButtonState)
        {
            case ButtonStates.Disabled:
                transform.GetComponent<Image>().sprite = SpriteDisabled;
                break;
            case ButtonStates.Unlit:
                transform.GetComponent<Image>().sprite = SpriteUnlit;
                break;
            case ButtonStates.Pressed:
                transform.GetComponent<Image>().sprite = SpritePressed;
                break;
            default:
                transform.GetComponent<Image>().sprite = SpriteLit;
                break;
        }
    }

    public void PointerDown()
    {
        // If the button is disabled, nothing happens
        if (MyButtonState == ButtonStates.Disabled)
            return;

        SetState(ButtonStates.Pressed);
    }

    /// <summary>
    /// Pressed from lit, or any press on a non-switch, goes to unlit; only a switch pressed from
    /// unlit becomes lit.
    /// </summary>
    public void PointerUp()
    {
        // If the button is disabled, nothing happens
        if (MyButtonState == ButtonStates.Disabled)
            return;

        // If the button is pressed and either is not a switch or its state was lit, let it be unlit
        // Otherwise, if the states were unlit and pressed, let it be lit
        if (((PrevButtonState == ButtonStates.Lit) || (!SwitchNButton)) &&
            (MyButtonState == ButtonStates.Pressed))
        {
            SetState(ButtonStates.Unlit);
        }
        else if ((PrevButtonState == ButtonStates.Unlit) && (MyButtonState == ButtonStates.Pressed))
        {
            SetState(ButtonStates.Lit);
        }

        // Non-switch buttons tell InternalButtonStates to reset with -1 after every release that
        // reaches here.
        if((SwitchNButton == false) && InternalButtonStatesScript != null)
            InternalButtonStatesScript.SetState(-1);
    }

    /// <summary>
    /// PointerIn is recorded even when disabled so the hovered sprite is correct once the button is
    /// enabled again.
    /// </summary>
    public void PointerEnter()
    {
        PointerIn = true;

        // If the button is disabled, nothing happens
        if (MyButtonState == ButtonStates.Disabled)
            return;

        // Update the sprite
        if (AllowHovering)
        {
            if (MyButtonState == ButtonStates.Lit)
            {
                transform.GetComponent<Image>().sprite = SpriteHoveredLit;
            }
            else
            {
                transform.GetComponent<Image>().sprite = SpriteHoveredUnlit;
            }
        }
    }

    public void PointerExit()
    {
        PointerIn = false;

        // If the button state is lit, let the sprite be the lit one
        // and let the unlit one otherwise; a disabled button keeps its sprite
        if (AllowHovering && MyButtonState != ButtonStates.Disabled)
        {
            if (MyButtonState == ButtonStates.Lit)
            {
                transform.GetComponent<Image>().sprite = SpriteLit;
            }
            else
            {
                transform.GetComponent<Image>().sprite = SpriteUnlit;
            }
        }
    }
}
