/*
 * Drives the genetics panel: it reads population size, operator percentages, mutation strength,
 * thread and stream counts and a four-term score mask from widgets, and passes them to the shared
 * population object to reset, step once or step many generations. Each start raises
 * Population.Flags.Running together with WaitingForSurfaces and ActivateButtons; LateUpdate polls
 * the static flags each frame and, once Running drops, rebuilds the population list, logs timing
 * and re-enables the buttons. A thread-pool loop waits on Population.Flags.OneGenLocker, appends
 * the latest scores to the plot arrays and sets PlotDataUpdated so the main thread redraws.
 * Surfaces can be copied into a kept list whose row order mirrors KeptSurfaces, and up to two kept
 * surfaces of equal granularity are ticked into SelectedSurfaces. Messages go through
 * AppendToConsole, which colours them, drops immediate repeats and lets LateUpdate trim and scroll
 * the console.
 */
using MnesicSurfaceContainer;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using ManagedCuda;
using UnityEngine.UI;

using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Every widget is found by a fixed child index in StartMe, so this component has to sit on a panel
/// whose children follow exactly that layout.
/// </summary>
public class GeneticsController : MonoBehaviour
{
    #region My links

    /// <summary>
    /// Holds MyPopulation, which every start, stop and display method reads; the code allows for
    /// it, or its CurrentPopulation, being null before the first reset.
    /// </summary>
    private GlobalController GlobalControllerScript;
    private SurfaceDefinitionController SurfaceDefinitionControllerScript;
    private PreviewController PreviewControllerScript;
    private CompareController CompareControllerScript;
    private GuiButtonClickController GuiButtonClickControllerScript;
    private GlobalUtilities GlobalUtilitiesScript;


    private BasicButton ResetFromExampleButton;
    private BasicButton ResetButton;
    private BasicButton StepButton;
    private BasicButton RunButton;
    /// <summary>
    /// Second component on the Run button; SetState(-1) is called when any operation starts and
    /// when a multi-step run ends without a stop request.
    /// </summary>
    private InternalButtonStates RunStatesButton;

    private SimplestPlot ScoresPlot;
    /// <summary>
    /// State 0 selects the time-series plot of high scores, any other state the score distribution
    /// (see DoPlotsStuff).
    /// </summary>
    private InternalButtonStates PlotStatesButton;

    /// <summary>
    /// Content object whose children are the rows of the current population; a row's sibling index
    /// is used directly as its index into CurrentPopulation.
    /// </summary>
    private GameObject PopulationList;
    /// <summary>
    /// Children mirror KeptSurfaces one to one and in the same order, so a row's sibling index is
    /// its index in KeptSurfaces; every add or remove must change both.
    /// </summary>
    public GameObject KeptList;
    public GameObject SurfaceVolatilePrefab;
    public GameObject SurfaceKeptPrefab;
    /// <summary>
    /// At most one of these two references is non-null, because selecting a row in one list clears
    /// the other.
    /// </summary>
    private GameObject SelectedSurfaceElement;
    private GameObject SelectedKeptSurfaceElement;

    private Slider CrossoverSlider;
    private Slider MutationSlider;
    private Slider CopySlider;
    private Slider NewSlider;

    private Slider MutationsStrSlider;

    public InputField PopulationInput;
    private InputField GenerationsInput;
    private InputField ThreadsInput;
    private BasicButton RadioCPU;

    /// <summary>
    /// Rich-text label; AppendToConsole adds colour-tagged lines that each end in a newline, and
    /// LateUpdate trims and scrolls it.
    /// </summary>
    private Text Console;

    /// <summary>
    /// The four inputs map to ScoreParams indices 0 to 3 in the order e, c, d, n, and their checks
    /// below map to mask bits 0x1, 0x2, 0x4 and 0x8.
    /// </summary>
    private InputField Score_e_Input;
    private InputField Score_c_Input;
    private InputField Score_d_Input;
    private InputField Score_n_Input;

    private BasicButton Score_e_Check;
    private BasicButton Score_c_Check;
    private BasicButton Score_d_Check;
    private BasicButton Score_n_Check;

    /// <summary>
    /// Together these show the score formula text built by ScoreFunctionModified as a fraction.
    /// </summary>
    private Text ScoreNumerator;
    private Text ScoreDenumerator;


    private InputField SurfaceMessage;

    private Text GenerationLabel;       // The info text fields (useless but pretty)
    private Text HighScoreLabel;
    private Text EnergyLabel;
    private Text ConsumptionLabel;
    private Text DistanceLabel;
    private Text SourceCountLabel;
    private Text ScoreLabel;
    #endregion My links

    /// <summary>
    /// Set when an operation starts; it tells LateUpdate that the next time Running is false it
    /// must collect the results and log the end of the operation.
    /// </summary>
    private bool WaitingForSurfaces;
    /// <summary>
    /// Set together with WaitingForSurfaces so LateUpdate re-enables the buttons once Running is
    /// false again.
    /// </summary>
    private bool ActivateButtons;

    /// <summary>
    /// Surfaces the user chose to keep; ApplyStateData replaces it with the list from saved game
    /// data.
    /// </summary>
    public List<MnesicSurface> KeptSurfaces;
    /// <summary>
    /// Ticked kept surfaces, at most two, oldest first; element 0 is the example used by
    /// ResetPopulationFromExample.
    /// </summary>
    public List<MnesicSurface> SelectedSurfaces;
    /// <summary>
    /// Stamped by UpdatePlotData at each data refresh, so the end time logged by LateUpdate is the
    /// time of the last plot data update.
    /// </summary>
    private DateTime OperationEndedAt;

    /// <summary>
    /// Time series of CurrentPopulation[0].Score with one element per data update, grown by one on
    /// each UpdatePlotData call.
    /// </summary>
    private float[] HighScoresValues;
    /// <summary>
    /// Scores of the whole current population, rebuilt on every update for the distribution plot.
    /// </summary>
    private float[] CurrentScoresValues;
    /// <summary>
    /// When true, the next DoPlotsStuff rebuilds the plot and restarts the series;
    /// ResetTimeSeriesAtNextAction instead carries that request into the next step or run.
    /// </summary>
    private bool ResetTimeSeries;
    public bool ResetTimeSeriesAtNextAction;

    /// <summary>
    /// Written by the background plot thread and read in LateUpdate, which redraws on the main
    /// thread while no operation is running.
    /// </summary>
    private bool PlotDataUpdated;
    /// <summary>
    /// Set by SetupPlot so the next UpdatePlotData starts a one-element series instead of appending
    /// to the old one.
    /// </summary>
    private bool AfterSetup;


    /// <summary>
    /// Last message written to the console; AppendToConsole ignores a message equal to it.
    /// </summary>
    private string PrevMessage = string.Empty;
    /// <summary>
    /// Frame countdown for the console: set to 5 after each append, decremented each LateUpdate
    /// down to 1, where the text is trimmed or scrolled, then 0 while idle.
    /// </summary>
    private int ConsoleUpdated = 5;

    /// <summary>
    /// Must run before the other methods: it creates both lists and resolves every widget by fixed
    /// child index, so reordering children of this panel or of MainCanvas breaks these lookups.
    /// </summary>
    public void StartMe()
    {
        KeptSurfaces = new List<MnesicSurface>();
        SelectedSurfaces = new List<MnesicSurface>();

        // link to the global controller for when needed
        GlobalControllerScript = GameObject.Find("Controller").GetComponent<GlobalController>();
        GlobalUtilitiesScript = GameObject.Find("Controller").GetComponent<GlobalUtilities>();
        GuiButtonClickControllerScript = GameObject.Find("Controller").GetComponent<GuiButtonClickController>();

        // link for when needed
        SurfaceDefinitionControllerScript = GameObject.Find("MainCanvas").transform.GetChild(2).GetComponent<SurfaceDefinitionController>();
        PreviewControllerScript = GameObject.Find("MainCanvas").transform.GetChild(4).GetComponent<PreviewController>();
        CompareControllerScript = GameObject.Find("MainCanvas").transform.GetChild(5).GetChild(0).GetComponent<CompareController>();
        RadioCPU = GameObject.Find("MainCanvas").transform.GetChild(2).GetChild(17).GetChild(2).GetComponent<BasicButton>();
        
        CrossoverSlider = transform.GetChild(0).GetChild(2).GetComponent<Slider>();
        MutationSlider = transform.GetChild(1).GetChild(2).GetComponent<Slider>();
        MutationsStrSlider = transform.GetChild(2).GetChild(2).GetComponent<Slider>();
        CopySlider = transform.GetChild(3).GetChild(2).GetComponent<Slider>();
        NewSlider = transform.GetChild(4).GetChild(2).GetComponent<Slider>();

        Score_e_Input = transform.GetChild(5).GetChild(1).GetChild(1).GetComponent<InputField>();
        Score_c_Input = transform.GetChild(5).GetChild(2).GetChild(1).GetComponent<InputField>();
        Score_d_Input = transform.GetChild(5).GetChild(3).GetChild(1).GetComponent<InputField>(); ;
        Score_n_Input = transform.GetChild(5).GetChild(4).GetChild(1).GetComponent<InputField>();

        Score_e_Check = transform.GetChild(5).GetChild(1).GetChild(2).GetComponent<BasicButton>();
        Score_c_Check = transform.GetChild(5).GetChild(2).GetChild(2).GetComponent<BasicButton>();
        Score_d_Check = transform.GetChild(5).GetChild(3).GetChild(2).GetComponent<BasicButton>();
        Score_n_Check = transform.GetChild(5).GetChild(4).GetChild(2).GetComponent<BasicButton>();

        ScoreNumerator = transform.GetChild(5).GetChild(5).GetChild(0).GetComponent<Text>();
        ScoreDenumerator = transform.GetChild(5).GetChild(5).GetChild(1).GetComponent<Text>();

        PopulationInput = transform.GetChild(6).GetChild(1).GetComponent<InputField>();
        GenerationsInput = transform.GetChild(7).GetChild(1).GetComponent<InputField>();
        ThreadsInput = transform.GetChild(8).GetChild(1).GetComponent<InputField>();

        PopulationList = transform.GetChild(9).GetChild(1).GetChild(0).gameObject;
        KeptList = transform.GetChild(10).GetChild(1).GetChild(0).gameObject;

        ResetFromExampleButton = transform.GetChild(11).GetComponent<BasicButton>();
        ResetButton = transform.GetChild(12).GetComponent<BasicButton>();
        StepButton = transform.GetChild(13).GetComponent<BasicButton>();
        RunButton = transform.GetChild(14).GetComponent<BasicButton>();
        RunStatesButton = transform.GetChild(14).GetComponent<InternalButtonStates>();

        Console = transform.GetChild(15).GetChild(1).GetChild(0).GetChild(0).GetComponent<Text>();
        Console.text = string.Empty;

        GenerationLabel = transform.GetChild(16).GetChild(1).GetComponent<Text>();
        HighScoreLabel = transform.GetChild(17).GetChild(1).GetComponent<Text>();
        EnergyLabel = transform.GetChild(18).GetChild(1).GetComponent<Text>();
        ConsumptionLabel = transform.GetChild(19).GetChild(1).GetComponent<Text>();
        DistanceLabel = transform.GetChild(20).GetChild(1).GetComponent<Text>();
        SourceCountLabel = transform.GetChild(21).GetChild(1).GetComponent<Text>();
        ScoreLabel = transform.GetChild(22).GetChild(1).GetComponent<Text>();

        SurfaceMessage = transform.GetChild(23).GetChild(2).GetComponent<InputField>();

        ScoresPlot = transform.GetChild(24).GetComponent<SimplestPlot>();
        PlotStatesButton = transform.GetChild(25).GetComponent<InternalButtonStates>();
        // Set so this first DoPlotsStuff builds the plot; with no population yet it only sets up
        // empty one-element series.
        ResetTimeSeries = true;
        DoPlotsStuff();

        // Starts the endless plot-data loop on a thread-pool thread; it blocks on OneGenLocker
        // until that object is pulsed.
        System.Threading.ThreadPool.QueueUserWorkItem(UpdatePlotDataService);

        // Clears the list and returns early while MyPopulation or its CurrentPopulation is still
        // null.
        PopulateSurfacesList();

        // make sure that panel is gone
        GlobalControllerScript.PanelOnOff(GlobalController.GuiGlobalState.Genetics, false);
    }

    /// <summary>
    /// Runs every frame after Update and does two jobs: the console countdown, and watching the
    /// static Population.Flags to finish an operation or show intermediate results.
    /// </summary>
    void LateUpdate()
    {
        if (ConsoleUpdated == 1)    // yeah... it needs 6 frames, but that's what causes 2 frames... if it has <= 1 frames, it won't scroll to bottom
        {
            // Trace: with 150 lines the split gives 150 entries, the last one empty because every
            // message ends in a newline; the loop copies entries 50 to 148, the last 99 messages,
            // and resets the countdown so the scroll happens on a later pass.
            int NumberOfMessageKept = 100;
            string[] Lines = Console.text.Split('\n');
            if(Lines.Length > NumberOfMessageKept)
            {
                string NewTextToDisplay = string.Empty;
                for (int i = 0; i < NumberOfMessageKept-1; i++)
                {
                    NewTextToDisplay += Lines[Lines.Length - NumberOfMessageKept + i] + '\n';
                }
                Console.text = NewTextToDisplay;
                ConsoleUpdated = 5;
            }
            else
            { 
                ConsoleUpdated = 0;
                // Zero is the bottom of the scroll view; the Text sits three levels below its
                // ScrollRect.
                Console.transform.parent.parent.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 0;
            }
        }
        else if (ConsoleUpdated > 1)
        {
            ConsoleUpdated -= 1;
        }
        
        if (!Population.Flags.Running)  // means we were running, but not anymore
        {
            // Results are collected once per operation, since WaitingForSurfaces is cleared at the
            // end of this block.
            if (WaitingForSurfaces)
            {
                ShowPopulationErrorMessages();
                PopulateSurfacesList();

                if (!Population.Flags.StopGeneration)
                {
                    // LastProcessTook becomes a DateTime from its ticks only so it can be
                    // formatted: 90 seconds prints as 00:01:30, and a duration over 24 hours wraps
                    // around.
                    AppendToConsole("Operation ended at : " + OperationEndedAt.ToString("HH:mm:ss") + ". After " + new System.DateTime(GlobalControllerScript.MyPopulation.MyFlags.LastProcessTook.Ticks).ToString("HH:mm:ss"), GlobalUtilities.Severities.Info);
                    RunStatesButton.SetState(-1);
                }
                else
                {
                    AppendToConsole("Operation Stopped at : " + OperationEndedAt.ToString("HH:mm:ss") + ". After " + new System.DateTime(GlobalControllerScript.MyPopulation.MyFlags.LastProcessTook.Ticks).ToString("HH:mm:ss"), GlobalUtilities.Severities.Info);
                    // The stop request is consumed here so the next Run starts without it.
                    Population.Flags.StopGeneration = false;
                }
                WaitingForSurfaces = false;
                // Cleared so a notification that arrived during the run does not trigger another
                // refresh.
                Population.Flags.TakeMultiStepResults = false;
            }
            else if (PlotDataUpdated)
            {
                // Background data updates are drawn here only while nothing runs; during a run the
                // list refreshes below redraw the plot instead.
                DoPlotsStuff();
            }

            // Separate from WaitingForSurfaces, so buttons come back in the same frame the results
            // are loaded.
            if(ActivateButtons)
            { 
                ActivateButtons = false;
                ActivateAll();
            }
        }
        else if(WaitingForSurfaces && Population.Flags.TakeMultiStepResults)    // we are running
        {
            // While running, a raised TakeMultiStepResults requests an intermediate list refresh;
            // lowering it first makes each raise cause exactly one refresh.
            Population.Flags.TakeMultiStepResults = false;
            PopulateSurfacesList();
        }
    }

    /// <summary>
    /// Rebuilds one row per element of CurrentPopulation in the same order, so a row's sibling
    /// index equals its population index once the old rows are gone; Unity's Destroy removes them
    /// at the end of the frame, not at once.
    /// </summary>
    private void PopulateSurfacesList()
    {
        foreach(Transform ChildTransform in PopulationList.transform)       // kill them all...amen
        {
            Destroy(ChildTransform.gameObject);
        }

        if(GlobalControllerScript.MyPopulation == null || GlobalControllerScript.MyPopulation.CurrentPopulation == null)
        {
            return;
        }

        for (int i = 0; i < GlobalControllerScript.MyPopulation.CurrentPopulation.Length; i++)      // create the updated ones
        {
            MnesicSurface CurrentSurface = GlobalControllerScript.MyPopulation.CurrentPopulation[i];
            GameObject CurrObject = Instantiate(SurfaceVolatilePrefab, PopulationList.transform);
            
            CurrObject.name = CurrentSurface.GetName();

            CurrObject.transform.GetChild(0).GetComponent<SurfaceElementButton>().StartMe(true, SurfaceElementButton.ButtonStates.Unlit, CurrObject.name);

            // The lambda captures this row's CurrObject, so each Keep button passes its own row,
            // whose sibling index KeepSurface maps back to the population.
            CurrObject.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() => { KeepSurface(CurrObject); });
        }

        // Selection and labels are reset because the previously selected row is among the
        // destroyed ones.
        CleanSurfacesSelection();
        UpdateSurfaceStats(false);
        DoPlotsStuff();
    }

    /// <summary>
    /// Rebuilds the kept rows from KeptSurfaces in order, restoring the rule that sibling index
    /// equals list index; ApplyStateData calls it after replacing KeptSurfaces.
    /// </summary>
    public void PopulateKeptList()
    {
        foreach (Transform ChildTransform in KeptList.transform)       // kill them all...amen
        {
            Destroy(ChildTransform.gameObject);
        }


        for (int i = 0; i < KeptSurfaces.Count; i++)      // create the updated ones
        {
            MnesicSurface CurrentSurface = KeptSurfaces[i];
            GameObject CurrObject = Instantiate(SurfaceKeptPrefab, KeptList.transform);

            CurrObject.name = CurrentSurface.GetName();

            CurrObject.transform.GetChild(0).GetComponent<SurfaceElementButton>().StartMe(false, SurfaceElementButton.ButtonStates.Unlit, CurrObject.name);

            // Child 1 removes the row and child 2 is the tick toggle handled by
            // Genetics_SurfaceTick.
            CurrObject.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() => { RemoveSurface(CurrObject); }); 
            CurrObject.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() => { Genetics_SurfaceTick(CurrObject); });
        }

        CleanSurfacesSelection();
        UpdateSurfaceStats(false);
    }

    /// <summary>
    /// the input surface is still in the displayed population list
    /// </summary>
    private void KeepSurface(GameObject SurfaceToKeep)
    {
        // The row index equals the population index because PopulateSurfacesList builds rows in
        // CurrentPopulation order.
        int SurfaceToKeepIndex = SurfaceToKeep.transform.GetSiblingIndex();
        GameObject CurrObject = Instantiate(SurfaceKeptPrefab, KeptList.transform);
        CurrObject.name = SurfaceToKeep.name;
        CurrObject.transform.GetChild(0).GetComponent<SurfaceElementButton>().StartMe(false, SurfaceElementButton.ButtonStates.Unlit, SurfaceToKeep.name);
        CurrObject.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() => { RemoveSurface(CurrObject); });
        CurrObject.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() => { Genetics_SurfaceTick(CurrObject); });

        // The row is appended to KeptList and the surface to KeptSurfaces, keeping both aligned;
        // the list holds the object from CurrentPopulation itself, and keeping the same row twice
        // adds two entries.
        KeptSurfaces.Add(GlobalControllerScript.MyPopulation.CurrentPopulation[SurfaceToKeepIndex]);
        AppendToConsole("Surface Kept : " + SurfaceToKeep.name, GlobalUtilities.Severities.Info);
    }

    /// <summary>
    /// the input surface is still in the displayed kept list
    /// </summary>
    private void RemoveSurface(GameObject SurfaceToRemove)
    {
        // Removal uses the row's sibling index, which must match KeptSurfaces; the selection entry
        // is dropped too so SelectedSurfaces does not keep a surface that is no longer kept.
        int SurfaceToRemoveIndex = SurfaceToRemove.transform.GetSiblingIndex();
        bool WasSelected = false;

        if (SelectedSurfaces.Contains(KeptSurfaces[SurfaceToRemoveIndex]))
        {
            WasSelected = true;
            SelectedSurfaces.Remove(KeptSurfaces[SurfaceToRemoveIndex]);
        }
        KeptSurfaces.RemoveAt(SurfaceToRemoveIndex);

        AppendToConsole("Surface Removed : " + SurfaceToRemove.name, GlobalUtilities.Severities.Warning);

        // Other panels are told only when the selection actually changed.
        if (WasSelected)
        {
            GlobalControllerScript.UpdateSurfaceSelections(false);
        }

        // Destroy is deferred to the end of the frame; the list entry is already gone by then.
        Destroy(SurfaceToRemove);
    }

    /// <summary>
    /// Takes a row of the population list; the stats labels then show that surface's values.
    /// </summary>
    public void SelectSurfaceElement(GameObject SurfaceElementObjectObject)
    {
        CleanSurfacesSelection();
        SelectedSurfaceElement = SurfaceElementObjectObject;
        SelectedKeptSurfaceElement = null;
        SurfaceElementObjectObject.transform.GetChild(0).GetComponent<SurfaceElementButton>().SetState(SurfaceElementButton.ButtonStates.Lit);
        UpdateSurfaceStats(false);
    }
    public void SelectKeptSurfaceElement(GameObject SurfaceElementObjectObject)
    {
        CleanSurfacesSelection();
        SelectedSurfaceElement = null;
        SelectedKeptSurfaceElement = SurfaceElementObjectObject;
        SurfaceElementObjectObject.transform.GetChild(0).GetComponent<SurfaceElementButton>().SetState(SurfaceElementButton.ButtonStates.Lit);
        UpdateSurfaceStats(true);
    }

    /// <summary>
    /// UpdateSurfaceStats runs before the two references are cleared, so the labels still show the
    /// old selection; callers that want blank labels call UpdateSurfaceStats again afterwards, as
    /// PopulateSurfacesList does.
    /// </summary>
    public void CleanSurfacesSelection()
    {
        foreach (Transform ChildTransform in PopulationList.transform)
        {
            ChildTransform.GetChild(0).GetComponent<SurfaceElementButton>().Deselect();
        }

        foreach (Transform ChildTransform in KeptList.transform)
        {
            ChildTransform.GetChild(0).GetComponent<SurfaceElementButton>().Deselect();
        }
        UpdateSurfaceStats(false);
        SelectedSurfaceElement = null;
        SelectedKeptSurfaceElement = null;
    }

    /// <summary>
    /// The selected surface can either be in the current population or in the kept ones
    /// </summary>
    public void UpdateSurfaceStats(bool IAmKept, params MnesicSurface[] NewNameIndex)
    {
        // A call with no extra arguments gets an empty params array, not null, so the loop is
        // skipped; each surface passed must be in KeptSurfaces, since its IndexOf result is used
        // as a child index.
        if(NewNameIndex != null)
        {
            for(int i = 0; i < NewNameIndex.Length; i++)        // means that someone got updated
            {
                string NewName = NewNameIndex[i].GetName();
                int KeptIndex = KeptSurfaces.IndexOf(NewNameIndex[i]);
                KeptList.transform.GetChild(KeptIndex).name = NewName;
                KeptList.transform.GetChild(KeptIndex).GetChild(0).GetChild(0).GetComponent<Text>().text = NewName;
            }
        }

        // The message box is shown only for a selected kept surface; KeptMessageModified writes
        // edits back to that same index.
        if (IAmKept && SelectedKeptSurfaceElement != null)
        {
            int KeptIndex = SelectedKeptSurfaceElement.transform.GetSiblingIndex();

            SurfaceMessage.text = KeptSurfaces[KeptIndex].Message;
            SurfaceMessage.gameObject.SetActive(true);
        }
        else
        {
            SurfaceMessage.text = string.Empty;
            SurfaceMessage.gameObject.SetActive(false);
        }

        if (GlobalControllerScript.MyPopulation == null || GlobalControllerScript.MyPopulation.CurrentPopulation == null)
        {
            GenerationLabel.text = "-";
            HighScoreLabel.text = "-";
        }
        else
        {
            GenerationLabel.text = GlobalControllerScript.MyPopulation.MyFlags.GenerationCount.ToString();
            HighScoreLabel.text = GlobalControllerScript.MyPopulation.GetHighScore().ToString("0.00");
        }

        if (SelectedSurfaceElement == null && SelectedKeptSurfaceElement == null)
        {
            ConsumptionLabel.text = "-";
            EnergyLabel.text = "-";
            DistanceLabel.text = "-";
            SourceCountLabel.text = "-";
            ScoreLabel.text = "-";
        }
        else if (SelectedKeptSurfaceElement == null)
        { 
            int CurrentSurfaceIndex = SelectedSurfaceElement.transform.GetSiblingIndex();
            // Totals are also shown per input step: with 4 frames of 10 steps NumberOfInputs is
            // 40, and an energy of 120 shows as 120.00 (3.00); the division is in float, so zero
            // inputs gives an infinite or NaN value rather than an exception.
            int NumberOfInputs = MnesicSurface.MyInput.GetFramesCount() * MnesicSurface.MyInput.GetStepsPerFrame();
            float CurrentSurfaceEnergy = GlobalControllerScript.MyPopulation.CurrentPopulation[CurrentSurfaceIndex].TotalEnergy;
            float CurrentSurfaceConsumption = GlobalControllerScript.MyPopulation.CurrentPopulation[CurrentSurfaceIndex].TotalConsumption;
            float CurrentSurfaceSourceCount = GlobalControllerScript.MyPopulation.CurrentPopulation[CurrentSurfaceIndex].TotalSourceCount;

            ConsumptionLabel.text = CurrentSurfaceConsumption.ToString("0.00") + " (" + (CurrentSurfaceConsumption / NumberOfInputs).ToString("0.00") + ")";
            EnergyLabel.text = CurrentSurfaceEnergy.ToString("0.00") + " (" + (CurrentSurfaceEnergy / NumberOfInputs).ToString("0.00") + ")";
            DistanceLabel.text = GlobalControllerScript.MyPopulation.CurrentPopulation[CurrentSurfaceIndex].AverageDistance.ToString("0.00");
            SourceCountLabel.text = CurrentSurfaceSourceCount.ToString("0.00") + " (" + (CurrentSurfaceSourceCount / NumberOfInputs).ToString("0.00") + ")";
            ScoreLabel.text = GlobalControllerScript.MyPopulation.CurrentPopulation[CurrentSurfaceIndex].Score.ToString("0.00");
        }
        else
        {
            int KeptIndex = SelectedKeptSurfaceElement.transform.GetSiblingIndex();
            // A kept surface evaluated before the input sequence last changed has stale totals, so
            // dashes are shown instead.
            if (KeptSurfaces[KeptIndex].LastEvaluated < MnesicSurface.MyInput.LastModified)
            {
                ConsumptionLabel.text = "-";
                EnergyLabel.text = "-";
                DistanceLabel.text = "-";
                SourceCountLabel.text = "-";
                ScoreLabel.text = "-";
            }
            else
            {
                int NumberOfInputs = MnesicSurface.MyInput.GetFramesCount() * MnesicSurface.MyInput.GetStepsPerFrame();
                float CurrentSurfaceEnergy = KeptSurfaces[KeptIndex].TotalEnergy;
                float CurrentSurfaceConsumption = KeptSurfaces[KeptIndex].TotalConsumption;
                float CurrentSurfaceSourceCount = KeptSurfaces[KeptIndex].TotalSourceCount;

                ConsumptionLabel.text = CurrentSurfaceConsumption.ToString("0.00") + " (" + (CurrentSurfaceConsumption / NumberOfInputs).ToString("0.00") + ")";
                EnergyLabel.text = CurrentSurfaceEnergy.ToString("0.00") + " (" + (CurrentSurfaceEnergy / NumberOfInputs).ToString("0.00") + ")";
                DistanceLabel.text = KeptSurfaces[KeptIndex].AverageDistance.ToString("0.00");
                SourceCountLabel.text = CurrentSurfaceSourceCount.ToString("0.00") + " (" + (CurrentSurfaceSourceCount / NumberOfInputs).ToString("0.00") + ")";
                ScoreLabel.text = KeptSurfaces[KeptIndex].Score.ToString("0.00");
            }
        }
    }

    /// <summary>
    /// Starts a fresh population with the current settings and always restarts the plot series;
    /// every button is then disabled, and ActivateButtons plus WaitingForSurfaces let LateUpdate
    /// load results and re-enable them once Running is false.
    /// </summary>
    public void ResetPopulation()
    {
        ResetTimeSeries = true;
        ResetTimeSeriesAtNextAction = false;

        // Int32.Parse throws on empty or non-numeric text, so Running is set only after the fields
        // are read.
        GlobalControllerScript.MyPopulation.TotThreads = Int32.Parse(ThreadsInput.text);
        int Pop = Int32.Parse(PopulationInput.text);

        // Each count is the floor of its slider percentage and Copy takes the remainder so all
        // four add up to Pop: Pop 100 with sliders 30, 25 and 10 gives 30 crossover, 25 mutation,
        // 10 new and 35 copy; CopySlider is not read here.
        int Crossover = (int)Mathf.Floor(Pop * (CrossoverSlider.value / 100));
        int Mutation = (int)Mathf.Floor(Pop * (MutationSlider.value / 100));
        int New = (int)Mathf.Floor(Pop * (NewSlider.value / 100));
        int Copy = Pop - Crossover - Mutation - New;
        // The slider is scaled by 1/1000, so a value of 50 becomes 0.05.
        float MutationStr = MutationsStrSlider.value/1000;
        int Threads = Int32.Parse(ThreadsInput.text);
        // Only an unlit CPU radio means the GPU was chosen; without a GPU both radios are disabled.
        bool AmICPU = RadioCPU.MyButtonState != BasicButton.ButtonStates.Unlit;
        int Streams = Int32.Parse(SurfaceDefinitionControllerScript.StreamsInput.text);

        // Raised before the call so LateUpdate and AcDeActivateWithExample treat the operation as
        // running from here on.
        Population.Flags.Running = true;
        GlobalControllerScript.MyPopulation.ResetPopulations(Pop, Crossover, Mutation, Copy, New, MutationStr, Threads, Streams, GetMyScoreFunction(), GetMyScoreParams(), AmICPU);
        DeActivateAll();
        RunStatesButton.SetState(-1);
        ActivateButtons = true;
        WaitingForSurfaces = true;
        AppendToConsole("Reset population started at : " + (DateTime.Now).ToString("HH:mm:ss"), GlobalUtilities.Severities.Info);
    }

    /// <summary>
    /// Fills the population from SelectedSurfaces[0]; its button is enabled only when
    /// SelectedSurfaces is non-empty, the input has frames and nothing runs, and no operator
    /// percentages or mutation strength are passed.
    /// </summary>
    public void ResetPopulationFromExample()
    {
        ResetTimeSeries = true;
        ResetTimeSeriesAtNextAction = false;

        GlobalControllerScript.MyPopulation.TotThreads = Int32.Parse(ThreadsInput.text);
        int Pop = Int32.Parse(PopulationInput.text);

        int Threads = Int32.Parse(ThreadsInput.text);
        int ScoreFunction = GetMyScoreFunction();
        float[] ScoreParams = GetMyScoreParams();
        bool AmICPU = RadioCPU.MyButtonState != BasicButton.ButtonStates.Unlit;
        int Streams = Int32.Parse(SurfaceDefinitionControllerScript.StreamsInput.text);

        Population.Flags.Running = true;
        AcDeActivateWithExample(true);
        GlobalControllerScript.MyPopulation.ResetPopulationsFromExample(SelectedSurfaces[0], Pop, Threads, Streams, ScoreFunction, ScoreParams, AmICPU);

        DeActivateAll();
        RunStatesButton.SetState(-1);
        ActivateButtons = true;
        WaitingForSurfaces = true;
        AppendToConsole("MultiClone Selected surface, started at : " + (DateTime.Now).ToString("HH:mm:ss"), GlobalUtilities.Severities.Info);
    }

    /// <summary>
    /// Runs one generation on the existing population; the plot series restarts only if
    /// ResetTimeSeriesAtNextAction was set, as ScoreFunctionModified does.
    /// </summary>
    public void StepGeneration()
    {
        ResetTimeSeries = ResetTimeSeriesAtNextAction;
        ResetTimeSeriesAtNextAction = false;

        int Pop = Int32.Parse(PopulationInput.text);

        int Crossover = (int)Mathf.Floor(Pop * (CrossoverSlider.value / 100));
        int Mutation = (int)Mathf.Floor(Pop * (MutationSlider.value / 100));
        int New = (int)Mathf.Floor(Pop * (NewSlider.value / 100));
        int Copy = Pop - Crossover - Mutation - New;
        float MutationStr = MutationsStrSlider.value / 1000;
        int Threads = Int32.Parse(ThreadsInput.text);
        int ScoreFunction = GetMyScoreFunction();
        float[] ScoreParams = GetMyScoreParams();
        bool AmICPU = RadioCPU.MyButtonState != BasicButton.ButtonStates.Unlit;
        int Streams = Int32.Parse(SurfaceDefinitionControllerScript.StreamsInput.text);

        Population.Flags.Running = true;
        GlobalControllerScript.MyPopulation.StepOnce(Pop, Crossover, Mutation, Copy, New, MutationStr, Threads, Streams, ScoreFunction, ScoreParams, AmICPU);
        DeActivateAll();
        RunStatesButton.SetState(-1);

        ActivateButtons = true;
        WaitingForSurfaces = true;
        AppendToConsole("Step once started at : " + (DateTime.Now).ToString("HH:mm:ss"), GlobalUtilities.Severities.Info);
    }

    /// <summary>
    /// Acts both as start and as cancel of a stop: when idle it starts GensMax generations through
    /// StepMany; when already running it withdraws a pending Stop request.
    /// </summary>
    public void Run()
    {
        if (!Population.Flags.Running)
        {
            ResetTimeSeries = ResetTimeSeriesAtNextAction;
            ResetTimeSeriesAtNextAction = false;

            int Pop = Int32.Parse(PopulationInput.text);

            int Crossover = (int)Mathf.Floor(Pop * (CrossoverSlider.value / 100));
            int Mutation = (int)Mathf.Floor(Pop * (MutationSlider.value / 100));
            int New = (int)Mathf.Floor(Pop * (NewSlider.value / 100));
            int Copy = Pop - Crossover - Mutation - New;
            float MutationStr = MutationsStrSlider.value / 1000;
            int Threads = Int32.Parse(ThreadsInput.text);
            int ScoreFunction = GetMyScoreFunction();
            float[] ScoreParams = GetMyScoreParams();
            bool AmICPU = RadioCPU.MyButtonState != BasicButton.ButtonStates.Unlit;
            int Streams = Int32.Parse(SurfaceDefinitionControllerScript.StreamsInput.text);
            int GensMax = Int32.Parse(GenerationsInput.text);

            Population.Flags.Running = true;
            GlobalControllerScript.MyPopulation.StepMany(Pop, Crossover, Mutation, Copy, New, MutationStr, GensMax, Threads, Streams, ScoreFunction, ScoreParams, AmICPU);
            // Unlike the other starts, Run stays enabled so it can be pressed again during the
            // run, while Step, Reset and the example button are disabled.
            DeactivateSteps();

            ActivateButtons = true;
            WaitingForSurfaces = true;
            AppendToConsole("Step multiple started at : " + (DateTime.Now).ToString("HH:mm:ss"), GlobalUtilities.Severities.Info);
        }
        else
        {
            Population.Flags.StopGeneration = false;
            AppendToConsole("Stopping Canceled.", GlobalUtilities.Severities.Info);
        }
    }

    /// <summary>
    /// Only raises StopGeneration; the current generation completes, and LateUpdate logs the stop
    /// and clears the flag once Running drops.
    /// </summary>
    public void Stop()
    {
        Population.Flags.StopGeneration = true;
        AppendToConsole("Stopping once current generaion is finished.", GlobalUtilities.Severities.Info);
    }

    /// <summary>
    /// Copies saved settings back into the widgets; the score mask is split into its four bits to
    /// set the checks, then ScoreFunctionModified refreshes input availability and the formula, and
    /// also logs and marks the series for reset.
    /// </summary>
    public void ApplyStateData()
    {
        CrossoverSlider.value = GlobalUtilitiesScript.MyGameData.Crossover;
        MutationSlider.value = GlobalUtilitiesScript.MyGameData.Mutation;
        MutationsStrSlider.value = GlobalUtilitiesScript.MyGameData.MutationStrength;
        CopySlider.value = GlobalUtilitiesScript.MyGameData.Copy;
        NewSlider.value = GlobalUtilitiesScript.MyGameData.New;

        bool ScoreIDistance = ((GlobalUtilitiesScript.MyGameData.ScoreFunction & 0x1) != 0x0);
        bool ScoreIConsumption = ((GlobalUtilitiesScript.MyGameData.ScoreFunction & 0x2) != 0x0);
        bool ScoreIEnergy = ((GlobalUtilitiesScript.MyGameData.ScoreFunction & 0x4) != 0x0);
        bool ScoreISourceCount = ((GlobalUtilitiesScript.MyGameData.ScoreFunction & 0x8) != 0x0);

        Score_e_Input.text = GlobalUtilitiesScript.MyGameData.ScoreParams[0].ToString("0.00");
        Score_c_Input.text = GlobalUtilitiesScript.MyGameData.ScoreParams[1].ToString("0.00");
        Score_d_Input.text = GlobalUtilitiesScript.MyGameData.ScoreParams[2].ToString("0.00");
        Score_n_Input.text = GlobalUtilitiesScript.MyGameData.ScoreParams[3].ToString("0.00");

        Score_e_Check.SetState(ScoreIDistance ? BasicButton.ButtonStates.Lit : BasicButton.ButtonStates.Unlit);
        Score_c_Check.SetState(ScoreIConsumption ? BasicButton.ButtonStates.Lit : BasicButton.ButtonStates.Unlit);
        Score_d_Check.SetState(ScoreIEnergy ? BasicButton.ButtonStates.Lit : BasicButton.ButtonStates.Unlit);
        Score_n_Check.SetState(ScoreISourceCount ? BasicButton.ButtonStates.Lit : BasicButton.ButtonStates.Unlit);
        ScoreFunctionModified();
        PopulationInput.text = GlobalUtilitiesScript.MyGameData.Population.ToString();
        GenerationsInput.text = GlobalUtilitiesScript.MyGameData.Generations.ToString();
        ThreadsInput.text = GlobalUtilitiesScript.MyGameData.Threads.ToString();
        // Takes the saved list itself, so later keep and remove operations also change the list
        // held by MyGameData until either is reassigned.
        KeptSurfaces = GlobalUtilitiesScript.MyGameData.KeptSurfaces;
        PopulateKeptList();
    }

    /// <summary>
    /// Inverse of ApplyStateData; the fields are written in order, so a parse failure on a later
    /// field throws after the earlier ones are already stored.
    /// </summary>
    public void CollectStateData()
    {
        GlobalUtilitiesScript.MyGameData.Crossover = CrossoverSlider.value;
        GlobalUtilitiesScript.MyGameData.Mutation = MutationSlider.value;
        GlobalUtilitiesScript.MyGameData.MutationStrength = MutationsStrSlider.value;
        GlobalUtilitiesScript.MyGameData.Copy = CopySlider.value;
        GlobalUtilitiesScript.MyGameData.New = NewSlider.value;
        GlobalUtilitiesScript.MyGameData.ScoreFunction = GetMyScoreFunction();
        GlobalUtilitiesScript.MyGameData.ScoreParams = GetMyScoreParams();
        GlobalUtilitiesScript.MyGameData.Population = Int32.Parse(PopulationInput.text);
        GlobalUtilitiesScript.MyGameData.Generations = Int32.Parse(GenerationsInput.text);
        GlobalUtilitiesScript.MyGameData.Threads = Int32.Parse(ThreadsInput.text);
        // Stores a reference to the same list object.
        GlobalUtilitiesScript.MyGameData.KeptSurfaces = KeptSurfaces;
    }

    /// <summary>
    /// Acts only while idle; during a run the buttons keep the states set when that operation
    /// started.
    /// </summary>
    public void DeactivateRuns()
    {
        if (!Population.Flags.Running)
        {
            StepButton.SetState(BasicButton.ButtonStates.Disabled);
            RunButton.SetState(BasicButton.ButtonStates.Disabled);
        }

    }

    public void DeactivateSteps()
    {
        AcDeActivateWithExample(true);
        StepButton.SetState(BasicButton.ButtonStates.Disabled);
        ResetButton.SetState(BasicButton.ButtonStates.Disabled);
    }

    /// <summary>
    /// The example button is not simply enabled: AcDeActivateWithExample still checks selection,
    /// input and Running.
    /// </summary>
    public void ActivateAll()
    {
        ResetButton.SetState(BasicButton.ButtonStates.Unlit);
        StepButton.SetState(BasicButton.ButtonStates.Unlit);
        RunButton.SetState(BasicButton.ButtonStates.Unlit);

        AcDeActivateWithExample();
    }

    public void DeActivateAll()
    {
        ResetButton.SetState(BasicButton.ButtonStates.Disabled);
        StepButton.SetState(BasicButton.ButtonStates.Disabled);
        RunButton.SetState(BasicButton.ButtonStates.Disabled);

        AcDeActivateWithExample(true);
    }

    public void ActivateReset()
    {
        ResetButton.SetState(BasicButton.ButtonStates.Unlit);
        AcDeActivateWithExample();
    }

    /// <summary>
    /// Enables the example button only when not forced, at least one surface is selected, the input
    /// has frames and nothing runs; otherwise it is disabled.
    /// </summary>
    public void AcDeActivateWithExample(bool ForceDeactivate = false)
    {
        if (ForceDeactivate || SelectedSurfaces.Count == 0 || MnesicSurface.MyInput.GetFramesCount() == 0 || Population.Flags.Running)
        {
            ResetFromExampleButton.SetState(BasicButton.ButtonStates.Disabled);
        }
        else
        {
            ResetFromExampleButton.SetState(BasicButton.ButtonStates.Unlit);
        }
    }

    /// <summary>
    /// Keeps SelectedSurfaces as a queue of at most two kept surfaces with equal granularity; with
    /// A and B ticked, ticking C unticks A, leaving B then C, and if C's granularity differs from
    /// B's, B is unticked too, leaving only C.
    /// </summary>
    public void Genetics_SurfaceTick(GameObject SurfaceTicked)
    {
        int SurfaceTickedIndex = SurfaceTicked.transform.GetSiblingIndex();
        if (SurfaceTicked.transform.GetChild(2).GetComponent<BasicButton>().MyButtonState == BasicButton.ButtonStates.Lit)     // wasn't ticked
        {
            // Without input steps nothing may be selected, so the button is set back to undo the
            // click.
            if(MnesicSurface.MyInput.GetTotalSteps() == 0)
            {
                SurfaceTicked.transform.GetChild(2).GetComponent<BasicButton>().SetState(BasicButton.ButtonStates.Unlit);
                AppendToConsole("No Input defined yet. Please confirm the sequence in the INput Tab.", GlobalUtilities.Severities.Warning);

                return;
            }

            // The definition panel takes the granularity of the newly ticked surface.
            SurfaceDefinitionControllerScript.SetGranularity(KeptSurfaces[SurfaceTickedIndex].GetGranularity());

            if (SelectedSurfaces.Count == 2)
            {
                int SurfaceOutIndex = KeptSurfaces.IndexOf(SelectedSurfaces[0]);
                KeptList.transform.GetChild(SurfaceOutIndex).GetChild(2).GetComponent<BasicButton>().SetState(BasicButton.ButtonStates.Unlit);

                SelectedSurfaces.RemoveAt(0);
            }

            SelectedSurfaces.Add(KeptSurfaces[SurfaceTickedIndex]);

            if (SelectedSurfaces.Count == 2)
            {
                Vector3Short FirstGranularity = SelectedSurfaces[0].GetGranularity();
                Vector3Short SecondGranularity = SelectedSurfaces[1].GetGranularity();

                bool Different = FirstGranularity.X != SecondGranularity.X || FirstGranularity.Y != SecondGranularity.Y || FirstGranularity.Z != SecondGranularity.Z;
                if (Different)
                {
                    string ErrorMessage = "Surfaces " + SelectedSurfaces[0].GetName() + " and " + SelectedSurfaces[1].GetName() + " have different input sizes, thus cannot be compared. " + SelectedSurfaces[0].GetName() + " has been deselected.";
                    AppendToConsole(ErrorMessage, GlobalUtilities.Severities.Warning);

                    int SurfaceOutIndex = KeptSurfaces.IndexOf(SelectedSurfaces[0]);
                    KeptList.transform.GetChild(SurfaceOutIndex).GetChild(2).GetComponent<BasicButton>().SetState(BasicButton.ButtonStates.Unlit);

                    SelectedSurfaces.RemoveAt(0);
                }
            }

        }
        else
        {
            if(MnesicSurface.MyInput.GetTotalSteps() == 0)
            {
                SurfaceTicked.transform.GetChild(2).GetComponent<BasicButton>().SetState(BasicButton.ButtonStates.Lit);
                AppendToConsole("No Input defined yet. Please confirm the sequence in the INput Tab.", GlobalUtilities.Severities.Warning);
                return;
            }

            // An untick for a surface not in SelectedSurfaces is logged as error 001, and the
            // following Remove then changes nothing.
            if (!SelectedSurfaces.Contains(KeptSurfaces[SurfaceTickedIndex]))
            {
                AppendToConsole("Surface with ID=" + SurfaceTickedIndex + " Not present in the selected list.", GlobalUtilities.Severities.Error, 1);
            }
            SelectedSurfaces.Remove(KeptSurfaces[SurfaceTickedIndex]);
        }

        // Other panels are notified after each tick or untick that passed the input check.
        GlobalControllerScript.UpdateSurfaceSelections(false);
    }

    /// <summary>
    /// Moves the selection one row up or down within whichever list holds it; at the first or last
    /// row, or with nothing selected, nothing happens.
    /// </summary>
    public void SelectNextScrollElement(bool Up)
    {
        int NextSurface = 0;
        if (SelectedSurfaceElement != null)
        {
            int SelectedSurfaceElementIndex = SelectedSurfaceElement.transform.GetSiblingIndex();
            int MaxIndex = SelectedSurfaceElement.transform.parent.childCount;

            if((Up && SelectedSurfaceElementIndex == 0) || (!Up && SelectedSurfaceElementIndex == MaxIndex-1))
            {
                return;
            }

            if (Up)
            {
                NextSurface = SelectedSurfaceElementIndex - 1;
            }
            else
            {
                NextSurface = SelectedSurfaceElementIndex + 1;
            }

            SelectSurfaceElement(PopulationList.transform.GetChild(NextSurface).gameObject);
        }
        else if (SelectedKeptSurfaceElement != null)
        {
            int SelectedSurfaceElementIndex = SelectedKeptSurfaceElement.transform.GetSiblingIndex();
            int MaxIndex = SelectedKeptSurfaceElement.transform.parent.childCount;

            if ((Up && SelectedSurfaceElementIndex == 0) || (!Up && SelectedSurfaceElementIndex == MaxIndex - 1))
            {
                return;
            }

            if (Up)
            {
                NextSurface = SelectedSurfaceElementIndex - 1;
            }
            else
            {
                NextSurface = SelectedSurfaceElementIndex + 1;
            }

            SelectKeptSurfaceElement(KeptList.transform.GetChild(NextSurface).gameObject);
        }
    }

    /// <summary>
    /// Disables Step and Run while idle, so the next action has to be a reset using the new size.
    /// </summary>
    public void PopulationModified()
    {
        SurfaceDefinitionControllerScript.UpdateMemories();
        DeactivateRuns();
        AppendToConsole("Population modified. You will have to reset the population, for the changes to have effect.", GlobalUtilities.Severities.Warning);
    }

    public void GenerationsModified()
    {
        AppendToConsole("Number of Generations modified.", GlobalUtilities.Severities.Info);
    }

    /// <summary>
    /// Builds a text picture of the score formula: a ticked e or d whose parameter is 0 appears as
    /// its letter in the numerator, otherwise as |E-e| or |D-d| in the denominator, while c and n
    /// always go to the denominator, as the bare letter when their parameter is 0; mask 0x5 with e
    /// = 0 and d = 2 gives E over |D-d|.
    /// </summary>
    public void ScoreFunctionModified()
    {
        int ScoreF = GetMyScoreFunction();
        float[] ScoreParms = GetMyScoreParams();

        bool IDistance = ((ScoreF & 0x1) != 0x0);
        bool IConsumption = ((ScoreF & 0x2) != 0x0);
        bool IEnergy = ((ScoreF & 0x4) != 0x0);
        bool ISourceCount = ((ScoreF & 0x8) != 0x0);

        Score_e_Input.interactable = IDistance;
        Score_c_Input.interactable = IConsumption;
        Score_d_Input.interactable = IEnergy;
        Score_n_Input.interactable = ISourceCount;

        string ScoreNum;
        if (ScoreF == 0)
        {
            ScoreNum = "0";
        }
        else if ((!IDistance || ScoreParms[0] != 0) && (!IEnergy || ScoreParms[2] != 0))
        {
            ScoreNum = "1";
        }
        else
        {
            ScoreNum = (IDistance && ScoreParms[0] == 0 ? "E" : string.Empty) + (IEnergy && ScoreParms[2] == 0 ? "D" : string.Empty);
        }

        string ScoreDeNom;
        if ((IDistance && ScoreParms[0] != 0) || (IEnergy && ScoreParms[2] != 0) || ISourceCount || IConsumption)
        {
            ScoreDeNom = (IDistance && ScoreParms[0] != 0 ? "|E-e|" : string.Empty) + (IEnergy && ScoreParms[2] != 0 ? "|D-d|" : string.Empty) + (ISourceCount ? (ScoreParms[3] == 0 ? "N" : "|N-n|") : string.Empty) + (IConsumption ? (ScoreParms[1] == 0 ? "C" : "|C-c|") : string.Empty);
        }
        else
        {
            ScoreDeNom = "1";
        }

        ScoreNumerator.text = ScoreNum;
        ScoreDenumerator.text = ScoreDeNom;
        // Any change to the score function marks the series for reset at the next step or run.
        ResetTimeSeriesAtNextAction = true;
        AppendToConsole("Score Function modified.", GlobalUtilities.Severities.Info);
    }

    public void ThreadsModified()
    {
        AppendToConsole("Threads used modified.", GlobalUtilities.Severities.Info);
    }

    public void MutationStrengthModified()
    {
        AppendToConsole("Mutation Strength modified.", GlobalUtilities.Severities.Info);
    }

    /// <summary>
    /// Writes the edited message into the kept surface of the selected kept row; the message box is
    /// visible only while such a row is selected (see UpdateSurfaceStats).
    /// </summary>
    public void KeptMessageModified()
    {
        int MyIndex = SelectedKeptSurfaceElement.transform.GetSiblingIndex();
        KeptSurfaces[MyIndex].Message = SurfaceMessage.text;
    }

    // this is to try and separate the Debug.Log to avoid crashes and bring them back to the execution thread
    public void AppendToConsole(string Message, GlobalUtilities.Severities Criticality = GlobalUtilities.Severities.Info, int ErrorCode = 0)
    {
        // Only an immediate repeat is dropped: A, A, B shows A then B, while A, B, A shows all
        // three.
        if (PrevMessage != Message)
        {
            switch (Criticality)
            {
                case GlobalUtilities.Severities.Info:
                    Console.text += "<color=white>" + Message + "</color>\n";
                    break;
                case GlobalUtilities.Severities.Warning:
                    Console.text += "<color=yellow>" + Message + "</color>\n";
                    break;
                case GlobalUtilities.Severities.Error:
                    // Error codes are zero-padded to three digits, so 3 prints as 003.
                    Console.text += "<color=red> ERROR " + ErrorCode.ToString("000") + ":" + Message + "</color>\n";
                    break;
                // Any other severity value clears the console and the repeat memory without
                // writing anything.
                default:
                    PrevMessage = string.Empty;
                    Console.text = string.Empty;
                    return;
            }
            // Restarts LateUpdate's countdown so the view is trimmed or scrolled a few frames
            // later.
            ConsoleUpdated = 5;
            PrevMessage = Message;
        }
    }

    /// <summary>
    /// Prints and then clears the population's message list, each entry as error 003; consecutive
    /// identical entries show once because of AppendToConsole's repeat check.
    /// </summary>
    public void ShowPopulationErrorMessages()
    {
        if (GlobalControllerScript.MyPopulation.MyFlags.Messages.Count != 0)
        {
            AppendToConsole("Here is some internal info :  ", GlobalUtilities.Severities.Warning);
            for (int i = 0; i < GlobalControllerScript.MyPopulation.MyFlags.Messages.Count; i++)
            {
                AppendToConsole(GlobalControllerScript.MyPopulation.MyFlags.Messages[i], GlobalUtilities.Severities.Error, 3);
            }
            GlobalControllerScript.MyPopulation.MyFlags.Messages.Clear();
        }

    }

    /// <summary>
    /// Shows a surface's error once, then clears it so later calls stay silent.
    /// </summary>
    public void ShowSurfaceErrorMessage(MnesicSurface MySurface)
    {
        if (MySurface.ErrorMessage != string.Empty)
        {
            AppendToConsole("Surface " + MySurface.GetName() + " Returned error:" + MySurface.ErrorMessage, GlobalUtilities.Severities.Error, 4);
            MySurface.ErrorMessage = string.Empty;
        }
    }

    /// <summary>
    /// Builds the bit mask from the lit checks: e and n lit give 0x1 + 0x8 = 9.
    /// </summary>
    public int GetMyScoreFunction()
    {
        int OutputScore = 0;
        if (Score_e_Check.MyButtonState == BasicButton.ButtonStates.Lit)
        {
            OutputScore += 0x1;
        }
        if (Score_c_Check.MyButtonState == BasicButton.ButtonStates.Lit)
        {
            OutputScore += 0x2;
        }
        if (Score_d_Check.MyButtonState == BasicButton.ButtonStates.Lit)
        {
            OutputScore += 0x4;
        }
        if (Score_n_Check.MyButtonState == BasicButton.ButtonStates.Lit)
        {
            OutputScore += 0x8;
        }

        return OutputScore;
    }

    /// <summary>
    /// float.Parse uses the current culture and throws on empty or malformed text, which stops
    /// whichever caller asked for the parameters.
    /// </summary>
    public float[] GetMyScoreParams()
    {
        float[] OutputScoreParams = new float[4];

        OutputScoreParams[0] = float.Parse(Score_e_Input.text);
        OutputScoreParams[1] = float.Parse(Score_c_Input.text);
        OutputScoreParams[2] = float.Parse(Score_d_Input.text);
        OutputScoreParams[3] = float.Parse(Score_n_Input.text);

        return OutputScoreParams;
    }

    /// <summary>
    /// Restarts both data sets as one-element arrays bound to series 0 and distribution 0 (20
    /// bins); ScoresPlot.StartMe runs only while the plot has no children, so later setups reuse
    /// its objects.
    /// </summary>
    private void SetupPlot()
    {
        Vector2 PlotResolution = new Vector2(200, 150);
        int Fontsize = 9;
        HighScoresValues = new float[1];
        CurrentScoresValues = new float[1];

        if (ScoresPlot.transform.childCount == 0)   // only triger this once
        {
            ScoresPlot.StartMe();
        }
        ScoresPlot.SetResolution(PlotResolution);
        ScoresPlot.BackGroundColor = GlobalUtilitiesScript.GetColor(GlobalUtilities.ColorCode.Black, 0.2f);
        ScoresPlot.FontSize = Fontsize;
        ScoresPlot.TextColor = Color.yellow;

        ScoresPlot.SeriesPlotY.Clear();
        ScoresPlot.SeriesPlotY.Add(new SimplestPlot.SeriesClass());
        ScoresPlot.SeriesPlotY[0].MyColor = Color.cyan;
        ScoresPlot.SeriesPlotY[0].YValues = HighScoresValues;

        ScoresPlot.DistributionPlot.Clear();
        ScoresPlot.DistributionPlot.Add(new SimplestPlot.DistributionClass());
        ScoresPlot.DistributionPlot[0].MyColor = Color.cyan;
        ScoresPlot.DistributionPlot[0].NumberOfBins = 20;
        ScoresPlot.DistributionPlot[0].Values = CurrentScoresValues;

        ScoresPlot.MyPlotType = SimplestPlot.PlotType.TimeSeries;
        AfterSetup = true;
    }

    /// <summary>
    /// The lock takes the following if statement as its body, so only the reset runs under
    /// OneGenLocker, kept apart from the background updater; choosing the plot type and UpdatePlot
    /// run outside the lock.
    /// </summary>
    public void DoPlotsStuff()
    {
        lock (Population.Flags.OneGenLocker)
        if(ResetTimeSeries)
        {
            SetupPlot();
            if (GlobalControllerScript.MyPopulation != null)
            {
                // Pulls the current scores at once so the new series starts with the present
                // generation.
                UpdatePlotData();
            }

            ResetTimeSeries = false;
            ResetTimeSeriesAtNextAction = false;
        }

        if (PlotStatesButton.GetState() == 0)
        {
            ScoresPlot.MyPlotType = SimplestPlot.PlotType.TimeSeries;
        }
        else
        {
            ScoresPlot.MyPlotType = SimplestPlot.PlotType.Distribution;
        }
        ScoresPlot.UpdatePlot();
        PlotDataUpdated = false;
    }

    /// <summary>
    /// Never returns; each pulse of OneGenLocker wakes it for one UpdatePlotData call.
    /// </summary>
    private void UpdatePlotDataService(object Data)
    {
        while (true)
        {
            // Monitor.Wait must be called while holding the lock. The data is updated under the
            // same lock, which DoPlotsStuff holds while it resets the plot.
            lock (Population.Flags.OneGenLocker)
            {
                Monitor.Wait(Population.Flags.OneGenLocker);
                UpdatePlotData();
            }
        }
        
    }

    /// <summary>
    /// Adds one point to the high-score series by copying into an array one element longer, so
    /// lengths run 1, 2, 3 and so on; the first call after SetupPlot drops the old series and
    /// starts over.
    /// </summary>
    private void UpdatePlotData()
    {
        float[] TempArray;
        if (AfterSetup)
        {
            TempArray = new float[1];
            AfterSetup = false;
        }
        else
        {
            TempArray = new float[HighScoresValues.Length + 1];
            Array.Copy(HighScoresValues, TempArray, HighScoresValues.Length);
        }

        HighScoresValues = TempArray;
        // The plotted high score is the score of element 0 of CurrentPopulation.
        HighScoresValues[HighScoresValues.Length - 1] = GlobalControllerScript.MyPopulation.CurrentPopulation[0].Score;
        ScoresPlot.SeriesPlotY[0].YValues = HighScoresValues;

        // The distribution array is rebuilt at the population's current length each time.
        CurrentScoresValues = new float[GlobalControllerScript.MyPopulation.CurrentPopulation.Length];
        for (int i = 0; i < GlobalControllerScript.MyPopulation.CurrentPopulation.Length; i++)
        {
            CurrentScoresValues[i] = GlobalControllerScript.MyPopulation.CurrentPopulation[i].Score;
        }
        ScoresPlot.DistributionPlot[0].Values = CurrentScoresValues;

        // Tells the main thread new data is ready, and OperationEndedAt records when it arrived.
        PlotDataUpdated = true;
        OperationEndedAt = DateTime.Now;
    }
}
