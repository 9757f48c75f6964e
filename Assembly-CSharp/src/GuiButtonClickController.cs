/*
 * Routes each UI button click to the controller that owns the action, choosing the action by the
 * clicked GameObject's name. Start resolves all collaborators once, by scene object names and from
 * components on the panels assigned in the Inspector, so ButtonPressed relies on Start having run.
 * The five panel buttons under the action panel act as an exclusive group: pressing one unlights
 * the others and switches the global GUI state. The remaining cases forward to the input, surface,
 * genetics, preview and compare controllers. An exception thrown while handling a click is written
 * to the genetics console instead of escaping the UI event.
 */
using UnityEngine;
using UnityEngine.UI;
using MnesicSurfaceContainer;

using System.IO;

/// <summary>
/// Handles Buttons in the object panel
/// </summary>
public class GuiButtonClickController : MonoBehaviour
{
    private Camera MyCamera;
    /// <summary>
    /// Both come from this same GameObject, so this component must sit beside GlobalUtilities and
    /// GlobalController; otherwise they stay null and the Save and panel cases throw into the catch
    /// block.
    /// </summary>
    private GlobalUtilities GlobalUtilitiesScript;
    private GlobalController GlobalControllerScript;
    private InputDefinitionController InputDefinitionControllerScript;
    private SurfaceDefinitionController SurfaceDefinitionControllerScript;
    /// <summary>
    /// Both surface viewers are updated by the preview toggle cases, so a visibility change reaches
    /// the main and the secondary object together.
    /// </summary>
    private SurfaceObjectController MainSurfaceScript;
    private SurfaceObjectController SecondarySurfaceScript;
    private GeneticsController GeneticsControllerScript;
    private PreviewController PreviewControllerScript;
    private CompareController CompareControllerScript;

    /// <summary>
    /// Parent of the panel-selection buttons. Its children 0 to 5 are addressed by index, so
    /// reordering them in the hierarchy changes which button each case unlights.
    /// </summary>
    private Transform ActioPanel;

    // Panels
    public GameObject InputPanel;
    /// <summary>
    /// Assigned in the Inspector. Start reads a controller component from each one, so a missing
    /// panel reference makes Start throw, and the lookups after it never run.
    /// </summary>
    public GameObject SurfacePanel;
    public GameObject GeneticsPanel;
    public GameObject PreviewPanel;
    public GameObject ComparePanel;

    /// <summary>
    /// The lookups happen once, here. The GameObject.Find names must match the scene exactly,
    /// because a failed Find returns null and the GetComponent call that follows then throws.
    /// </summary>
    void Start()
    {
        MyCamera = GameObject.Find("CameraMain").GetComponent<Camera>();
        // The action panel is the first child of the first child of MainCanvas, so the canvas
        // hierarchy must keep that shape for the panel buttons to be reached.
        ActioPanel = GameObject.Find("MainCanvas").transform.GetChild(0).GetChild(0);
        MainSurfaceScript = GameObject.Find("3DObjectMain").GetComponent<SurfaceObjectController>();
        SecondarySurfaceScript = GameObject.Find("3DObjectSecondary").GetComponent<SurfaceObjectController>();

        GlobalUtilitiesScript = GetComponent<GlobalUtilities>();
        GlobalControllerScript = GetComponent<GlobalController>();
        InputDefinitionControllerScript = InputPanel.GetComponent<InputDefinitionController>();
        SurfaceDefinitionControllerScript = SurfacePanel.GetComponent<SurfaceDefinitionController>();
        GeneticsControllerScript = GeneticsPanel.GetComponent<GeneticsController>();
        PreviewControllerScript = PreviewPanel.GetComponent<PreviewController>();
        CompareControllerScript = ComparePanel.GetComponent<CompareController>();
    }

    /// <summary>
    /// Takes care of all pushed buttons.
    /// </summary>
    /// <param name="ButtonObj">Object that triggered the click</param>
    public void ButtonPressed(GameObject ButtonObj)
    {
        // Every case runs inside this try. A missing component, a bad child index or a failing
        // controller call therefore ends up as an error line in the genetics console rather than
        // an unhandled exception.
        try
        {
            // Clicks from a button in the Disabled state are ignored by every case below. The
            // clicked object must carry a BasicButton; otherwise this access throws and the click
            // is reported as an error.
            if (ButtonObj.GetComponent<BasicButton>().MyButtonState ==
                BasicButton.ButtonStates.Disabled)
            {
                return;
            }

            // Dispatch is by GameObject name, so a renamed button falls to the default case and
            // does nothing. HoverController matches the same names to choose its tooltips.
            switch (ButtonObj.name)
            {
                // This button is child 0 of the action panel, so children 1 to 5 are forced unlit.
                // The clicked button's state is read as it stands when this runs. If it is Unlit,
                // the global state becomes Input; any other state sets None. For example, a click
                // while the button is Lit sets None.
                case "ButtonInputDefinition":
                    {
                        // Panel Buttons
                        ActioPanel.GetChild(1).GetComponent<BasicButton>().ForceLit(false);
                        ActioPanel.GetChild(2).GetComponent<BasicButton>().ForceLit(false);
                        ActioPanel.GetChild(3).GetComponent<BasicButton>().ForceLit(false);
                        ActioPanel.GetChild(4).GetComponent<BasicButton>().ForceLit(false);
                        ActioPanel.GetChild(5).GetComponent<BasicButton>().ForceLit(false);

                        if (ButtonObj.GetComponent<BasicButton>().MyButtonState == BasicButton.ButtonStates.Unlit)
                        {
                            GlobalControllerScript.SetState(GlobalController.GuiGlobalState.Input);
                        }
                        else
                        {
                            GlobalControllerScript.SetState(GlobalController.GuiGlobalState.None);
                        }
                    }
                    break;
                #region Surface Definition
                // Same pattern as the input button, with this one as child 1. Children 0 and 2 to
                // 5 are unlit, and the state switches between Surface and None.
                case "ButtonMnesicSurface":
                    {
                        // Panel Buttons

                        ActioPanel.GetChild(0).GetComponent<BasicButton>().ForceLit(false);
                        ActioPanel.GetChild(2).GetComponent<BasicButton>().ForceLit(false);
                        ActioPanel.GetChild(3).GetComponent<BasicButton>().ForceLit(false);
                        ActioPanel.GetChild(4).GetComponent<BasicButton>().ForceLit(false);
                        ActioPanel.GetChild(5).GetComponent<BasicButton>().ForceLit(false);

                        if (ButtonObj.GetComponent<BasicButton>().MyButtonState == BasicButton.ButtonStates.Unlit)
                        {
                            GlobalControllerScript.SetState(GlobalController.GuiGlobalState.Surface);
                        }
                        else
                        {
                            GlobalControllerScript.SetState(GlobalController.GuiGlobalState.None);
                        }
                    }
                    break;
                #endregion
                // Same pattern with this button as child 2. Children 0, 1 and 3 to 5 are unlit,
                // and the state switches between Genetics and None.
                case "ButtonGeneticParams":
                    {
                        // Panel Buttons
                        ActioPanel.GetChild(0).GetComponent<BasicButton>().ForceLit(false);
                        ActioPanel.GetChild(1).GetComponent<BasicButton>().ForceLit(false);
                        ActioPanel.GetChild(3).GetComponent<BasicButton>().ForceLit(false);
                        ActioPanel.GetChild(4).GetComponent<BasicButton>().ForceLit(false);
                        ActioPanel.GetChild(5).GetComponent<BasicButton>().ForceLit(false);

                        if (ButtonObj.GetComponent<BasicButton>().MyButtonState == BasicButton.ButtonStates.Unlit)
                        {
                            GlobalControllerScript.SetState(GlobalController.GuiGlobalState.Genetics);
                        }
                        else
                        {
                            GlobalControllerScript.SetState(GlobalController.GuiGlobalState.None);
                        }
                    }
                    break;
                // Same pattern with this button as child 3. Children 0 to 2, 4 and 5 are unlit,
                // and the state switches between Preview and None.
                case "ButtonPreview":
                    {
                        // Panel Buttons
                        ActioPanel.GetChild(0).GetComponent<BasicButton>().ForceLit(false);
                        ActioPanel.GetChild(1).GetComponent<BasicButton>().ForceLit(false);
                        ActioPanel.GetChild(2).GetComponent<BasicButton>().ForceLit(false);
                        ActioPanel.GetChild(4).GetComponent<BasicButton>().ForceLit(false);
                        ActioPanel.GetChild(5).GetComponent<BasicButton>().ForceLit(false);

                        if (ButtonObj.GetComponent<BasicButton>().MyButtonState == BasicButton.ButtonStates.Unlit)
                        {
                            GlobalControllerScript.SetState(GlobalController.GuiGlobalState.Preview);
                        }
                        else
                        {
                            GlobalControllerScript.SetState(GlobalController.GuiGlobalState.None);
                        }
                    }
                    break;
                // Same pattern with this button as child 4, switching between Compare and None.
                // Child 5 is unlit by every panel case but has no panel case of its own.
                case "ButtonCompare":
                    {
                        // Panel Buttons
                        ActioPanel.GetChild(0).GetComponent<BasicButton>().ForceLit(false);
                        ActioPanel.GetChild(1).GetComponent<BasicButton>().ForceLit(false);
                        ActioPanel.GetChild(2).GetComponent<BasicButton>().ForceLit(false);
                        ActioPanel.GetChild(3).GetComponent<BasicButton>().ForceLit(false);
                        ActioPanel.GetChild(5).GetComponent<BasicButton>().ForceLit(false);

                        if (ButtonObj.GetComponent<BasicButton>().MyButtonState == BasicButton.ButtonStates.Unlit)
                        {
                            GlobalControllerScript.SetState(GlobalController.GuiGlobalState.Compare);
                        }
                        else
                        {
                            GlobalControllerScript.SetState(GlobalController.GuiGlobalState.None);
                        }
                    }
                    break;
                case "ButtonInfo":
                    {
                        // The pdf consists of two files, so i couldn't merge it to one resource, build again is easier.
                        string Name = "QualiaSeekerDoc";
                        string RelativePath = Application.dataPath;
                        // The document is extracted on first use. If no file of that name exists
                        // under the data folder's Resources directory, the bytes of the TextAsset
                        // with the same name are written there. Later clicks find the file and
                        // skip the write.
                        if (!File.Exists(RelativePath + "/Resources/" + Name + ".pdf"))
                        {
                            // If the resource is missing or is not a TextAsset, bindata is null,
                            // so the write throws and the click is reported as an error.
                            TextAsset bindata = Resources.Load(Name, typeof(TextAsset)) as TextAsset;
                            File.WriteAllBytes(RelativePath + "/Resources/"  + Name + ".pdf", bindata.bytes);
                        }

                        // Runs whether or not the file was just written, handing the file path to
                        // OpenURL so the system opens it.
                        Application.OpenURL(RelativePath + "/Resources/" + Name + ".pdf");
                    }
                    break;
                // The console line is appended before Quit. In the Unity editor Quit has no
                // effect, so only the message appears there.
                case "ButtonExit":
                    GeneticsControllerScript.AppendToConsole("Exiting...",
                                                            GlobalUtilities.Severities.Info);
                    Application.Quit();
                    break;
                case "ButtonSave":
                    {
                        // Logged before Save is called, so the line appears even if Save throws.
                        GeneticsControllerScript.AppendToConsole("Saving Current state.",
                                                                 GlobalUtilities.Severities.Info);
                        GlobalUtilitiesScript.Save();
                    }
                    break;
                case "Input_SelectAll":
                    {
                        // The state of the input panel's child 9 decides the direction: Unlit
                        // deselects all images, and any other state selects them all. The index is
                        // fixed, so moving that child changes which button is read.
                        if (InputPanel.transform.GetChild(9).GetComponent<BasicButton>().MyButtonState ==
                            BasicButton.ButtonStates.Unlit)
                        {
                            InputDefinitionControllerScript.DeselectAllImages();
                        }
                        else
                        {
                            InputDefinitionControllerScript.SelectAllImages();
                        }
                    }
                    break;
                case "Input_UpButton":
                    // Nothing is passed from here; the input controller's own selection decides
                    // which image moves.
                    InputDefinitionControllerScript.MoveImageUp();
                    break;
                case "Input_DownButton":
                    InputDefinitionControllerScript.MoveImageDown();
                    break;
                case "Input_RecycleButton":
                    break;
                case "Input_KeepButton":
                    // Builds the input object from the images currently chosen in the input panel.
                    InputDefinitionControllerScript.CreateInputObject();
                    break;
                case "Surface_ActivationFunctionButton":
                    // Only notifies the surface controller that neuron parameters changed; no
                    // value is passed from here.
                    SurfaceDefinitionControllerScript.NeuronParamsChanged();
                    break;
                // Genetics Stuff
                #region Genetics Stuff
                case "Genetics_ResetFromExample":
                    GeneticsControllerScript.ResetPopulationFromExample();
                    break;
                case "Genetics_ResetPopulation":
                    GeneticsControllerScript.ResetPopulation();
                    break;
                case "Genetics_StepButton":
                    GeneticsControllerScript.StepGeneration();
                    break;
                case "Genetics_StartStopButton":
                    // The start/stop button keeps a numeric state in InternalButtonStates. State 1
                    // starts the run, and any other value stops it; for example, 0 calls Stop.
                    if (ButtonObj.GetComponent<InternalButtonStates>().GetState() == 1)
                    {
                        GeneticsControllerScript.Run();
                    }
                    else
                    {
                        GeneticsControllerScript.Stop();
                    }
                    break;
                case "Genetics_PlotButton":
                    GeneticsControllerScript.DoPlotsStuff();
                    break;
                #endregion
                // Radio Buttons
                #region Radio Buttons
                case "RadioCS":
                    // The radio's parent is attached with the "RadioSelector" component.
                    ButtonObj.transform.parent.GetComponent<RadioSelector>().SomeoneGotClicked(ButtonObj);
                    break;
                // Identical to RadioCS: the parent's RadioSelector receives the clicked object and
                // handles the selection among its children.
                case "RadioCPP":
                    // The radio's parent is attached with the "RadioSelector" component.
                    ButtonObj.transform.parent.GetComponent<RadioSelector>().SomeoneGotClicked(ButtonObj);
                    break;
                #endregion
                // Preview Stuff
                #region Preview Stuff
            #region Preview Stuff - Transparencies
                case "Preview_VectorTypeButton":
                    // Changes to vector type and vector color both go through the same full vector
                    // redraw on the compare controller.
                    CompareControllerScript.RedrawVectors();
                    break;
                case "Preview_VectorColorButton":
                    CompareControllerScript.RedrawVectors();
                    break;
                case "Preview_ToggleVectors":
                    // Only the vector flag changes; the image, neuron and illustration values are
                    // passed back as the surface already holds them. The frame index is the
                    // timeline slider value truncated to int, minus one. A slider at 5 gives frame
                    // 4, and 3.7 gives 2.
                    MainSurfaceScript.SetVisibilities(MainSurfaceScript.ImageShowing,
                                                     PreviewControllerScript.ToggleVectorsButton.MyButtonState == BasicButton.ButtonStates.Lit,
                                                     MainSurfaceScript.NeuronsShowing,
                                                     MainSurfaceScript.Illustration,
                                                     (int)PreviewControllerScript.TimeLineSlider.value - 1);

                    // The secondary surface gets the same vector flag and frame index, so both
                    // views stay in step.
                    SecondarySurfaceScript.SetVisibilities(SecondarySurfaceScript.ImageShowing,
                                                     PreviewControllerScript.ToggleVectorsButton.MyButtonState == BasicButton.ButtonStates.Lit,
                                                     SecondarySurfaceScript.NeuronsShowing,
                                                     SecondarySurfaceScript.Illustration,
                                                     (int)PreviewControllerScript.TimeLineSlider.value - 1);
                    break;
            #endregion
            #region Preview Stuff - Neurons
                // Changes to neuron transparency type, color type and either color button all
                // trigger the same neuron redraw.
                case "Preview_TransTypeButton":
                    CompareControllerScript.RedrawNeurons();
                    break;
                case "Preview_ColorTypeButton":
                    CompareControllerScript.RedrawNeurons();
                    break;
                case "Preview_ColorButton1":
                    CompareControllerScript.RedrawNeurons();
                    break;
                case "Preview_ColorButton2":
                    CompareControllerScript.RedrawNeurons();
                    break;
                case "Preview_ToggleNeurons":
                    // Works like the vector toggle, but only the neuron flag changes. The frame
                    // index again comes from the preview timeline slider minus one.
                    MainSurfaceScript.SetVisibilities(MainSurfaceScript.ImageShowing,
                                                     MainSurfaceScript.VectorsShowing,
                                                     PreviewControllerScript.ToggleNeuronsButton.MyButtonState == BasicButton.ButtonStates.Lit,
                                                     MainSurfaceScript.Illustration,
                                                     (int)PreviewControllerScript.TimeLineSlider.value - 1);

                    SecondarySurfaceScript.SetVisibilities(SecondarySurfaceScript.ImageShowing,
                                                     SecondarySurfaceScript.VectorsShowing,
                                                     PreviewControllerScript.ToggleNeuronsButton.MyButtonState == BasicButton.ButtonStates.Lit,
                                                     SecondarySurfaceScript.Illustration,
                                                     (int)PreviewControllerScript.TimeLineSlider.value - 1);
                    break;
            #endregion
                case "Preview_StepBackwardButton":
                    // false steps one frame backward and true steps forward.
                    PreviewControllerScript.Step(false);
                    break;
                case "Preview_StepForwardButton":
                    PreviewControllerScript.Step(true);
                    break;
                case "Preview_SpeedButton":
                    // The preview speed button changes the speed button held by the compare
                    // controller, passing -1. The compare speed case below does the reverse.
                    CompareControllerScript.SpeedStatesButton.SetState(-1);
                    break;
                case "Preview_LoopButton":
                    // Flips the compare controller's loop button. Any state other than Unlit,
                    // Disabled included, becomes Unlit.
                    if (CompareControllerScript.LoopButton.MyButtonState ==
                        BasicButton.ButtonStates.Unlit)
                    {
                        CompareControllerScript.LoopButton.SetState(BasicButton.ButtonStates.Lit);
                    }
                    else
                    {
                        CompareControllerScript.LoopButton.SetState(BasicButton.ButtonStates.Unlit);
                    }
                    break;
                case "Preview_PlotNeuronCountButton":
                    {
                        // The button state is flipped first. Then both controllers toggle their
                        // neuron-count plot, so the preview and compare plots switch together
                        // whichever button was pressed.
                        if (CompareControllerScript.PlotNeurCountButton.MyButtonState == BasicButton.ButtonStates.Unlit)
                        {
                            CompareControllerScript.PlotNeurCountButton.SetState(BasicButton.ButtonStates.Lit);
                        }
                        else
                        {
                            CompareControllerScript.PlotNeurCountButton.SetState(BasicButton.ButtonStates.Unlit);
                        }
                        CompareControllerScript.ToggleNeuronCountPlot();
                        PreviewControllerScript.ToggleNeuronCountPlot();
                    }
                    break;
                // Same flip-then-toggle sequence for the consumption plot on both controllers. The
                // electric and magnetic energy cases below repeat it for their own plots.
                case "Preview_PlotConsumptionButton":
                    {
                        if (CompareControllerScript.PlotConsumtionButton.MyButtonState == BasicButton.ButtonStates.Unlit)
                        {
                            CompareControllerScript.PlotConsumtionButton.SetState(BasicButton.ButtonStates.Lit);
                        }
                        else
                        {
                            CompareControllerScript.PlotConsumtionButton.SetState(BasicButton.ButtonStates.Unlit);
                        }
                        CompareControllerScript.ToggleConsumptionlot();
                        PreviewControllerScript.ToggleConsumptionlot();
                    }
                    break;
                case "Preview_PlotEEnergyButton":
                    {
                        if (CompareControllerScript.PlotEEnergyButton.MyButtonState == BasicButton.ButtonStates.Unlit)
                        {
                            CompareControllerScript.PlotEEnergyButton.SetState(BasicButton.ButtonStates.Lit);
                        }
                        else
                        {
                            CompareControllerScript.PlotEEnergyButton.SetState(BasicButton.ButtonStates.Unlit);
                        }
                        CompareControllerScript.ToggleEEnergyPlot();
                        PreviewControllerScript.ToggleEEnergyPlot();
                    }
                    break;
                case "Preview_ProtMEnergyButton":
                    {
                        if (CompareControllerScript.PlotMEnergyButton.MyButtonState == BasicButton.ButtonStates.Unlit)
                        {
                            CompareControllerScript.PlotMEnergyButton.SetState(BasicButton.ButtonStates.Lit);
                        }
                        else
                        {
                            CompareControllerScript.PlotMEnergyButton.SetState(BasicButton.ButtonStates.Unlit);
                        }
                        CompareControllerScript.ToggleMEnergyPlot();
                        PreviewControllerScript.ToggleMEnergyPlot();
                    }
                    break;
                #endregion
                // Compare
                #region Compare
                case "Compare_StepBackwardButton":
                    // Compare stepping works like preview stepping: false steps back, true steps
                    // forward.
                    CompareControllerScript.Step(false);
                    break;
                case "Compare_StepForwardButton":
                    CompareControllerScript.Step(true);
                    break;
                case "Compare_SpeedButton":
                    // The compare speed button changes the preview controller's speed button,
                    // again passing -1.
                    PreviewControllerScript.SpeedStatesButton.SetState(-1);
                    break;
                case "Compare_LoopButton":
                    // Flips the preview controller's loop button; any state other than Unlit
                    // becomes Unlit.
                    if (PreviewControllerScript.LoopButton.MyButtonState ==
                        BasicButton.ButtonStates.Unlit)
                    {
                        PreviewControllerScript.LoopButton.SetState(BasicButton.ButtonStates.Lit);
                    }
                    else
                    {
                        PreviewControllerScript.LoopButton.SetState(BasicButton.ButtonStates.Unlit);
                    }
                    break;
                // Each compare plot button flips the preview controller's matching button and then
                // toggles that plot on both controllers, mirroring the preview cases above.
                case "Compare_PlotNeuronCountButton":
                    {
                        if (PreviewControllerScript.PlotNeurCountButton.MyButtonState == BasicButton.ButtonStates.Unlit)
                        {
                            PreviewControllerScript.PlotNeurCountButton.SetState(BasicButton.ButtonStates.Lit);
                        }
                        else
                        {
                            PreviewControllerScript.PlotNeurCountButton.SetState(BasicButton.ButtonStates.Unlit);
                        }
                        CompareControllerScript.ToggleNeuronCountPlot();
                        PreviewControllerScript.ToggleNeuronCountPlot();
                    }
                    break;
                case "Compare_PlotConsumptionButton":
                    {
                        if (PreviewControllerScript.PlotConsumtionButton.MyButtonState == BasicButton.ButtonStates.Unlit)
                        {
                            PreviewControllerScript.PlotConsumtionButton.SetState(BasicButton.ButtonStates.Lit);
                        }
                        else
                        {
                            PreviewControllerScript.PlotConsumtionButton.SetState(BasicButton.ButtonStates.Unlit);
                        }
                        CompareControllerScript.ToggleConsumptionlot();
                        PreviewControllerScript.ToggleConsumptionlot();
                    }
                    break;
                case "Compare_PlotEEnergyButton":
                    {
                        if (PreviewControllerScript.PlotEEnergyButton.MyButtonState == BasicButton.ButtonStates.Unlit)
                        {
                            PreviewControllerScript.PlotEEnergyButton.SetState(BasicButton.ButtonStates.Lit);
                        }
                        else
                        {
                            PreviewControllerScript.PlotEEnergyButton.SetState(BasicButton.ButtonStates.Unlit);
                        }
                        CompareControllerScript.ToggleEEnergyPlot();
                        PreviewControllerScript.ToggleEEnergyPlot();
                    }
                    break;
                case "Compare_ProtMEnergyButton":
                    {
                        if (PreviewControllerScript.PlotMEnergyButton.MyButtonState == BasicButton.ButtonStates.Unlit)
                        {
                            PreviewControllerScript.PlotMEnergyButton.SetState(BasicButton.ButtonStates.Lit);
                        }
                        else
                        {
                            PreviewControllerScript.PlotMEnergyButton.SetState(BasicButton.ButtonStates.Unlit);
                        }
                        CompareControllerScript.ToggleMEnergyPlot();
                        PreviewControllerScript.ToggleMEnergyPlot();
                    }
                    break;
                #endregion
                // Names with no case, including objects that only have a hover text, end here and
                // change nothing.
                default:
                    break;
            }
        }
        // A failed action is reported instead of doing nothing silently.
        catch (System.Exception exc)
        {
            // Only the exception message is logged, with Error severity; the stack trace is
            // dropped and the click has no further effect.
            GeneticsControllerScript.AppendToConsole(exc.Message, GlobalUtilities.Severities.Error);
            return;
        }
    }

    /// <summary>
    /// Separate from GlobalUtilities.Severities, which is the type every console call in this class
    /// uses.
    /// </summary>
    public enum Severities { Info, Warning, Exception };
}
