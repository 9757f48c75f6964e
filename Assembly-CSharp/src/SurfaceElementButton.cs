/*
 * Makes a two-state button that lights or unlights on pointer down. On pointer up it reports its
 * parent object to the GeneticsController for selection, unless the mouse moved vertically while
 * held; in that case it flips the state back. StartMe must run before any pointer event, since it
 * finds the controller and the sibling buttons.
 */
using UnityEngine;
using UnityEngine.UI;


public class SurfaceElementButton : MonoBehaviour {

	GlobalUtilities GlobalUtilitiesScript;
	GeneticsController GeneticsControllerScript;
	
	BasicButton TickButton;
	BasicButton ClickButton;
	
	public Color ColorLit;
	public Color ColorUnlit;
	public Color ColorHovered;
	
	/// <summary>
	/// Set by Update on vertical mouse movement during a press; cleared only in PointerUp's
	/// scrolled branch.
	/// </summary>
	bool PoinerDownScrolled;
	bool ButtonPressed;
	
	public enum ButtonStates{Lit,Unlit};
	public ButtonStates MyButtonState;
	
	/// <summary>
	/// When true, no tick button is looked up and PointerUp calls SelectSurfaceElement; when false,
	/// it uses sibling index 2 and SelectKeptSurfaceElement.
	/// </summary>
	bool VolatileNKept;
	

	public void StartMe(bool iVolatileNKept,ButtonStates NewState,string ButtonText)
	{
		VolatileNKept = iVolatileNKept;
		
		GlobalUtilitiesScript = GameObject.Find("Controller").GetComponent<GlobalUtilities>();
		// Assumes this object sits five levels below the GeneticsController.
		GeneticsControllerScript = transform.parent.parent.parent.parent.parent.GetComponent<GeneticsController>();
		
		ClickButton = transform.parent.GetChild(1).GetComponent<BasicButton>();
		if(VolatileNKept){TickButton = null;}else{TickButton = transform.parent.GetChild(2).GetComponent<BasicButton>();}
		
		
		
		transform.GetChild(0).GetComponent<Text>().text = ButtonText;
		
		SetState(NewState);
		
	}
	
	void Update()
	{
		
		if(ButtonPressed)
		{
			if(Input.GetAxis("Mouse Y") != 0)
			{
				PoinerDownScrolled = true;
				
			}
		}
		
		
	}
	
	public void SetState(ButtonStates NewState)
	{
		
		
		
		switch(NewState)
		{
			case ButtonStates.Lit:
			GetComponent<Image>().color = ColorLit;
			break;
			case ButtonStates.Unlit:
			GetComponent<Image>().color = ColorUnlit;
			break;
			default:
			break;
		}	
		
		MyButtonState = NewState;
		
	}
	
	public void Deselect()
	{
		SetState(ButtonStates.Unlit);
	}
	
	public void PointerDown()
	{
		ButtonPressed = true;
		if(MyButtonState == ButtonStates.Lit)
		{
			SetState(ButtonStates.Unlit);
			
			
		}
		else
		if(MyButtonState == ButtonStates.Unlit)
		{
			SetState(ButtonStates.Lit);
			
			
		}
	}
	
	/// <summary>
	/// Pressing an unlit button lights it; if the mouse then moved vertically, release unlights it
	/// again, so a scroll-drag changes nothing and selects nothing.
	/// </summary>
	public void PointerUp()
	{
		ButtonPressed = false;
		if(!PoinerDownScrolled)
		{
			if(VolatileNKept)
			{	
				GeneticsControllerScript.SelectSurfaceElement(transform.parent.gameObject);
			}
			else
			{
				GeneticsControllerScript.SelectKeptSurfaceElement(transform.parent.gameObject);
			}
			
			
		}
		else
		{
			PoinerDownScrolled = false;
			if(MyButtonState == ButtonStates.Lit)
				{
					SetState(ButtonStates.Unlit);
				}
				else
				if(MyButtonState == ButtonStates.Unlit)
				{
					SetState(ButtonStates.Lit);
				}
		}
		
	}
	
	public void PointerEnter()
	{
		GetComponent<Image>().color = ColorHovered;
	}
	
	/// <summary>
	/// Restores the state color that PointerEnter's hover color replaced.
	/// </summary>
	public void PointerExit()
	{
		if(MyButtonState == ButtonStates.Lit)
		{
			GetComponent<Image>().color = ColorLit;
		}
		else
		{
			GetComponent<Image>().color = ColorUnlit;
		}
	}
	
	
}
