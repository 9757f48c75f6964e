/*
 * Handles mouse and keyboard input for a scene with two objects, one camera for each, and
 * draggable UI plot panels. A stack of MouseState values holds the interaction modes. Update reads
 * the top entry each frame and acts on it. SetState pushes a mode and stores the hovered UI
 * element, and ResetState pops back to the previous one. Arrow and Enter keys go to the list
 * controller that matches GlobalController's current GUI state. Start must run first, because it
 * creates the stack with NotOnPanel at the bottom.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.EventSystems;

public class MouseOperations : MonoBehaviour {

	// status Log text field
	public Text MessageFeedback;

	// other GameObjects
	private GameObject UIElementCurrentlyHovering;
	private Camera CameraMain;
	private Camera CameraSecondary;

	// data structs
	private GlobalUtilities GlobalUtilitiesScript;
	private GlobalController GlobalControllerScript;
	private InputDefinitionController InputDefinitionControllerScript;
	private GeneticsController GeneticsControllerScript;

	// local sets
	public GameObject MainObject;
	public GameObject SecondaryObject;
	/// <summary>
	/// Home poses used while RestoreCubesPosition is set: the two objects sit 2000 units apart on
	/// x, and each camera sits 500 units back on z from its object.
	/// </summary>
	Vector3 DefaultMainPosition = new Vector3(1000, 0, 0);
	Vector3 DefaultSecondaryPosition = new Vector3(-1000, 0, 0);
	Quaternion DefaultRotation = Quaternion.Euler(new Vector3(-20,-25,0));
	Vector3 DefaultMainCameraPosition = new Vector3(1000,4,-500);
	Vector3 DefaultSecondaryCameraPosition = new Vector3(-1000,4,-500);
	/// <summary>
	/// While true, Update eases both objects and both cameras toward their home poses every frame;
	/// Fire3 sets it, and zooming, panning or rotating clears it.
	/// </summary>
	bool RestoreCubesPosition = false;

	// controllers
	Vector2 InitMinAnchorDispl = Vector2.zero;
	/// <summary>
	/// Offsets between the plot's anchors and the normalized mouse position, taken on press, so a
	/// dragged plot keeps the point where it was grabbed under the cursor.
	/// </summary>
	Vector2 InitMaxAnchorDispl = Vector2.zero;
	float PanSpeed = 1f;
	float RotationSpeed = 5f;
	float ZoomSpeed = 75f;

	// mouse states
	public enum MouseState {
		idle = 0,        
		HoveringScroller = 1,
		NotOnPanel = 2,
		PanningSurface = 3,
		RotatingSurface = 4,
		OverPlot = 5,
		MovingPlot = 6
	}
	public Stack<MouseState> AllStates;

	// Use this for initialization
	void Start () {

		// Managing Initial 
		GlobalUtilitiesScript = GetComponent<GlobalUtilities>();
		GlobalControllerScript = GetComponent<GlobalController>();
		// Relies on the child order of MainCanvas: child 1 holds the input controller and child 3
		// holds the genetics controller.
		InputDefinitionControllerScript = GameObject.Find("MainCanvas").transform.GetChild(1).GetComponent<InputDefinitionController>();
		GeneticsControllerScript = GameObject.Find("MainCanvas").transform.GetChild(3).GetComponent<GeneticsController>();

		CameraMain = GameObject.Find("CameraMain").GetComponent<Camera>();
		CameraSecondary = GameObject.Find("CameraSecondary").GetComponent<Camera>();

		AllStates = new Stack<MouseState>();
		// Base entry; Update calls Peek every frame, and Peek throws on an empty stack.
		AllStates.Push(MouseState.NotOnPanel);
		
	}
	
	// Update is called once per frame
	void Update () {


		if (RestoreCubesPosition) {
			// Lerp factor is RotationSpeed * deltaTime, so at 60 fps (5/60 ≈ 0.083) each frame
			// closes about 8% of the remaining gap; the poses approach home without snapping to
			// it.
			MainObject.transform.position = Vector3.Lerp(MainObject.transform.position, DefaultMainPosition, RotationSpeed * Time.deltaTime);
			MainObject.transform.rotation = Quaternion.Lerp(Quaternion.Euler(MainObject.transform.eulerAngles), DefaultRotation, RotationSpeed * Time.deltaTime);
			SecondaryObject.transform.position = Vector3.Lerp(SecondaryObject.transform.position, DefaultSecondaryPosition, RotationSpeed * Time.deltaTime);
			SecondaryObject.transform.rotation = Quaternion.Lerp(Quaternion.Euler(SecondaryObject.transform.eulerAngles), DefaultRotation, RotationSpeed * Time.deltaTime);
			CameraMain.transform.position = Vector3.Lerp(CameraMain.transform.position, DefaultMainCameraPosition, RotationSpeed * Time.deltaTime);
			CameraSecondary.transform.position = Vector3.Lerp(CameraSecondary.transform.position, DefaultSecondaryCameraPosition, RotationSpeed * Time.deltaTime);
			
		}

		// get arrow events to manage scrollObjects
		bool Up = Input.GetKeyDown("up");
		bool Down = Input.GetKeyDown("down");
		bool Enter = Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown("enter") || Input.GetKeyDown("return"); 
		if (Up || Down) {
			SelectNextScrollObject(Up);
		}
		else if (Enter) {
			SetSelectedScrollObject();
		}
		

		// Once the pointer is off every UI element, stacked hover states are dropped down to the
		// base entry; panning and rotating are exempt so they keep running until their button is
		// released.
		if (!EventSystem.current.IsPointerOverGameObject() && AllStates.Count > 1 && 
		    AllStates.Peek() != MouseState.PanningSurface &&
		    AllStates.Peek() != MouseState.RotatingSurface) {
			// len is read once because each ResetState call shrinks Count.
			for (int i = 0, len = AllStates.Count - 1; i < len; i++) {
				ResetState();
			}
		}
			
		MouseState MyCurrentState = AllStates.Peek();

		// DEBUG:
		string States = string.Empty;
		// ElementAt walks the stack from the top, so the top state is listed first.
		for (int i = 0; i < AllStates.Count; i++) {
			States += AllStates.ElementAt(i).ToString() + "\n";
		}
		MessageFeedback.text = States;

		switch (MyCurrentState) {
		case MouseState.idle:
			break;


		case MouseState.HoveringScroller:

			// ScrollWheel
			float ScrollValue = Input.GetAxis ("Mouse ScrollWheel");			
			// ScrollWheel top: +1, down: -1
			if (ScrollValue != 0) {
				// Scroll active object
				UIElementCurrentlyHovering.GetComponent<ScrollRect>().velocity = new Vector2(0.0f, ScrollValue);
			} 
			
			break;

		case MouseState.NotOnPanel:
			
			// ScrollWheel

			float ScrollWheel = Input.GetAxis ("Mouse ScrollWheel");

			// center cubes
			if (Input.GetButtonDown("Fire3")) {
				RestoreCubesPosition = true;
			}
			else if (Input.GetButtonDown ("Fire1")) {
				SetState(MouseState.RotatingSurface,true);
			} else if (Input.GetButtonDown ("Fire2")) {
				SetState(MouseState.PanningSurface,true);
			} else if (ScrollWheel != 0) {
				// Zoom in/out
				RestoreCubesPosition = false;
				// check we are inside bounds
				float ZoomTarget = CameraMain.transform.position.z;
				ZoomTarget += ScrollWheel * ZoomSpeed;
				// Camera z must stay strictly between -500 and -100. From the default -500, a
				// scroll of -0.1 gives -507.5, which is rejected, and +0.1 gives -492.5, which is
				// accepted. Only the main camera is checked, but both cameras move.
				if (ZoomTarget > -500 && ZoomTarget < -100) {
					CameraMain.transform.Translate(0,0,ScrollWheel * ZoomSpeed);
					CameraSecondary.transform.Translate(0,0,ScrollWheel * ZoomSpeed);
				}
			}
			
			break;
			

		case MouseState.PanningSurface:
			if (Input.GetButtonUp ("Fire2")) {
				// Releasing the button pops the state, but the pan below still runs for this
				// frame.
				ResetState();
			}
			{
				
				float MouseX = Input.GetAxis ("Mouse X");
				float MouseY = Input.GetAxis ("Mouse Y");
				
				// Translate upon x/y axis
				
				MainObject.transform.Translate(new Vector3(MouseX * PanSpeed, MouseY * PanSpeed, 0), Space.Self);
				SecondaryObject.transform.Translate(new Vector3(MouseX * PanSpeed, MouseY * PanSpeed, 0), Space.Self);

			}

			break;
			
		case MouseState.RotatingSurface:
			if (Input.GetButtonUp ("Fire1")) {
				ResetState();
			}
			{
				
				float MouseX = Input.GetAxis ("Mouse X");
				float MouseY = Input.GetAxis ("Mouse Y");
				
				// rotate along Vertical/World axis
				
				MainObject.transform.Rotate(MouseY * RotationSpeed, -MouseX * RotationSpeed, 0.0f, Space.World);
				SecondaryObject.transform.Rotate(MouseY * RotationSpeed, -MouseX * RotationSpeed, 0.0f, Space.World);
				
				
			}

			break;
			
		case MouseState.OverPlot:
			if (Input.GetButtonDown ("Fire1")) {

				// Active plot must always be the last of PlotCanvas
				UIElementCurrentlyHovering.transform.SetAsLastSibling();
				
				RectTransform rt1 = UIElementCurrentlyHovering.GetComponent<RectTransform>();
				// Anchors and mouse are both normalized to 0..1. With anchorMin (0.2, 0.3) and the
				// mouse at mid-screen (0.5, 0.5), the stored offset is (-0.3, -0.2).
				InitMinAnchorDispl = rt1.anchorMin - new Vector2(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height);
				InitMaxAnchorDispl = rt1.anchorMax - new Vector2(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height);
				
				SetState(MouseState.MovingPlot,true);

			}
			break;
			
		case MouseState.MovingPlot:
			// MovingPlot
			if (Input.GetButtonUp ("Fire1")) {
				ResetState();
			}
			else if (Input.GetButton ("Fire1")) {
				
				// Move in center of movement Dragging
				RectTransform rt2 = UIElementCurrentlyHovering.GetComponent<RectTransform>();

				// distance between mouse and AnchorPoint when mouse is pressed
				rt2.anchorMin = new Vector2(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height) + InitMinAnchorDispl;
				rt2.anchorMax = new Vector2(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height) + InitMaxAnchorDispl;

				// force pivot back to center of box (anchormin-max union)
				rt2.offsetMin = Vector2.zero;
				rt2.offsetMax = Vector2.zero;
				

			}
			else {

				// restore previous MouseState
				ResetState();
			}

			break;
		default:
			break;
		}

		
	}

	public void ResetState() {
		// Pops the top entry and passes it back with PushingState false, which only reruns its
		// side effects. Pan and rotate clear RestoreCubesPosition again. Hover states reassign
		// UIElementCurrentlyHovering to its current value.
		SetState(AllStates.Pop(),false, UIElementCurrentlyHovering);
	}

	/// <summary>
	/// For HoveringScroller and OverPlot, Data is cast to GameObject; any other type throws
	/// InvalidCastException, and null leaves no element to scroll or drag.
	/// </summary>
	public void SetState(MouseState NewState, bool PushingState, object Data = null) {

		switch (NewState) {
		case MouseState.idle:
			break;
		case MouseState.HoveringScroller:
			
			//GraphData
			UIElementCurrentlyHovering = (GameObject)Data;

			break;
		case MouseState.NotOnPanel:
			//nothing
			break;
		case MouseState.PanningSurface:
			RestoreCubesPosition = false;
			break;
		case MouseState.RotatingSurface:
			RestoreCubesPosition = false;
			break;
		case MouseState.OverPlot:

			// If OverPlot is set while a drag is on top, it is turned into MovingPlot, so the
			// dragged element is not swapped for the newly hovered one.
			if (AllStates.Peek() != MouseState.MovingPlot) {
				//GraphData
				UIElementCurrentlyHovering = (GameObject)Data;
				
			}

			else {
				NewState = MouseState.MovingPlot;
			}
			break;

		case MouseState.MovingPlot:
			// nothing to do
			break;
		default:
			break;
		}
		
		//push and pop
		
		if (PushingState) {
			AllStates.Push(NewState);
		}		

	}

	/// <summary>
	/// Enter only has an effect in the Input GUI state.
	/// </summary>
	void SetSelectedScrollObject() {

		switch (GlobalControllerScript.MyGuiGlobalState) {
		case GlobalController.GuiGlobalState.Input:
			InputDefinitionControllerScript.SetFolderElement();
			break;
		case GlobalController.GuiGlobalState.Surface:
			break;
		case GlobalController.GuiGlobalState.Genetics:
			break;
		case GlobalController.GuiGlobalState.Preview:
			break;
		case GlobalController.GuiGlobalState.Compare:
			break;
		case GlobalController.GuiGlobalState.None:
			break;
		default:
			break;
		}		
	}

	/// <summary>
	/// Up and down arrows only act in the Input and Genetics GUI states.
	/// </summary>
	void SelectNextScrollObject(bool Up) {
		
		switch (GlobalControllerScript.MyGuiGlobalState) {
		case GlobalController.GuiGlobalState.Input:
			InputDefinitionControllerScript.SelectNextScrollElement(Up);
			break;
		case GlobalController.GuiGlobalState.Surface:
			break;
		case GlobalController.GuiGlobalState.Genetics:
			GeneticsControllerScript.SelectNextScrollElement(Up);
			break;
		case GlobalController.GuiGlobalState.Preview:
			break;
		case GlobalController.GuiGlobalState.Compare:
			break;
		case GlobalController.GuiGlobalState.None:
			break;
		default:
			break;
		}		
	}
	
}
