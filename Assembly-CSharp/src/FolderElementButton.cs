using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Entry in the folder or image browser: colour shows the element type and selection, and a release
/// that was not a scroll opens or selects it.
/// </summary>
public class FolderElementButton : MonoBehaviour
{
    GlobalUtilities GlobalUtilitiesScript;
    InputDefinitionController InputDefinitionControllerScript;
    BasicButton TickButton;

    public Color ColorLit;
    public Color ColorUnlit;
    public Color ColorHovered;

    public bool IsFolder;
    public bool IsUnsupported;

    bool PoinerDownScrolled;
    bool ButtonPressed;

    bool ImageNotFolder;

    public enum ButtonStates { Lit, Unlit}
    public ButtonStates MyButtonState;
    
    public void StartMe(bool iImageNotFolder, bool iIsFolder, bool iIsUnsupported, ButtonStates NewState, string ButtonText)
    {
        ImageNotFolder = iImageNotFolder;
        IsFolder = iIsFolder;
        IsUnsupported = iIsUnsupported;
        
        GlobalUtilitiesScript = GameObject.Find("Controller").GetComponent<GlobalUtilities>();
        // Assumes the InputDefinitionController sits exactly five levels above this button.
        InputDefinitionControllerScript = transform.parent.parent.parent.parent.parent.GetComponent<InputDefinitionController>();

        if (ImageNotFolder)
        {
            TickButton = null;
        }
        else
        {
            // In folder mode the tick button must be the second child of the parent; in image mode
            // TickButton is null, so the unsupported branch below would throw for images.
            TickButton = transform.parent.GetChild(1).GetComponent<BasicButton>();
        }

        transform.GetChild(0).GetComponent<Text>().text = ButtonText;
        if (IsFolder && !ImageNotFolder)
        {
            transform.GetChild(0).GetComponent<Text>().color = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Orange, 1f);
            TickButton.gameObject.SetActive(false);
        }
        else if (IsUnsupported)
        {
            transform.GetChild(0).GetComponent<Text>().color = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Red, 1f);
            TickButton.gameObject.SetActive(false);
        }
        else
        {
            transform.GetChild(0).GetComponent<Text>().color = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Green, 1f);
            
            if (!ImageNotFolder)
            {
                TickButton.gameObject.SetActive(true);
            }
        }

        SetState(NewState);
    }

    // Update is called once per frame
    void Update()
    {
        // Detect if we scrolled with the pointer is down
        if (ButtonPressed && Input.GetAxis("Mouse Y") != 0f)
        {
            PoinerDownScrolled = true;
        }
    }

    public void SetState(ButtonStates NewState)
    {
        // If the new state is lit, let the color be lit
        if (NewState == ButtonStates.Lit)
        {
            transform.GetComponent<Image>().color = ColorLit;
        }
        // Otherwise, if the new state is unlit, let the color be unlit
        else if (NewState == ButtonStates.Unlit)
        {
            transform.GetComponent<Image>().color = ColorUnlit;
        }

        MyButtonState = NewState;
    }

    public void Deselect()
    {
        if(IsUnsupported == false)
            SetState(ButtonStates.Unlit);
    }

    /// <summary>
    /// The state toggles immediately on press; PointerUp reverts it if the press turns out to be a
    /// scroll.
    /// </summary>
    public void PointerDown()
    {
        // Now the button has been definitely pressed
        ButtonPressed = true;

        // Switch lit and unlit states
        if (MyButtonState == ButtonStates.Lit)
        {
            SetState(ButtonStates.Unlit);
        }
        else if (MyButtonState == ButtonStates.Unlit)
        {
            SetState(ButtonStates.Lit);
        }
    }

    public void PointerUp()
    {
        // Now the button has been definitely released
        ButtonPressed = false;

        // Folder check comes first, so a folder entry always navigates even in image mode.
        if (!PoinerDownScrolled)
        {
            // Depending on what the button is
            // call one function or other in InputDefinitionController
            if (IsFolder)
            {
                InputDefinitionControllerScript.ChangeFolder(transform.parent.gameObject.name, false);
            }
            else if (ImageNotFolder)
            {
                InputDefinitionControllerScript.SelectImage(transform.parent.gameObject);
            }
            else
            {
                InputDefinitionControllerScript.SelectFolderElement(transform.parent.gameObject);
            }
        }
        else
        {
            // Reset the variables
            PoinerDownScrolled = false;

            // It was scrolled, not clicked, thus switch lit and unlit states back
            if (MyButtonState == ButtonStates.Lit)
            {
                SetState(ButtonStates.Unlit);
            }
            else if (MyButtonState == ButtonStates.Unlit)
            {
                SetState(ButtonStates.Lit);
            }
        }    
    }

    /// <summary>
    /// Hover colour replaces the state colour; PointerExit restores it from MyButtonState.
    /// </summary>
    public void PointerEnter()
    {
        // Changing the color of the button
        GetComponent<Image>().color = ColorHovered;
    }

    public void PointerExit()
    {
        // Changing the color of the button
        if (MyButtonState == ButtonStates.Lit)
        {
            GetComponent<Image>().color = ColorLit;
        }
        else
        {
            GetComponent<Image>().color = ColorUnlit;
        }
    }
}
