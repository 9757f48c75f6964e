/*
 * Drives a side-by-side comparison of two surfaces, a main and a secondary, over a shared timeline
 * of input steps. Surfaces arrive through PrepareMainSurfaceToAdd and
 * PrepareSecondarySurfaceToAdd, which raise ready flags. Update waits until both surfaces are
 * evaluated against the current input, or are defaults, then sizes the slider and draws once.
 * After that, the slider, the step buttons and the frame-counted autoplay all move one 1-based
 * timeline value. That value becomes a 0-based step index for images, vectors, neurons and the
 * four two-line plots. StartMe must run first, since every other method uses the references it
 * looks up.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using MnesicSurfaceContainer;

public class CompareController : MonoBehaviour
{
    private GlobalController GlobalControllerScript;
    private GlobalUtilities GlobalUtilitiesScript;
    private InputDefinitionController InputDefinitionControllerScript;
    private GeneticsController GeneticsControllerScript;
    private PreviewController PreviewControllerScript;
    private SurfaceObjectController MainSurfaceObjectControllerScript;
    public SurfaceObjectController SecondarySurfaceObjectControllerScript;

    /// <summary>
    /// The two surfaces being compared. Either may be the global default surface; then the matching
    /// object controller's DefaultNLoad is true and that surface's plot lines are zeros.
    /// </summary>
    private MnesicSurface MainSurface;
    private MnesicSurface SecondarySurface;

    /// <summary>
    /// Timeline in 1-based steps: min 1 and max the input's step count, or 0..0 when there are no
    /// steps. Every draw subtracts 1 from its value to index step data.
    /// </summary>
    public Slider TimeLineSlider;
    private Text TimeLineText;
    public BasicButton PlotNeurCountButton;
    public BasicButton PlotConsumtionButton;
    public BasicButton PlotEEnergyButton;
    public BasicButton PlotMEnergyButton;

    private BasicButton StepBackwardButton;
    private BasicButton StepForwardButton;
    private BasicButton PlayButton;
    /// <summary>
    /// State 1 means autoplay is on; Update reads it every frame.
    /// </summary>
    private InternalButtonStates PlayStatesButton;
    private BasicButton SpeedButton;
    /// <summary>
    /// Its state picks the autoplay speed; see the frame interval computed in Update.
    /// </summary>
    public InternalButtonStates SpeedStatesButton;
    public BasicButton LoopButton;

    private SimplestPlot NeuronCountPlot;
    private SimplestPlot ConsumptionPlot;
    private SimplestPlot EEnergyPlot;
    private SimplestPlot MEnergyPlot;
    private GameObject NeuronCountObject;
    private GameObject ConsumptionObject;
    private GameObject EEnergyObject;
    private GameObject MEnergyObject;

    /// <summary>
    /// Plot data rebuilt by SetPlotsArrays: one shared X array of step indices and, for each
    /// quantity, one Y array per surface. Length equals the step count, or 2 when there are no
    /// steps.
    /// </summary>
    private float[] AllPlotsValuesX;
    private float[] MainPlotValuesYNC;
    private float[] MainPlotValuesYCO;
    private float[] MainPlotValuesYEE;
    private float[] MainPlotValuesYME;
    private float[] SecondaryPlotValuesYNC;
    private float[] SecondaryPlotValuesYCO;
    private float[] SecondaryPlotValuesYEE;
    private float[] SecondaryPlotValuesYME;

    /// <summary>
    /// Set by the Prepare methods once a surface has been handed over. Update clears both after it
    /// lays out the comparison, so that work runs once per pair.
    /// </summary>
    public bool MainCheckIfSurfaceIsReady = false;
    public bool SecondaryCheckIfSurfaceIsReady = false;

    /// <summary>
    /// Frames since the last autoplay step; reset to 0 after each step.
    /// </summary>
    private int FramesCounter = 0;

    /// <summary>
    /// Finds every collaborator by scene name and by child index under this panel and its parent,
    /// so the hierarchy order must match. Children 0 to 9 of this object hold the slider group and
    /// buttons; children 1 to 4 of the parent hold the four plots. SetSlider(0) with no data only
    /// writes the "0/0" label, then the plots are configured.
    /// </summary>
    public void StartMe()
    {
        GlobalControllerScript = GameObject.Find("Controller").GetComponent<GlobalController>();
        GlobalUtilitiesScript = GameObject.Find("Controller").GetComponent<GlobalUtilities>();
        InputDefinitionControllerScript = GameObject.Find("MainCanvas").transform.GetChild(1).GetComponent<InputDefinitionController>();
        GeneticsControllerScript = GameObject.Find("MainCanvas").transform.GetChild(3).GetComponent<GeneticsController>();
        PreviewControllerScript = GameObject.Find("MainCanvas").transform.GetChild(4).GetComponent<PreviewController>();
        MainSurfaceObjectControllerScript = GameObject.Find("3DObjectMain").GetComponent<SurfaceObjectController>();
        SecondarySurfaceObjectControllerScript = GameObject.Find("3DObjectSecondary").GetComponent<SurfaceObjectController>();   
        TimeLineSlider = transform.GetChild(0).GetChild(1).GetComponent <Slider>();
        TimeLineText = transform.GetChild(0).GetChild(2).GetComponent<Text>(); 
        LoopButton = transform.GetChild(1).GetComponent<BasicButton>();
        StepBackwardButton = transform.GetChild(2).GetComponent<BasicButton>();
        StepForwardButton = transform.GetChild(3).GetComponent<BasicButton>();
        PlayButton = transform.GetChild(4).GetComponent<BasicButton>();
        PlayStatesButton = transform.GetChild(4).GetComponent<InternalButtonStates>();
        SpeedButton = transform.GetChild(5).GetComponent<BasicButton>();
        SpeedStatesButton = transform.GetChild(5).GetComponent<InternalButtonStates>();
        PlotNeurCountButton = transform.GetChild(6).GetComponent<BasicButton>();
        PlotConsumtionButton = transform.GetChild(7).GetComponent<BasicButton>();
        PlotEEnergyButton = transform.GetChild(8).GetComponent<BasicButton>();
        PlotMEnergyButton = transform.GetChild(9).GetComponent<BasicButton>();
        NeuronCountPlot = transform.parent.GetChild(1).GetComponent<SimplestPlot>();
        ConsumptionPlot = transform.parent.GetChild(2).GetComponent<SimplestPlot>();
        EEnergyPlot = transform.parent.GetChild(3).GetComponent<SimplestPlot>();
        MEnergyPlot = transform.parent.GetChild(4).GetComponent<SimplestPlot>();
        NeuronCountObject = transform.parent.GetChild(1).gameObject;
        ConsumptionObject = transform.parent.GetChild(2).gameObject;
        EEnergyObject = transform.parent.GetChild(3).gameObject;
        MEnergyObject = transform.parent.GetChild(4).gameObject;
        
        SetSlider(0);
        PreparePlotsBasics();
        // Leaves the compare panel switched off once set up.
        GlobalControllerScript.PanelOnOff(GlobalController.GuiGlobalState.Compare, false);
    }

    public void Update()
    {
        // Both surfaces must have been handed over; until the block below runs, their error
        // messages are refreshed every frame.
        if (MainCheckIfSurfaceIsReady && SecondaryCheckIfSurfaceIsReady)
        {
            GeneticsControllerScript.ShowSurfaceErrorMessage(MainSurface);
            GeneticsControllerScript.ShowSurfaceErrorMessage(SecondarySurface);
            // A surface counts as current when it was evaluated after the input last changed, or
            // when it is the default surface.
            if (MainSurface.LastEvaluated > MnesicSurface.MyInput.LastModified || MainSurfaceObjectControllerScript.DefaultNLoad)
            {
                if (SecondarySurface.LastEvaluated > MnesicSurface.MyInput.LastModified || SecondarySurfaceObjectControllerScript.DefaultNLoad)
                {
                    // Clearing the flags first makes this block run only once per pair of surfaces
                    // handed over.
                    MainCheckIfSurfaceIsReady = false;
                    SecondaryCheckIfSurfaceIsReady = false;
                    SetSurfaces();
                    
                    InputDefinitionControllerScript.CreateEnable(true);
                    // Stats show for both surfaces when both are loaded, and for the main one
                    // alone when only the secondary is a default. They are not shown when the main
                    // is a default.
                    if (!MainSurfaceObjectControllerScript.DefaultNLoad && !SecondarySurfaceObjectControllerScript.DefaultNLoad)
                    {
                        GeneticsControllerScript.UpdateSurfaceStats(false, MainSurface, SecondarySurface);
                    }
                    else if(!MainSurfaceObjectControllerScript.DefaultNLoad)
                    {
                        GeneticsControllerScript.UpdateSurfaceStats(false, MainSurface);
                    }
                }
            }
        }
        // Autoplay advances one step forward every InterSpeed frames, so speed depends on frame
        // rate.
        if (PlayStatesButton.GetState() == 1)
        {
            // Frames between autoplay steps: speed state 0 gives 32, 1 gives 22 and 2 gives 12, so
            // a higher state plays faster.
            int InterSpeed = ((10 * (3 - SpeedStatesButton.GetState()))) + 2;
            this.FramesCounter++;
            // Using >= rather than == keeps autoplay going when the speed changes to a shorter
            // interval while the counter is already past it.
            if (FramesCounter >= InterSpeed)
            {
                Step(true);
                FramesCounter = 0;
            }
        }
    }
    /// <summary>
    /// Moves the timeline one step and redraws the views at the new step. Plots only move their
    /// markers (PlotEverything(true)), since their data does not depend on the current step.
    /// </summary>
    public void Step(bool Forward)
    {
        // Does nothing when there are no steps. It also does nothing when the move would leave the
        // range 1..max with looping off, meaning the loop button is unlit.
        if ((TimeLineSlider.maxValue == 0) || (TimeLineSlider.value <= 1 && !Forward && LoopButton.MyButtonState == BasicButton.ButtonStates.Unlit) || (TimeLineSlider.value == TimeLineSlider.maxValue && Forward && LoopButton.MyButtonState == BasicButton.ButtonStates.Unlit))
        {
            return;
        }
        // With looping on, stepping past the end writes 0; the slider clamps that to its minValue
        // of 1. For max 10, step 10 forward becomes 1.
        if (TimeLineSlider.value == TimeLineSlider.maxValue && Forward)
        {
           TimeLineSlider.value = 0;
        }
        else if (Forward)
        {
            TimeLineSlider.value++;
        }
        else if (TimeLineSlider.value == 1)
        {
            TimeLineSlider.value = TimeLineSlider.maxValue;
        }
        else
        {
            TimeLineSlider.value--;
        }
        // Keeps the preview panel on the same step as this timeline.
        PreviewControllerScript.FakeStep((int)TimeLineSlider.value);
        if (TimeLineSlider.maxValue != 0)
        {
            UpadateImage();
            RedrawVectors();
            RedrawNeurons();
        }
        PlotEverything(true);
    }
    /// <summary>
    /// Sets the timeline from outside. Fake=true makes SliderUpdated refresh only the label, so the
    /// preview is not stepped again. Only the images are redrawn, not the vectors, neurons or
    /// plots.
    /// </summary>
    public void FakeStep(int CurrStep)
    {
        TimeLineSlider.value = CurrStep;
        SliderUpdated(true);
        if (TimeLineSlider.maxValue != 0)
        {
            UpadateImage();
        }
    }
    /// <summary>
    /// Lays out a new comparison: sizes the slider to the input's step count, calls SetSurface(0)
    /// on both object controllers, then rebuilds the plots fully before drawing the current step.
    /// </summary>
    private void SetSurfaces()
    {
        // SetSlider already runs SliderUpdated, which draws the current step before the
        // controllers are reset; the lines below then redraw it.
        SetSlider(MnesicSurface.MyInput.GetTotalSteps());
        MainSurfaceObjectControllerScript.SetSurface(0);
        SecondarySurfaceObjectControllerScript.SetSurface(0);

        PlotEverything(false);
        if (TimeLineSlider.maxValue != 0)
        {
            UpadateImage();
            RedrawVectors();
            RedrawNeurons();
        }
    }
    /// <summary>
    /// Rebuilds the plots and redraws the current step without touching the slider range.
    /// </summary>
    private void SetSecondarySurface(MnesicSurface NewSurface = null)
    {
        PlotEverything(false);
        if (TimeLineSlider.maxValue != 0)
        {
            UpadateImage();
            RedrawVectors();
            RedrawNeurons();
        }
    }
    /// <summary>
    /// Sets the timeline range. With steps, the range is 1..Max, so slider values match 1-based
    /// step numbers; with none it is 0..0. The label, and the views when there are steps, are then
    /// refreshed.
    /// </summary>
    public void SetSlider(int Max)
    {
        if (Max == 0)
        {
            TimeLineSlider.minValue = 0;
        }
        else
        {
            TimeLineSlider.minValue = 1;
        }
        TimeLineSlider.maxValue = Max;
        SliderUpdated();
    }
    /// <summary>
    /// Takes the surface to show as main; null selects the global default surface. DefaultNLoad
    /// marks the default, so its stats are skipped and its plot lines are zeros. Either way, the
    /// main ready flag is raised for Update.
    /// </summary>
    public void PrepareMainSurfaceToAdd(object Data)
    {
        if (Data != null)
        {
            MainSurface = (MnesicSurface)Data;
            MainSurfaceObjectControllerScript.SetSurface(MainSurface);
            MainSurfaceObjectControllerScript.DefaultNLoad = false;
        }
        else
        {
            MainSurface = GlobalControllerScript.DefaultSurface;
            MainSurfaceObjectControllerScript.SetSurface(MainSurface);
            MainSurfaceObjectControllerScript.DefaultNLoad = true;
        }
        MainCheckIfSurfaceIsReady = true;
    }
    /// <summary>
    /// Works like the main version, but a loaded secondary surface is also evaluated here when
    /// needed. The evaluation uses the score function and parameters currently chosen in the
    /// genetics panel.
    /// </summary>
    public void PrepareSecondarySurfaceToAdd(object Data)
    {
        if (Data != null)
        {
            SecondarySurface = (MnesicSurface)Data;
            SecondarySurfaceObjectControllerScript.SetSurface(SecondarySurface);
            SecondarySurfaceObjectControllerScript.DefaultNLoad = false;
            // && binds tighter than ||. Evaluation starts when the results predate the input's
            // last change and no run is in progress, or when there are no results at all.
            if (SecondarySurface.LastEvaluated < MnesicSurface.MyInput.LastModified && !SecondarySurface.Running || SecondarySurface.MyResults == null)
            {
                int MyScore = GeneticsControllerScript.GetMyScoreFunction();
                float[] MyParams = GeneticsControllerScript.GetMyScoreParams();
                Vector3Short MyDims = SecondarySurface.GetGranularity();
                // Fresh results sized to the surface's granularity in X, Y and Z and to the
                // input's step count, so per-step data can be indexed 0..steps-1.
                MnesicSurfaceResults MyResults = new MnesicSurfaceResults();
                MyResults.ResetDimentions(MyDims.X, MyDims.Y, MyDims.Z, MnesicSurface.MyInput.GetTotalSteps());

                var MyData = new OperationData(OperationTypes.Evaluate, MyScore, MyParams, true, MyResults, new System.Random(), 0);
                // Update lays out the comparison only once this surface's LastEvaluated is later
                // than the input's LastModified.
                SecondarySurface.Execute(MyData);
            }
        }
        else
        {
            SecondarySurface = GlobalControllerScript.DefaultSurface;
            SecondarySurfaceObjectControllerScript.SetSurface(SecondarySurface);
            SecondarySurfaceObjectControllerScript.DefaultNLoad = true;
        }
        SecondaryCheckIfSurfaceIsReady = true;
    }
    public void SliderUpdated(bool Fake = false)
    {
        // The label shows current/max, for example "3/10".
        TimeLineText.text = ((int)TimeLineSlider.value) + "/" + ((int)TimeLineSlider.maxValue).ToString();
        // Fake calls stop at the label. Real slider moves also step the preview, redraw both views
        // and move the plot markers.
        if (TimeLineSlider.maxValue != 0 && !Fake)
        {
            PreviewControllerScript.FakeStep((int)TimeLineSlider.value);
            UpadateImage();
            RedrawVectors();
            RedrawNeurons();
            PlotEverything(true);
        }
    }
    /// <summary>
    /// Fetches the input image for the current 0-based step. Each surface view gets its own new
    /// Texture2D of that size, filled from the same raw data.
    /// </summary>
    public void UpadateImage()
    {
        var RawTexture = MnesicSurface.MyInput.GetImage((int)TimeLineSlider.value - 1);
        int[] Dims;
        Dims = MnesicSurface.MyInput.GetImageDims((int)TimeLineSlider.value - 1);
        MainSurfaceObjectControllerScript.SetImage(new Texture2D(Dims[0], Dims[1]), RawTexture);
        SecondarySurfaceObjectControllerScript.SetImage(new Texture2D(Dims[0], Dims[1]), RawTexture);
    }
    /// <summary>
    /// Copies the vector display type and color chosen on the preview panel's state buttons onto
    /// both views, so the comparison matches the preview, then redraws vectors at the current step.
    /// </summary>
    public void RedrawVectors()
    {
        MainSurfaceObjectControllerScript.SetVectorsType(PreviewControllerScript.VectorsTypeStatesButton.GetState());
        var MyCode = (GlobalUtilities.ColorCode)PreviewControllerScript.VectorsColorStatesButton.GetState();
        MainSurfaceObjectControllerScript.SetVectorsColors(GlobalUtilitiesScript.GetColor(MyCode));
        MainSurfaceObjectControllerScript.UpdateVectors((int)TimeLineSlider.value - 1, true);

        SecondarySurfaceObjectControllerScript.SetVectorsType(PreviewControllerScript.VectorsTypeStatesButton.GetState());
        MyCode = (GlobalUtilities.ColorCode)PreviewControllerScript.VectorsColorStatesButton.GetState();
        SecondarySurfaceObjectControllerScript.SetVectorsColors(GlobalUtilitiesScript.GetColor(MyCode));
        SecondarySurfaceObjectControllerScript.UpdateVectors((int)TimeLineSlider.value - 1, true);
    }
    /// <summary>
    /// Works like RedrawVectors, for neurons. Transition type, color mode, and start and end colors
    /// come from the preview panel and go to both views.
    /// </summary>
    public void RedrawNeurons()
    {
        MainSurfaceObjectControllerScript.SetVNeuronsType(PreviewControllerScript.NeurTransTypeStatesButton.GetState());
        var MyCode = (GlobalUtilities.ColorCode)PreviewControllerScript.NeurColorStartColorStatesButton.GetState();
        var MyEndCode = (GlobalUtilities.ColorCode)PreviewControllerScript.NeurColorEndColorStatesButton.GetState();
        MainSurfaceObjectControllerScript.SetNeuronColors(PreviewControllerScript.NeurColorTypeStatesButton.GetState(), GlobalUtilitiesScript.GetColor(MyCode), GlobalUtilitiesScript.GetColor(MyEndCode));
        MainSurfaceObjectControllerScript.UpdateNeurons((int)TimeLineSlider.value - 1, true);

        SecondarySurfaceObjectControllerScript.SetVNeuronsType(PreviewControllerScript.NeurTransTypeStatesButton.GetState());
        MyCode = (GlobalUtilities.ColorCode)PreviewControllerScript.NeurColorStartColorStatesButton.GetState();
        MyEndCode = (GlobalUtilities.ColorCode)PreviewControllerScript.NeurColorEndColorStatesButton.GetState();
        SecondarySurfaceObjectControllerScript.SetNeuronColors(PreviewControllerScript.NeurColorTypeStatesButton.GetState(), GlobalUtilitiesScript.GetColor(MyCode), GlobalUtilitiesScript.GetColor(MyEndCode));
        SecondarySurfaceObjectControllerScript.UpdateNeurons((int)TimeLineSlider.value - 1, true);
        
    }
    /// <summary>
    /// JustUpdate=false rebuilds the plot series and replots; true only moves each visible plot's
    /// marker to the current step. The data arrays are refilled in both cases.
    /// </summary>
    private void PlotEverything(bool JustUpdate)
    {
        SetPlotsArrays(JustUpdate);
        DrawNeuronCountPlot(JustUpdate);
        DrawConsumptionlot(JustUpdate);
        DrawEEnergyPlot(JustUpdate);
        DrawMEnergyPlot(JustUpdate);
    }
    /// <summary>
    /// Shows or hides the plot to match its button, then does a full redraw so a plot that was
    /// hidden picks up the current series. A hidden plot returns early in its Draw method.
    /// </summary>
    public void ToggleNeuronCountPlot()
    {
        NeuronCountObject.SetActive(PlotNeurCountButton.MyButtonState == BasicButton.ButtonStates.Lit);
        DrawNeuronCountPlot(false);
    }
    public void ToggleConsumptionlot()
    {
        ConsumptionObject.SetActive(PlotConsumtionButton.MyButtonState == BasicButton.ButtonStates.Lit);
        DrawConsumptionlot(false);
    }
    public void ToggleEEnergyPlot()
    {
        EEnergyObject.SetActive(PlotEEnergyButton.MyButtonState == BasicButton.ButtonStates.Lit);
        DrawEEnergyPlot(false);
    }
    public void ToggleMEnergyPlot()
    {
        MEnergyObject.SetActive(PlotMEnergyButton.MyButtonState == BasicButton.ButtonStates.Lit);
        DrawMEnergyPlot(false);
    }
    /// <summary>
    /// Plots whose button is unlit are skipped. UpdatePlot runs only on a full redraw, while
    /// SetSlider moves the marker to the 0-based current step out of maxValue every time.
    /// </summary>
    private void DrawNeuronCountPlot(bool JustUpdate)
    {
        if (PlotNeurCountButton.MyButtonState != BasicButton.ButtonStates.Lit)
        {
            return;
        }
        if (!JustUpdate)
        {
            NeuronCountPlot.UpdatePlot();
        }

        NeuronCountPlot.SetSlider(TimeLineSlider.value - 1, TimeLineSlider.maxValue);
    }
    /// <summary>
    /// Follows the same pattern as DrawNeuronCountPlot, for the consumption series.
    /// </summary>
    public void DrawConsumptionlot(bool JustUpdate)
    {
        if (PlotConsumtionButton.MyButtonState != BasicButton.ButtonStates.Lit)
        {
            return;
        }
        if (!JustUpdate)
        {
            ConsumptionPlot.UpdatePlot();
        }
        ConsumptionPlot.SetSlider(TimeLineSlider.value - 1, TimeLineSlider.maxValue);
    }
    /// <summary>
    /// Follows the same pattern as DrawNeuronCountPlot, for the electric energy series.
    /// </summary>
    public void DrawEEnergyPlot(bool JustUpdate)
    {
        if (PlotEEnergyButton.MyButtonState != BasicButton.ButtonStates.Lit)
        {
            return;
        }
        if (!JustUpdate)
        {
            EEnergyPlot.UpdatePlot();
        }
        EEnergyPlot.SetSlider(TimeLineSlider.value - 1, TimeLineSlider.maxValue);
    }
    /// <summary>
    /// Follows the same pattern as DrawNeuronCountPlot, for the magnetic energy series.
    /// </summary>
    public void DrawMEnergyPlot(bool JustUpdate)
    {
        if (PlotMEnergyButton.MyButtonState != BasicButton.ButtonStates.Lit)
        {
            return;
        }
        if (!JustUpdate)
        {
            MEnergyPlot.UpdatePlot();
        }
        MEnergyPlot.SetSlider(TimeLineSlider.value - 1, TimeLineSlider.maxValue);
    }
    /// <summary>
    /// Refills all plot arrays from the two surfaces' results. Index i is the 0-based step, so a
    /// slider max of 10 gives arrays of length 10 with X values 0..9.
    /// </summary>
    private void SetPlotsArrays(bool JustUpdate)
    {
        int MaxTime = (int)TimeLineSlider.maxValue;
        bool NoValues = false;
        // With no steps, each array holds two zero points, so every plot still gets a series to
        // draw.
        if (MaxTime == 0)
        {
            NoValues = true;
        }
        int CurrTime = (int)TimeLineSlider.value;
        if (NoValues)
        {
            AllPlotsValuesX = new float[2];
            MainPlotValuesYNC = new float[2];
            MainPlotValuesYCO = new float[2];
            MainPlotValuesYEE = new float[2];
            MainPlotValuesYME = new float[2];
            SecondaryPlotValuesYNC = new float[2];
            SecondaryPlotValuesYCO = new float[2];
            SecondaryPlotValuesYEE = new float[2];
            SecondaryPlotValuesYME = new float[2];
            
            for (int i = 0; i < 2; i++)
            {
                AllPlotsValuesX[i] = 0;
                MainPlotValuesYNC[i] = 0;
                MainPlotValuesYCO[i] = 0;
                MainPlotValuesYEE[i] = 0;
                MainPlotValuesYME[i] = 0;
                SecondaryPlotValuesYNC[i] = 0;
                SecondaryPlotValuesYCO[i] = 0;
                SecondaryPlotValuesYEE[i] = 0;
                SecondaryPlotValuesYME[i] = 0;
            }
        }
        else
        {
            AllPlotsValuesX = new float[MaxTime];
            MainPlotValuesYNC = new float[MaxTime];
            MainPlotValuesYCO = new float[MaxTime];
            MainPlotValuesYEE = new float[MaxTime];
            MainPlotValuesYME = new float[MaxTime];
            SecondaryPlotValuesYNC = new float[MaxTime];
            SecondaryPlotValuesYCO = new float[MaxTime];
            SecondaryPlotValuesYEE = new float[MaxTime];
            SecondaryPlotValuesYME = new float[MaxTime];

            for (int i = 0; i < MaxTime; i++)
            {
                AllPlotsValuesX[i] = i;
                // A default surface's results are not read; its lines are flat zeros.
                if (MainSurfaceObjectControllerScript.DefaultNLoad)
                {
                    MainPlotValuesYNC[i] = 0;
                    MainPlotValuesYCO[i] = 0;
                    MainPlotValuesYEE[i] = 0;
                    MainPlotValuesYME[i] = 0;
                }
                else
                {
                    // Neuron count is the size of the step's NeuronsSources entry; the other three
                    // values are read per step from the results arrays.
                    MainPlotValuesYNC[i] = MainSurface.MyResults.NeuronsSources[i].Count;
                    MainPlotValuesYCO[i] = MainSurface.MyResults.ConsumedEnergy[i];
                    MainPlotValuesYEE[i] = MainSurface.MyResults.TotalElectricEnergy[i];
                    MainPlotValuesYME[i] = MainSurface.MyResults.TotalMagneticEnergy[i];

                }
                if (SecondarySurfaceObjectControllerScript.DefaultNLoad)
                {
                    SecondaryPlotValuesYNC[i] = 0;
                    SecondaryPlotValuesYCO[i] = 0;
                    SecondaryPlotValuesYEE[i] = 0;
                    SecondaryPlotValuesYME[i] = 0;
                }
                else
                {
                    SecondaryPlotValuesYNC[i] = SecondarySurface.MyResults.NeuronsSources[i].Count;
                    SecondaryPlotValuesYCO[i] = SecondarySurface.MyResults.ConsumedEnergy[i];
                    SecondaryPlotValuesYEE[i] = SecondarySurface.MyResults.TotalElectricEnergy[i];
                    SecondaryPlotValuesYME[i] = SecondarySurface.MyResults.TotalMagneticEnergy[i];
                }
            }
        }
        // Only a full redraw reattaches the series: each plot gets main in Celest and secondary in
        // Pink, all sharing one X array. On JustUpdate, the plots keep the arrays attached at the
        // last full redraw.
        if (!JustUpdate)
        {
            NeuronCountPlot.PhaseSpacePlot.Clear();
            NeuronCountPlot.PhaseSpacePlot.Add(new SimplestPlot.PhaseSpaceClass());
            NeuronCountPlot.PhaseSpacePlot.Add(new SimplestPlot.PhaseSpaceClass());
            NeuronCountPlot.PhaseSpacePlot[0].MyColor = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Celest);
            NeuronCountPlot.PhaseSpacePlot[0].XValues = AllPlotsValuesX;
            NeuronCountPlot.PhaseSpacePlot[0].YValues = MainPlotValuesYNC;
            NeuronCountPlot.PhaseSpacePlot[1].MyColor = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Pink);
            NeuronCountPlot.PhaseSpacePlot[1].XValues = AllPlotsValuesX;
            NeuronCountPlot.PhaseSpacePlot[1].YValues = SecondaryPlotValuesYNC;

            ConsumptionPlot.PhaseSpacePlot.Clear();
            ConsumptionPlot.PhaseSpacePlot.Add(new SimplestPlot.PhaseSpaceClass());
            ConsumptionPlot.PhaseSpacePlot.Add(new SimplestPlot.PhaseSpaceClass());
            ConsumptionPlot.PhaseSpacePlot[0].MyColor = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Celest);
            ConsumptionPlot.PhaseSpacePlot[0].XValues = AllPlotsValuesX;
            ConsumptionPlot.PhaseSpacePlot[0].YValues = MainPlotValuesYCO;
            ConsumptionPlot.PhaseSpacePlot[1].MyColor = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Pink);
            ConsumptionPlot.PhaseSpacePlot[1].XValues = AllPlotsValuesX;
            ConsumptionPlot.PhaseSpacePlot[1].YValues = SecondaryPlotValuesYCO;

            EEnergyPlot.PhaseSpacePlot.Clear();
            EEnergyPlot.PhaseSpacePlot.Add(new SimplestPlot.PhaseSpaceClass());
            EEnergyPlot.PhaseSpacePlot.Add(new SimplestPlot.PhaseSpaceClass());
            EEnergyPlot.PhaseSpacePlot[0].MyColor = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Celest);
            EEnergyPlot.PhaseSpacePlot[0].XValues = AllPlotsValuesX;
            EEnergyPlot.PhaseSpacePlot[0].YValues = MainPlotValuesYEE;
            EEnergyPlot.PhaseSpacePlot[1].MyColor = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Pink);
            EEnergyPlot.PhaseSpacePlot[1].XValues = AllPlotsValuesX;
            EEnergyPlot.PhaseSpacePlot[1].YValues = SecondaryPlotValuesYEE;

            MEnergyPlot.PhaseSpacePlot.Clear();
            MEnergyPlot.PhaseSpacePlot.Add(new SimplestPlot.PhaseSpaceClass());
            MEnergyPlot.PhaseSpacePlot.Add(new SimplestPlot.PhaseSpaceClass());
            MEnergyPlot.PhaseSpacePlot[0].MyColor = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Celest);
            MEnergyPlot.PhaseSpacePlot[0].XValues = AllPlotsValuesX;
            MEnergyPlot.PhaseSpacePlot[0].YValues = MainPlotValuesYME;
            MEnergyPlot.PhaseSpacePlot[1].MyColor = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Pink);
            MEnergyPlot.PhaseSpacePlot[1].XValues = AllPlotsValuesX;
            MEnergyPlot.PhaseSpacePlot[1].YValues = SecondaryPlotValuesYME;
        }
    }

    /// <summary>
    /// Configures the four plots identically: 200x150 resolution, font size 9, a black background
    /// from GetColor with 0.2, and the phase-space type. Each series is then drawn from its X and Y
    /// arrays. StartMe runs this once, before any data exists.
    /// </summary>
    private void PreparePlotsBasics()
    {
        Vector2 PlotResolution = new Vector2(200f, 150f);
        int FontSize = 9;
        NeuronCountPlot.StartMe();
        NeuronCountPlot.SetResolution(PlotResolution);
        NeuronCountPlot.FontSize = FontSize;
        NeuronCountPlot.BackGroundColor = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Black, 0.2f);
        NeuronCountPlot.MyPlotType = SimplestPlot.PlotType.PhaseSpace;

        ConsumptionPlot.StartMe();
        ConsumptionPlot.SetResolution(PlotResolution);
        ConsumptionPlot.FontSize = FontSize;
        ConsumptionPlot.BackGroundColor = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Black, 0.2f);
        ConsumptionPlot.MyPlotType = SimplestPlot.PlotType.PhaseSpace;

        EEnergyPlot.StartMe();
        EEnergyPlot.SetResolution(PlotResolution);
        EEnergyPlot.FontSize = FontSize;
        EEnergyPlot.BackGroundColor = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Black, 0.2f);
        EEnergyPlot.MyPlotType = SimplestPlot.PlotType.PhaseSpace;

        MEnergyPlot.StartMe();
        MEnergyPlot.SetResolution(PlotResolution);
        MEnergyPlot.FontSize = FontSize;
        MEnergyPlot.BackGroundColor = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Black, 0.2f);
        MEnergyPlot.MyPlotType = SimplestPlot.PlotType.PhaseSpace;
    }
}
