/*
 * Runs a panel-based UI scene. Start finds the two surface renderers and five panel controllers,
 * switches every panel on before calling the controllers' StartMe methods, loads saved data and
 * then enters the None state. SetState chooses one panel to show and marks every other panel as
 * closing. Each frame, MovePanels slides the shown panel open and folds the closing ones away.
 * Update also passes per-frame work to the preview and compare controllers once their surfaces are
 * ready. UpdateSurfaceSelections maps the genetics selection onto the preview and compare surface
 * slots by queuing thread-pool work items.
 */
using UnityEngine;
using UnityEngine.UI;
using MnesicSurfaceContainer;
using System.IO;
using System;

public class GlobalController : MonoBehaviour
{
    #region Public Variables
    /// <summary>
    /// None shows no panel; each other value names the single panel that SetState shows and
    /// MovePanels slides open.
    /// </summary>
    public enum GuiGlobalState { None, Input, Surface, Genetics, Preview, Compare };

    public Population MyPopulation;

    public GameObject ActionPanel;  //Just a reference for coloring purposes.
    public GameObject InputPanel;
    public GameObject SurfacePanel;
    public GameObject GeneticsPanel;
    public GameObject PreviewPanel;
    /// <summary>
    /// Its CompareController sits on the panel's first child, not on the panel itself; see the
    /// lookup in Start.
    /// </summary>
    public GameObject ComparePanel;
    public MnesicSurface DefaultSurface;
    #endregion

    #region Private Variables
    private SurfaceObjectController MainSurfaceScript;
    /// <summary>
    /// Both are found by object name in Start. The secondary surface gets a true first visibility
    /// flag only in the Compare state.
    /// </summary>
    private SurfaceObjectController SecondarySurfaceScript;

    private GlobalUtilities GlobalUtilitiesScript;
    private InputDefinitionController InputDefinitionControllerScript;
    private SurfaceDefinitionController SurfaceDefinitionControllerScript;
    private GeneticsController GeneticsControllerScript;
    private PreviewController PreviewControllerScript;
    private CompareController CompareControllerScript;

    public GuiGlobalState MyGuiGlobalState;

    /// <summary>
    /// A true flag makes MovePanels shrink that panel each frame until it deactivates. SetState
    /// sets all five and then clears the one it shows.
    /// </summary>
    private bool InputPanelClosing, SurfacePanelClosing, GeneticsPanelClosing, PreviewPanelClosing, ComparePanelClosing;

    /// <summary>
    /// Used as the Lerp factor Time.deltaTime * SlidingSpeed, which Vector2.Lerp clamps to 1. For
    /// example, at 60 fps the factor is 10/60 ≈ 0.167, so each frame covers about a sixth of the
    /// remaining distance.
    /// </summary>
    public float SlidingSpeed = 10;    //bigger means faster.
    /// <summary>
    /// Anchors are fractions of the parent canvas. Panels slide vertically between AnchorTop and
    /// AnchorBottom. Genetics and Compare open to AnchorRightFull, while the other panels stop at
    /// AnchorRight.
    /// </summary>
    private float AnchorTop = .9220001f, AnchorBottom = .018f, AnchorLeft = .007407408f, AnchorRight = .5166296f, AnchorRightFull = .9919873f;
    #endregion

    // Use this for initialization
    void Start()
    {
        #region Scripts and States
        GlobalUtilitiesScript = GetComponent<GlobalUtilities>();
        MainSurfaceScript = GameObject.Find("3DObjectMain").GetComponent<SurfaceObjectController>();
        SecondarySurfaceScript = GameObject.Find("3DObjectSecondary").GetComponent<SurfaceObjectController>();
        // The panel controllers are fetched by fixed child index 1 to 5 under MainCanvas, so
        // reordering those children changes which component each lookup finds.
        InputDefinitionControllerScript = GameObject.Find("MainCanvas").transform.GetChild(1).GetComponent<InputDefinitionController>();
        SurfaceDefinitionControllerScript = GameObject.Find("MainCanvas").transform.GetChild(2).GetComponent<SurfaceDefinitionController>();
        GeneticsControllerScript = GameObject.Find("MainCanvas").transform.GetChild(3).GetComponent<GeneticsController>();
        PreviewControllerScript = GameObject.Find("MainCanvas").transform.GetChild(4).GetComponent<PreviewController>();
        CompareControllerScript = GameObject.Find("MainCanvas").transform.GetChild(5).GetChild(0).GetComponent<CompareController>();

        // All panels are switched on before the StartMe calls. SetState(None) at the end leaves
        // every panel flagged as closing, so MovePanels then folds each one away and deactivates
        // it.
        PanelOnOff(GuiGlobalState.Input, true);
        PanelOnOff(GuiGlobalState.Surface, true);
        PanelOnOff(GuiGlobalState.Genetics, true);
        PanelOnOff(GuiGlobalState.Preview, true);
        PanelOnOff(GuiGlobalState.Compare, true);

        GeneticsControllerScript.StartMe();
        PreviewControllerScript.StartMe();
        SurfaceDefinitionControllerScript.StartMe();
        InputDefinitionControllerScript.StartMe();
        CompareControllerScript.StartMe();

        MainSurfaceScript.StartMe();
        // Null is the same argument UpdateSurfaceSelections passes when nothing is selected, and
        // it reports that case as the default surface.
        PreviewControllerScript.PrepareSurfaceToAdd(null);
        SecondarySurfaceScript.StartMe();
        CompareControllerScript.PrepareMainSurfaceToAdd(null);
        GlobalUtilitiesScript.Load();
        CompareControllerScript.PrepareSecondarySurfaceToAdd(null);
        // An empty message sent with ClearAll severity empties the genetics console.
        GeneticsControllerScript.AppendToConsole(string.Empty, GlobalUtilities.Severities.ClearAll);
        SetState(GuiGlobalState.None);
        #endregion
    }

    void Update()
    {

        MovePanels();

        // Surfaces are prepared on pool threads by UpdateSurfaceSelections, so the ready flags are
        // polled here every frame before the main thread touches them.
        if (PreviewControllerScript.CheckIfSurfaceIsReady == true)
        {
            PreviewControllerScript.Update();
        }
        // Compare work waits until both its main and secondary surfaces report ready.
        if (CompareControllerScript.MainCheckIfSurfaceIsReady == true && CompareControllerScript.SecondaryCheckIfSurfaceIsReady == true)
        {
            CompareControllerScript.Update();
        }
        if (SurfaceDefinitionControllerScript.GraphicsReady == true)
        {
            // This repeats on every frame for as long as GraphicsReady stays true.
            SurfaceDefinitionControllerScript.SetGPUUIs();
        }
    }

    #region GUI Related Functions
    /// <summary>
    /// Snaps the chosen panel to a zero-height strip at AnchorTop, with anchorMin and anchorMax y
    /// both at AnchorTop; MovePanels then grows it downward. Calling this with the current state
    /// restarts the slide from the top.
    /// </summary>
    public void SetState(GuiGlobalState NewGuiState)
    {
        MyGuiGlobalState = NewGuiState;
        // Every panel is flagged closing first, so a previously open panel folds away once the
        // matching case clears only its own flag. None clears none of them.
        InputPanelClosing = true;
        SurfacePanelClosing = true;
        GeneticsPanelClosing = true;
        PreviewPanelClosing = true;
        ComparePanelClosing = true;
        switch (MyGuiGlobalState)
        {
            case GuiGlobalState.Input:
                MainSurfaceScript.SetVisibilities(true, false, false, true);
                SecondarySurfaceScript.SetVisibilities(false, false, false, true);
                InputPanel.SetActive(true);
                InputPanelClosing = false;
                InputPanel.GetComponent<RectTransform>().anchorMin = new Vector2(AnchorLeft, AnchorTop);
                InputPanel.GetComponent<RectTransform>().anchorMax = new Vector2(AnchorRight, AnchorTop);
                // Zeroing offsetMax keeps the top-right corner exactly on the anchors, with no
                // pixel inset.
                InputPanel.GetComponent<RectTransform>().offsetMax = Vector2.zero;
     
                // Only the first time the Input panel opens, the folder is set to the saved
                // ImagesPosition if that directory exists, and to Application.dataPath otherwise.
                if (InputDefinitionControllerScript.FolderNeverSet)
                {
                    if (Directory.Exists(GlobalUtilitiesScript.MyGameData.ImagesPosition))
                    {
                        InputPanel.GetComponent<InputDefinitionController>().ChangeFolder(GlobalUtilitiesScript.MyGameData.ImagesPosition);
                    }
                    else
                    {
                        InputPanel.GetComponent<InputDefinitionController>().ChangeFolder(Application.dataPath);
                    }
                }
                break;
            case GuiGlobalState.Surface:
                MainSurfaceScript.SetVisibilities(true, true, true, true);
                SecondarySurfaceScript.SetVisibilities(false, false, false, true);
                SurfacePanel.SetActive(true);
                SurfacePanelClosing = false;
                SurfacePanel.GetComponent<RectTransform>().anchorMin = new Vector2(AnchorLeft, AnchorTop);
                SurfacePanel.GetComponent<RectTransform>().anchorMax = new Vector2(AnchorRight, AnchorTop);
                SurfacePanel.GetComponent<RectTransform>().offsetMax = Vector2.zero;
                break;
            case GuiGlobalState.Genetics:
                MainSurfaceScript.SetVisibilities(true, true, true, true);
                SecondarySurfaceScript.SetVisibilities(false, false, false, true);
                GeneticsPanel.SetActive(true);
                GeneticsPanelClosing = false;
                GeneticsPanel.GetComponent<RectTransform>().anchorMin = new Vector2(AnchorLeft, AnchorTop);
                GeneticsPanel.GetComponent<RectTransform>().anchorMax = new Vector2(AnchorRightFull, AnchorTop);
                GeneticsPanel.GetComponent<RectTransform>().offsetMax = Vector2.zero;
       
                break;
            case GuiGlobalState.Preview:
                // The vector and neuron flags mirror whether the preview toggle buttons are lit.
                // The last argument is the timeline slider value minus one, so a slider at 1
                // passes 0.
                MainSurfaceScript.SetVisibilities(true, PreviewControllerScript.ToggleVectorsButton.MyButtonState == BasicButton.ButtonStates.Lit, PreviewControllerScript.ToggleNeuronsButton.MyButtonState == BasicButton.ButtonStates.Lit, MainSurfaceScript.DefaultNLoad, (int)PreviewControllerScript.TimeLineSlider.value - 1);
                SecondarySurfaceScript.SetVisibilities(false, false, false, true);
                PreviewPanel.SetActive(true);
                PreviewPanelClosing = false;
                PreviewPanel.GetComponent<RectTransform>().anchorMin = new Vector2(AnchorLeft, AnchorTop);
                PreviewPanel.GetComponent<RectTransform>().anchorMax = new Vector2(AnchorRight, AnchorTop);
                PreviewPanel.GetComponent<RectTransform>().offsetMax = Vector2.zero;
                break;
            case GuiGlobalState.Compare:
                // Both surfaces take their vector and neuron flags from the preview panel's toggle
                // buttons, but their timeline index from the compare slider.
                MainSurfaceScript.SetVisibilities(true, PreviewControllerScript.ToggleVectorsButton.MyButtonState == BasicButton.ButtonStates.Lit, PreviewControllerScript.ToggleNeuronsButton.MyButtonState == BasicButton.ButtonStates.Lit, MainSurfaceScript.DefaultNLoad, (int)CompareControllerScript.TimeLineSlider.value - 1);
                SecondarySurfaceScript.SetVisibilities(true, PreviewControllerScript.ToggleVectorsButton.MyButtonState == BasicButton.ButtonStates.Lit, PreviewControllerScript.ToggleNeuronsButton.MyButtonState == BasicButton.ButtonStates.Lit, SecondarySurfaceScript.DefaultNLoad, (int)CompareControllerScript.TimeLineSlider.value - 1);
                ComparePanel.SetActive(true);
                ComparePanelClosing = false;
                ComparePanel.GetComponent<RectTransform>().anchorMin = new Vector2(AnchorLeft, AnchorTop);
                ComparePanel.GetComponent<RectTransform>().anchorMax = new Vector2(AnchorRightFull, AnchorTop);
                ComparePanel.GetComponent<RectTransform>().offsetMax = Vector2.zero;
                break;
            default:
                // The None state (and any other value) lands here.
                MainSurfaceScript.SetVisibilities(false, false, false, true);
                SecondarySurfaceScript.SetVisibilities(false, false, false, true);
                break;
        }
    }

    /// <summary>
    /// With no selection, all three slots get null. With one selection, the preview and
    /// compare-main slots get it and the secondary slot gets null. With two or more, preview and
    /// compare-main get index 1 and the secondary slot gets index 0, so [A, B] shows B as main and
    /// A as secondary, and any later entries are ignored. The queued items return immediately;
    /// Update picks up the results through the ready flags. The console note is skipped when
    /// JustInputChanged is true.
    /// </summary>
    public void UpdateSurfaceSelections(bool JustInputChanged = false)
    {
        InputDefinitionControllerScript.CreateEnable(false);
        GeneticsControllerScript.AcDeActivateWithExample(false);

        if (GeneticsControllerScript.SelectedSurfaces.Count == 0)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(PreviewControllerScript.PrepareSurfaceToAdd), null);
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(CompareControllerScript.PrepareMainSurfaceToAdd), null);
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(CompareControllerScript.PrepareSecondarySurfaceToAdd), null);
            if (JustInputChanged == false)
            {
                GeneticsControllerScript.AppendToConsole("Set both surfaces to default.");
            }
        }
        else if (GeneticsControllerScript.SelectedSurfaces.Count == 1)
        {
            // The processing message is raised before queuing in the one- and many-selection
            // cases, but not when falling back to null.
            PreviewControllerScript.SurfaceObjectControllerScript.SetProcessingMessage(true);
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(PreviewControllerScript.PrepareSurfaceToAdd), GeneticsControllerScript.SelectedSurfaces[0]);
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(CompareControllerScript.PrepareMainSurfaceToAdd), GeneticsControllerScript.SelectedSurfaces[0]);
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(CompareControllerScript.PrepareSecondarySurfaceToAdd), null);
            if (JustInputChanged == false)
            {
                GeneticsControllerScript.AppendToConsole("Set main surface to " + GeneticsControllerScript.SelectedSurfaces[0].GetName() + " and secondary to default.");
            }
        }
        else
        {
            PreviewControllerScript.SurfaceObjectControllerScript.SetProcessingMessage(true);
            // Only here is the secondary surface prepared from a real selection, so only here does
            // it show the processing message too.
            CompareControllerScript.SecondarySurfaceObjectControllerScript.SetProcessingMessage(true);
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(PreviewControllerScript.PrepareSurfaceToAdd), GeneticsControllerScript.SelectedSurfaces[1]);
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(CompareControllerScript.PrepareMainSurfaceToAdd), GeneticsControllerScript.SelectedSurfaces[1]);
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(CompareControllerScript.PrepareSecondarySurfaceToAdd), GeneticsControllerScript.SelectedSurfaces[0]);
            if (JustInputChanged == false)
            {
                GeneticsControllerScript.AppendToConsole("Set main surface to " + GeneticsControllerScript.SelectedSurfaces[1].GetName() + " and secondary to " + GeneticsControllerScript.SelectedSurfaces[0].GetName() + ".");
            }
        }
    }

    /// <summary>
    /// Keeps selected surfaces whose granularity equals the argument on all three axes. Every other
    /// selected surface has its row button unlit and is dropped from the selection.
    /// </summary>
    public void DeselectIncompatibleSurfaces(Vector3Short Granularity)
    {
        // Iterating backward lets RemoveAt(i) run without shifting entries that have not been
        // visited yet.
        for (int i = GeneticsControllerScript.SelectedSurfaces.Count - 1; i >= 0; i--)
        {
            if (Granularity.X == GeneticsControllerScript.SelectedSurfaces[i].GetGranularity().X && Granularity.Y == GeneticsControllerScript.SelectedSurfaces[i].GetGranularity().Y && Granularity.Z == GeneticsControllerScript.SelectedSurfaces[i].GetGranularity().Z)
            {
                continue;
            }

            // This relies on the row order under KeptList matching the order of KeptSurfaces.
            // Child 2 of the row is the selection button.
            int GeneticsIndex = GeneticsControllerScript.KeptSurfaces.IndexOf(GeneticsControllerScript.SelectedSurfaces[i]);
            GeneticsControllerScript.KeptList.transform.GetChild(GeneticsIndex).GetChild(2).GetComponent<BasicButton>().SetState(BasicButton.ButtonStates.Unlit);
            GeneticsControllerScript.SelectedSurfaces.RemoveAt(i);
        }
    }
    #endregion

    #region Moving panels

    /// <summary>
    /// Only the panel for the current state opens, with its anchorMin y easing from AnchorTop
    /// toward AnchorBottom. Lerp approaches asymptotically, so the target is never reached exactly
    /// and no snap is applied.
    /// </summary>
    private void MovePanels()
    {
        RectTransform r;
        switch (MyGuiGlobalState)
        {
            case GuiGlobalState.Input:
                r = InputPanel.GetComponent<RectTransform>();
                r.anchorMin = Vector2.Lerp(r.anchorMin, new Vector2(AnchorLeft, AnchorBottom), Time.deltaTime * SlidingSpeed);
                // Resetting offsetMax each frame keeps the panel's edges pinned to its moving
                // anchors.
                r.offsetMax = Vector2.zero;
                break;
            case GuiGlobalState.Surface:
                r = SurfacePanel.GetComponent<RectTransform>();
                r.anchorMin = Vector2.Lerp(r.anchorMin, new Vector2(AnchorLeft, AnchorBottom), Time.deltaTime * SlidingSpeed);
                r.offsetMax = Vector2.zero;
                break;
            case GuiGlobalState.Genetics:
                r = GeneticsPanel.GetComponent<RectTransform>();
                r.anchorMin = Vector2.Lerp(r.anchorMin, new Vector2(AnchorLeft, AnchorBottom), Time.deltaTime * SlidingSpeed);
                r.offsetMax = Vector2.zero;
                break;
            case GuiGlobalState.Preview:
                r = PreviewPanel.GetComponent<RectTransform>();
                r.anchorMin = Vector2.Lerp(r.anchorMin, new Vector2(AnchorLeft, AnchorBottom), Time.deltaTime * SlidingSpeed);
                r.offsetMax = Vector2.zero;
                break;
            case GuiGlobalState.Compare:
                r = ComparePanel.GetComponent<RectTransform>();
                r.anchorMin = Vector2.Lerp(r.anchorMin, new Vector2(AnchorLeft, AnchorBottom), Time.deltaTime * SlidingSpeed);
                r.offsetMax = Vector2.zero;
                break;
            default:
                break;
        }

        // A closing panel's anchorMax eases toward (AnchorRight, AnchorBottom), collapsing it to
        // the bottom edge. Full-width panels also pull in horizontally from AnchorRightFull. The
        // panel deactivates once it is under 0.1 anchor units away; starting from y 0.922, that
        // happens near y 0.118. SetState snaps the anchors again on reopening.
        if (InputPanel.activeSelf && InputPanelClosing)
        {
            r = InputPanel.GetComponent<RectTransform>();
            r.anchorMax = Vector2.Lerp(r.anchorMax, new Vector2(AnchorRight, AnchorBottom), Time.deltaTime * SlidingSpeed);
            if (Vector2.Distance(r.anchorMax, new Vector2(AnchorRight, AnchorBottom)) < .1)
            {
                InputPanel.SetActive(false);
            }
            r.offsetMin = Vector2.zero;
        }
        if (SurfacePanel.activeSelf && SurfacePanelClosing)
        {
            r = SurfacePanel.GetComponent<RectTransform>();
            r.anchorMax = Vector2.Lerp(r.anchorMax, new Vector2(AnchorRight, AnchorBottom), Time.deltaTime * SlidingSpeed);
            if (Vector2.Distance(r.anchorMax, new Vector2(AnchorRight, AnchorBottom)) < .1)
            {
                SurfacePanel.SetActive(false);
            }
            r.offsetMin = Vector2.zero;
        }
        if (GeneticsPanel.activeSelf && GeneticsPanelClosing)
        {
            r = GeneticsPanel.GetComponent<RectTransform>();
            r.anchorMax = Vector2.Lerp(r.anchorMax, new Vector2(AnchorRight, AnchorBottom), Time.deltaTime * SlidingSpeed);
            if (Vector2.Distance(r.anchorMax, new Vector2(AnchorRight, AnchorBottom)) < .1)
            {
                GeneticsPanel.SetActive(false);
            }
            r.offsetMin = Vector2.zero;
        }
        if (PreviewPanel.activeSelf && PreviewPanelClosing)
        {
            r = PreviewPanel.GetComponent<RectTransform>();
            r.anchorMax = Vector2.Lerp(r.anchorMax, new Vector2(AnchorRight, AnchorBottom), Time.deltaTime * SlidingSpeed);
            if (Vector2.Distance(r.anchorMax, new Vector2(AnchorRight, AnchorBottom)) < .1)
            {
                PreviewPanel.SetActive(false);
            }
            r.offsetMin = Vector2.zero;
        }
        if (ComparePanel.activeSelf && ComparePanelClosing)
        {
            r = ComparePanel.GetComponent<RectTransform>();
            r.anchorMax = Vector2.Lerp(r.anchorMax, new Vector2(AnchorRight, AnchorBottom), Time.deltaTime * SlidingSpeed);
            if (Vector2.Distance(r.anchorMax, new Vector2(AnchorRight, AnchorBottom)) < .1)
            {
                ComparePanel.SetActive(false);
            }
            r.offsetMin = Vector2.zero;
        }
    }
    #endregion

    #region Panel OnOff

    /// <summary>
    /// Switches one panel on or off with no slide. None falls back to InputPanel.
    /// </summary>
    public void PanelOnOff(GuiGlobalState GuiType, bool OnNOff)
    {
        GameObject Panel;

        switch (GuiType)
        {
            case GuiGlobalState.Input:
                Panel = InputPanel;
                break;
            case GuiGlobalState.Surface:
                Panel = SurfacePanel;
                break;
            case GuiGlobalState.Genetics:
                Panel = GeneticsPanel;
                break;
            case GuiGlobalState.Preview:
                Panel = PreviewPanel;
                break;
            case GuiGlobalState.Compare:
                Panel = ComparePanel;
                break;
            default:
                Panel = InputPanel;
                break;
        }
        Panel.SetActive(OnNOff);
    }
    #endregion
}
