using UnityEngine;
using UnityEngine.UI;
using System;

using MnesicSurfaceContainer;

public class PreviewController : MonoBehaviour
{

	//The scripts
	GlobalController GlobalControllerScript;
	GlobalUtilities GlobalUtilitiesScript;
	public SurfaceObjectController SurfaceObjectControllerScript;
	GeneticsController GeneticsControllerScript;
	CompareController CompareControllerScript;

	//The Surface Data
	MnesicSurface MySurface;

	//The Children Controls
	public Slider TimeLineSlider;
	Text TimeLineText;
	BasicButton VectorsTypeButton;
	public InternalButtonStates VectorsTypeStatesButton;
	public BasicButton VectorsColorButton;
	public InternalButtonStates VectorsColorStatesButton;
	public BasicButton ToggleVectorsButton;
	public BasicButton NeurTransTypeButton;
	public InternalButtonStates NeurTransTypeStatesButton;
	public BasicButton NeurColorTypeButton;
	public InternalButtonStates NeurColorTypeStatesButton;
	public BasicButton NeurColorStartColorButton;
	public InternalButtonStates NeurColorStartColorStatesButton;
	public BasicButton NeurColorEndColorButton;
	public InternalButtonStates NeurColorEndColorStatesButton;
	public BasicButton ToggleNeuronsButton;
	public BasicButton PlotNeurCountButton;
	public BasicButton PlotConsumtionButton;
	public BasicButton PlotEEnergyButton;
	public BasicButton PlotMEnergyButton;
	BasicButton StepBackwardButton;
	BasicButton StepForwardButton;
	BasicButton PlayButton; InternalButtonStates PlayStatesButton;
	BasicButton SpeedButton; public InternalButtonStates SpeedStatesButton;
	public BasicButton LoopButton;


	//The Secondary Plots
	SimplestPlot NeuronCountPlot;
	SimplestPlot ConsumptionPlot;
	SimplestPlot EEnergyPlot;
	SimplestPlot MEnergyPlot;
	//the objects containing the plostss
	GameObject NeuronCountObject;
	GameObject ConsumptionObject;
	GameObject EEnergyObject;
	GameObject MEnergyObject;
	//the data
	float[] AllPlotsValuesX;
	float[] PlotValuesYNC; //Neuron Count
	float[] PlotValuesYCO; // Consumption
	float[] PlotValuesYEE; // EEnergy
	float[] PlotValuesYME; // MEnergy
	//the conditions
	public bool CheckIfSurfaceIsReady;

	//The Play Counter
	int FramesCounter;



	public void StartMe()
	{
		//First, get all the scripts
		GlobalControllerScript = GameObject.Find("Controller").GetComponent<GlobalController>();	//Global Controller
		GlobalUtilitiesScript = GameObject.Find("Controller").GetComponent<GlobalUtilities>();	//Global Utilities
		SurfaceObjectControllerScript = GameObject.Find("3DObjectMain").GetComponent<SurfaceObjectController>();	//Surface 3D Object Controller
		GeneticsControllerScript = transform.parent.GetChild(3).GetComponent<GeneticsController>();	//GeneticsControllerScript
		CompareControllerScript = transform.parent.GetChild(5).GetChild(0).GetComponent<CompareController>();	//CompereControllerScript

		//Secondly, Get the Controls
		TimeLineSlider = transform.GetChild(0).GetChild(1).GetComponent<Slider>(); TimeLineText = transform.GetChild(0).GetChild(2).GetComponent<Text>();
		VectorsTypeButton = transform.GetChild(1).GetChild(1).GetComponent<BasicButton>(); VectorsTypeStatesButton = transform.GetChild(1).GetChild(1).GetComponent<InternalButtonStates>();
		VectorsColorButton = transform.GetChild(1).GetChild(2).GetComponent<BasicButton>(); VectorsColorStatesButton = transform.GetChild(1).GetChild(2).GetComponent<InternalButtonStates>();
		ToggleVectorsButton = transform.GetChild(2).GetComponent<BasicButton>();
		NeurTransTypeButton = transform.GetChild(3).GetChild(1).GetComponent<BasicButton>(); NeurTransTypeStatesButton = transform.GetChild(3).GetChild(1).GetComponent<InternalButtonStates>();
		NeurColorTypeButton = transform.GetChild(4).GetChild(1).GetComponent<BasicButton>(); NeurColorTypeStatesButton = transform.GetChild(4).GetChild(1).GetComponent<InternalButtonStates>();
		NeurColorStartColorButton = transform.GetChild(4).GetChild(2).GetComponent<BasicButton>(); NeurColorStartColorStatesButton = transform.GetChild(4).GetChild(2).GetComponent<InternalButtonStates>();
		NeurColorEndColorButton = transform.GetChild(4).GetChild(3).GetComponent<BasicButton>(); NeurColorEndColorStatesButton = transform.GetChild(4).GetChild(3).GetComponent<InternalButtonStates>();
		ToggleNeuronsButton = transform.GetChild(5).GetComponent<BasicButton>();
		PlotNeurCountButton = transform.GetChild(6).GetComponent<BasicButton>(); 
		PlotConsumtionButton = transform.GetChild(7).GetComponent<BasicButton>(); 
		PlotEEnergyButton = transform.GetChild(8).GetComponent<BasicButton>();
		PlotMEnergyButton = transform.GetChild(9).GetComponent<BasicButton>();
		StepBackwardButton = transform.GetChild(10).GetComponent<BasicButton>();
		StepForwardButton = transform.GetChild(11).GetComponent<BasicButton>();
		PlayButton = transform.GetChild(12).GetComponent<BasicButton>(); PlayStatesButton = transform.GetChild(12).GetComponent<InternalButtonStates>();
		SpeedButton = transform.GetChild(13).GetComponent<BasicButton>(); SpeedStatesButton = transform.GetChild(13).GetComponent<InternalButtonStates>();
		LoopButton = transform.GetChild(14).GetComponent<BasicButton>();
		NeuronCountPlot = transform.GetChild(15).GetComponent<SimplestPlot>();
		ConsumptionPlot = transform.GetChild(16).GetComponent<SimplestPlot>();
		EEnergyPlot = transform.GetChild(17).GetComponent<SimplestPlot>();
		MEnergyPlot = transform.GetChild(18).GetComponent<SimplestPlot>();
		NeuronCountObject = transform.GetChild(15).gameObject;
		ConsumptionObject = transform.GetChild(16).gameObject;
		EEnergyObject = transform.GetChild(17).gameObject;
		MEnergyObject = transform.GetChild(18).gameObject;

		//Set the default values
		VectorsTypeStatesButton.SetState(0); VectorsColorStatesButton.SetState(10);
		NeurTransTypeStatesButton.SetState(0); NeurColorTypeStatesButton.SetState(1);
		NeurColorStartColorStatesButton.SetState(6); NeurColorEndColorStatesButton.SetState(7);

		//And set the values of everything!
		SetSlider(0);

		PreparePlotsBasics();

		GlobalControllerScript.PanelOnOff(GlobalController.GuiGlobalState.Preview, false);
	}




	//Update
	public void Update()
	{
		if(CheckIfSurfaceIsReady)
		{
			//Check for error
			GeneticsControllerScript.ShowSurfaceErrorMessage(MySurface);

			// Re-render once evaluation has finished after the last input change, or at once for
			// the default surface, which has no evaluation to wait for. The flag is cleared before
			// SetSurface so this block runs only once per surface handed in by
			// PrepareSurfaceToAdd.
			if (MySurface.LastEvaluated > MnesicSurface.MyInput.LastModified || SurfaceObjectControllerScript.DefaultNLoad)
			{
				CheckIfSurfaceIsReady = false;
				SetSurface(MySurface);
				//Also Refresh the status of the surface
				if(!SurfaceObjectControllerScript.DefaultNLoad)
					GeneticsControllerScript.UpdateSurfaceStats(false, new MnesicSurface[] { MySurface });				
			}
			
		}	//Check if surface is ready
		//Play
		if(PlayStatesButton.GetState() == 1)
		{
			// Frames to wait between automatic steps. The speed state lowers the wait: state 0
			// waits 32 frames, 1 waits 22, 2 waits 12 and 3 waits 2.
			int MyWaitingTime = 10 * (3 - SpeedStatesButton.GetState()) + 2;
			FramesCounter++;
			// Playback is paced by frames rather than by time, so the real speed follows the frame
			// rate.
			if(FramesCounter >= MyWaitingTime)
			{
				Step(true); FramesCounter = 0;
			}
		}
	}




	//Make A step
	public void Step(bool Forward)
	{
		//First of all check if the step is valid
		if (TimeLineSlider.maxValue == 0 || ((TimeLineSlider.value <= 1) && (Forward == false) && (LoopButton.MyButtonState == BasicButton.ButtonStates.Unlit)) || ((TimeLineSlider.value == TimeLineSlider.maxValue) && (Forward == true) && (LoopButton.MyButtonState == BasicButton.ButtonStates.Unlit)))
			return;
		//Set the new value (with closing the loop)
		if (TimeLineSlider.value == TimeLineSlider.maxValue && Forward)
			TimeLineSlider.value = 0;
		else if (Forward)
			TimeLineSlider.value++;
		else if (TimeLineSlider.value == 1)
			TimeLineSlider.value = TimeLineSlider.maxValue;
		else
			TimeLineSlider.value--;
		// The compare panel is kept on the same step. Its FakeStep is called rather than a full
		// step so the two panels don't keep calling each other.
		CompareControllerScript.FakeStep((int)TimeLineSlider.value);
		if (TimeLineSlider.maxValue != 0)
		{
			UpadateImage();
			RedrawVectors();
			RedrawNeurons();
		}
		PlotEverything(true);
	}





	//Set a new time on the slider
	public void FakeStep(int CurrStep)
	{
		// Setting the slider's value from code may also run SliderUpdated through the slider's
		// value-changed event. The call below passes Fake=true so it only refreshes the label and
		// doesn't call back into the compare panel.
		TimeLineSlider.value = CurrStep;
		SliderUpdated(true);
		if (TimeLineSlider.maxValue != 0)
			UpadateImage();
	}






	//Set up the preview with a given surface element
	public void SetSurface(MnesicSurface NewSurface = null)
	{
		// With zero total steps the slider becomes 0..0, and every redraw below and in the plots
		// is skipped, because they index with value-1.
		SetSlider(MnesicSurface.MyInput.GetTotalSteps());
		// The 3D object is cleared first, so the image, vectors and neurons drawn afterwards don't
		// mix with the previous surface's.
		SurfaceObjectControllerScript.SetSurface(0); //Clears the previous surface
		// The arrays are sized from maxValue, so this must run after SetSlider has set the range.
		// Passing false rebuilds the plot series rather than only moving the cursor.
		PlotEverything(false);

		//Set the slider
		if (TimeLineSlider.maxValue != 0)
		{
			UpadateImage();
			RedrawVectors();
			RedrawNeurons();
		}
	}


	//Set the slider min max
	public void SetSlider(int Max)
	{
		//Set the Min
		if (Max == 0)
			TimeLineSlider.minValue = 0;
		else
			TimeLineSlider.minValue = 1;
		// Steps are 1-based on the slider (1..Max), while the data is 0-based. Every reader
		// subtracts 1 from the value. Max 0 means there is no data, and the range becomes 0..0.
		TimeLineSlider.maxValue = Max;
		SliderUpdated();
	}









	//prepare a surface to add 
	public void PrepareSurfaceToAdd(object Data)
	{
		// A null Data loads the global default surface. That surface is drawn without evaluation
		// results, and all its plot values are zero.
		MnesicSurface NewSurface;
		if (Data != null)
		{
			NewSurface = (MnesicSurface)Data;
			MySurface = NewSurface;		//pass the surface to your own surface
			SurfaceObjectControllerScript.SetSurface(MySurface);
			// DefaultNLoad tells Update to render right away, and tells SetPlotsArrays to skip
			// reading MyResults.
			SurfaceObjectControllerScript.DefaultNLoad = false;
			//First check if we already evaluated this surface
			if ((MySurface.LastEvaluated < MnesicSurface.MyInput.LastModified && !MySurface.Running) || MySurface.MyResults == null)
			{
				//evaluate it
				//get the score function and parameters
				int MyScoreFunction = GeneticsControllerScript.GetMyScoreFunction();
				float[] MyScoreParameters = GeneticsControllerScript.GetMyScoreParams();
				Vector3Short mySurfaceGranularity = MySurface.GetGranularity();
				//Initialize the map object with the desired dimentions
				MnesicSurfaceResults MyMap = new MnesicSurfaceResults();
				// The results map holds one cell per granularity voxel for each input time step,
				// so it matches the slider's step count.
				MyMap.ResetDimentions(mySurfaceGranularity.X, mySurfaceGranularity.Y, mySurfaceGranularity.Z, MnesicSurface.MyInput.GetTotalSteps());

				// Evaluation starts here. Update polls LastEvaluated against the input's
				// LastModified to find out when it is done, and only then calls SetSurface.
				OperationData MyOperationData = new OperationData(OperationTypes.Evaluate, MyScoreFunction, MyScoreParameters, true, MyMap, new System.Random(), 0);
				//Perform the operation
				MySurface.Execute(MyOperationData);
			}	//we already have results
		}	//check if we get a not null object
		else
		{
			MySurface = GlobalControllerScript.DefaultSurface;
			SurfaceObjectControllerScript.SetSurface(MySurface);
			SurfaceObjectControllerScript.DefaultNLoad = true;
		}
		// Readiness is set even when no evaluation was needed. Update then renders on the next
		// frame, as long as LastEvaluated is newer than the input.
		CheckIfSurfaceIsReady = true;
	}








	//When the user, or a script, that is, drags the slider around
	public void SliderUpdated(bool Fake = false)
	{
		// The label shows step/total, for example "3/40". A surface with no steps shows "0/0".
		TimeLineText.text = (int)TimeLineSlider.value + "/" + (int)TimeLineSlider.maxValue;
		// Fake callers only want the label refreshed. Real drags also redraw everything and sync
		// the compare panel.
		if (TimeLineSlider.maxValue != 0 && !Fake)
		{
			CompareControllerScript.FakeStep((int)TimeLineSlider.value);
			UpadateImage();
			RedrawVectors();
			RedrawNeurons();
			PlotEverything(true); //Just Update
		}
	}





	//Update Image
	public void UpadateImage()
	{
		//Get everything ready -1 because of the index (0)
		byte[] MyByteMap = MnesicSurface.MyInput.GetImage((int)TimeLineSlider.value - 1);
		// The texture is created at the size of this step's image, so images may differ in size
		// from step to step. A new Texture2D is made on every call.
		int[] MyByteMapDims = MnesicSurface.MyInput.GetImageDims((int)TimeLineSlider.value - 1);
		SurfaceObjectControllerScript.SetImage(new Texture2D(MyByteMapDims[0], MyByteMapDims[1]), MyByteMap);
	}









	//Redraw the vectors and everything
	public void RedrawVectors()
	{
		//Get the vectors type
		SurfaceObjectControllerScript.SetVectorsType(VectorsTypeStatesButton.GetState());
		//Get the color
		GlobalUtilities.ColorCode MyColor = (GlobalUtilities.ColorCode)VectorsColorStatesButton.GetState();
		// The vector colour is the ColorCode from the colour button's state, at full alpha. The
		// default state set in StartMe is 10.
		SurfaceObjectControllerScript.SetVectorsColors(GlobalUtilitiesScript.GetColor(MyColor, 1));

		//Redraw the vectors
		SurfaceObjectControllerScript.UpdateVectors((int)TimeLineSlider.value - 1, true); //Need to take 1 as offset, because the vectors, image and etc. start new with 0
	}








	//Redraw the neurons anf activations
	public void RedrawNeurons()
	{
		//Get the transition type (vNeurons)
		SurfaceObjectControllerScript.SetVNeuronsType(NeurTransTypeStatesButton.GetState());
		//Get the colors (neurons)
		GlobalUtilities.ColorCode SColor = (GlobalUtilities.ColorCode)NeurColorStartColorStatesButton.GetState();
		GlobalUtilities.ColorCode EColor = (GlobalUtilities.ColorCode)NeurColorEndColorStatesButton.GetState();
		// The neuron colour mode and its start and end colours are applied before UpdateNeurons,
		// so the redraw uses the current button states.
		SurfaceObjectControllerScript.SetNeuronColors(NeurColorTypeStatesButton.GetState(), GlobalUtilitiesScript.GetColor(SColor, 1), GlobalUtilitiesScript.GetColor(EColor, 1));

		//Redraw the neurons
		SurfaceObjectControllerScript.UpdateNeurons((int)TimeLineSlider.value - 1, true);
	}







	#region "Plots"
	//Plot Everything!
	//Do this using JustUpdate to avoid redoing the visuals
	private void PlotEverything(bool JustUpdate)
	{
		// The arrays are rebuilt on every call, even with JustUpdate. The new arrays reach the
		// plots only when JustUpdate is false, so an update keeps the series the plots already
		// hold.
		SetPlotsArrays(JustUpdate); //SetPlotsArrays
		//Draw/Update
		DrawNeuronCountPlot(JustUpdate);
		DrawConsumptionlot(JustUpdate);
		DrawEEnergyPlot(JustUpdate);
		DrawMEnergyPlot(JustUpdate);
	}



	//Toggle Plot
	//Neuron Count
	public void ToggleNeuronCountPlot()
	{
		// A plot's object is shown only while its button is lit, and it is redrawn fully when
		// turned on. The Draw method returns early while the button is unlit.
		NeuronCountObject.SetActive(PlotNeurCountButton.MyButtonState == BasicButton.ButtonStates.Lit);
		DrawNeuronCountPlot(false);
	}
	//Energy Consumption
	public void ToggleConsumptionlot()
	{
		ConsumptionObject.SetActive(PlotConsumtionButton.MyButtonState == BasicButton.ButtonStates.Lit);
		DrawConsumptionlot(false);
	}
	//Electric Energy
	public void ToggleEEnergyPlot()
	{
		EEnergyObject.SetActive(PlotEEnergyButton.MyButtonState == BasicButton.ButtonStates.Lit);
		DrawEEnergyPlot(false);
	}
	//Magnetic Energy
	public void ToggleMEnergyPlot()
	{
		MEnergyObject.SetActive(PlotMEnergyButton.MyButtonState == BasicButton.ButtonStates.Lit);
		DrawMEnergyPlot(false);
	}



	//Draw the Neuron Count Plot
	private void DrawNeuronCountPlot(bool JustUpdate)
	{
		// Hidden plots are neither redrawn nor have their cursor moved, so toggling one on must
		// redraw it fully.
		if (PlotNeurCountButton.MyButtonState != BasicButton.ButtonStates.Lit)
			return;
		// A full redraw is done only when the series changed. Otherwise only the cursor is moved,
		// to the 0-based step (value-1) out of maxValue.
		if (!JustUpdate)
			NeuronCountPlot.UpdatePlot();
		//Move the slider
		NeuronCountPlot.SetSlider(TimeLineSlider.value - 1, TimeLineSlider.maxValue);
	}



	//Draw the Energy Consumption Plot
	public void DrawConsumptionlot(bool JustUpdate)
	{
		if (PlotConsumtionButton.MyButtonState != BasicButton.ButtonStates.Lit)
			return;
		if (!JustUpdate)
			ConsumptionPlot.UpdatePlot();
		//Move the slider
		ConsumptionPlot.SetSlider(TimeLineSlider.value - 1, TimeLineSlider.maxValue);
	}



	//Draw the Electric Energy Plot
	public void DrawEEnergyPlot(bool JustUpdate)
	{
		if (PlotEEnergyButton.MyButtonState != BasicButton.ButtonStates.Lit)
			return;
		if (!JustUpdate)
			EEnergyPlot.UpdatePlot();
		//Move the slider
		EEnergyPlot.SetSlider(TimeLineSlider.value - 1, TimeLineSlider.maxValue);
	}



	//Draw the Magnetic Energy Plot
	public void DrawMEnergyPlot(bool JustUpdate)
	{
		if (PlotMEnergyButton.MyButtonState != BasicButton.ButtonStates.Lit)
			return;
		if (!JustUpdate)
			MEnergyPlot.UpdatePlot();
		//Move the slider
		MEnergyPlot.SetSlider(TimeLineSlider.value - 1, TimeLineSlider.maxValue);
	}








	//SetPlotsArrays
	//A helper function that fills in the arrays for the plots (X, Count, ElectricEnergy, MagneticEnergy)
	private void SetPlotsArrays(bool JustUpdate)
	{
		//aliases
		int AllData = (int)TimeLineSlider.maxValue;
		// With no data, a two-point all-zero series is used, so the plots still have something to
		// draw.
		bool Empty = AllData == 0;
		int CurrTime = (int)TimeLineSlider.value;

		//Initialise Arrays
		if (Empty)
		{
			//We didn't even set the surface yet, so make simple sample
			AllPlotsValuesX = new float[2];
			PlotValuesYNC = new float[2];
			PlotValuesYCO = new float[2];
			PlotValuesYEE = new float[2];
			PlotValuesYME = new float[2];
			for (int i = 0; i < 2; i++)
			{
				AllPlotsValuesX[i] = 0; PlotValuesYNC[i] = 0;
				PlotValuesYCO[i] = 0; PlotValuesYEE[i] = 0;
				PlotValuesYME[i] = 0;
			}
		}
		else {
			//We do, so read the actual data
			AllPlotsValuesX = new float[AllData];
			PlotValuesYNC = new float[AllData];
			PlotValuesYCO = new float[AllData];
			PlotValuesYEE = new float[AllData];
			PlotValuesYME = new float[AllData];
			for (int i = 0; i < AllData; i++)
			{
				// X is the 0-based step index, matching the value-1 offset used for the plot
				// cursors.
				AllPlotsValuesX[i] = i;
				//First, check if we do not have any data - because the surface is the default one
				if (SurfaceObjectControllerScript.DefaultNLoad)
				{
					PlotValuesYNC[i] = 0;
					PlotValuesYCO[i] = 0;
					PlotValuesYEE[i] = 0;
					PlotValuesYME[i] = 0;
					continue;
				}
				//Now, where there is data, insert it
				PlotValuesYNC[i] = MySurface.MyResults.NeuronsSources[i].Count;
				PlotValuesYCO[i] = MySurface.MyResults.ConsumedEnergy[i];
				PlotValuesYEE[i] = MySurface.MyResults.TotalElectricEnergy[i];
				PlotValuesYME[i] = MySurface.MyResults.TotalMagneticEnergy[i];
			}
		}
		//Put Them in the plots
		if (!JustUpdate)
		{
			// Each plot is reset to a single series that references these arrays directly.
			NeuronCountPlot.PhaseSpacePlot.Clear(); NeuronCountPlot.PhaseSpacePlot.Add(new SimplestPlot.PhaseSpaceClass());
			NeuronCountPlot.PhaseSpacePlot[0].MyColor = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Celest, 1);
			NeuronCountPlot.PhaseSpacePlot[0].XValues = AllPlotsValuesX; NeuronCountPlot.PhaseSpacePlot[0].YValues = PlotValuesYNC;
			ConsumptionPlot.PhaseSpacePlot.Clear(); ConsumptionPlot.PhaseSpacePlot.Add(new SimplestPlot.PhaseSpaceClass());
			ConsumptionPlot.PhaseSpacePlot[0].MyColor = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Celest, 1);
			ConsumptionPlot.PhaseSpacePlot[0].XValues = AllPlotsValuesX; ConsumptionPlot.PhaseSpacePlot[0].YValues = PlotValuesYCO;
			EEnergyPlot.PhaseSpacePlot.Clear(); EEnergyPlot.PhaseSpacePlot.Add(new SimplestPlot.PhaseSpaceClass());
			EEnergyPlot.PhaseSpacePlot[0].MyColor = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Celest, 1);
			EEnergyPlot.PhaseSpacePlot[0].XValues = AllPlotsValuesX; EEnergyPlot.PhaseSpacePlot[0].YValues = PlotValuesYEE;
			MEnergyPlot.PhaseSpacePlot.Clear(); MEnergyPlot.PhaseSpacePlot.Add(new SimplestPlot.PhaseSpaceClass());
			MEnergyPlot.PhaseSpacePlot[0].MyColor = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Celest, 1);
			MEnergyPlot.PhaseSpacePlot[0].XValues = AllPlotsValuesX; MEnergyPlot.PhaseSpacePlot[0].YValues = PlotValuesYME;
		}
	}






	//Prepare Plots' Basics
	private void PreparePlotsBasics()
	{
		//The Resolutions
		var MyResolution = new Vector2(200, 150);
		//Font Size
		int MyFontSize = 9;
		//Neurons
		NeuronCountPlot.StartMe(); NeuronCountPlot.SetResolution(MyResolution); NeuronCountPlot.FontSize = MyFontSize;
		NeuronCountPlot.BackGroundColor = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Black, 0.2f);
		NeuronCountPlot.MyPlotType = SimplestPlot.PlotType.PhaseSpace;
		//Consumption
		ConsumptionPlot.StartMe(); ConsumptionPlot.SetResolution(MyResolution); ConsumptionPlot.FontSize = MyFontSize;
		ConsumptionPlot.BackGroundColor = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Black, 0.2f);
		ConsumptionPlot.MyPlotType = SimplestPlot.PlotType.PhaseSpace;
		//EEnergy
		EEnergyPlot.StartMe(); EEnergyPlot.SetResolution(MyResolution); EEnergyPlot.FontSize = MyFontSize;
		EEnergyPlot.BackGroundColor = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Black, 0.2f);
		EEnergyPlot.MyPlotType = SimplestPlot.PlotType.PhaseSpace;
		//MEnergy
		MEnergyPlot.StartMe(); MEnergyPlot.SetResolution(MyResolution); MEnergyPlot.FontSize = MyFontSize;
		MEnergyPlot.BackGroundColor = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Black, 0.2f);
		MEnergyPlot.MyPlotType = SimplestPlot.PlotType.PhaseSpace;
	}
	#endregion



}
