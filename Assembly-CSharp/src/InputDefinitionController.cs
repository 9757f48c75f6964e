/*
 * Drives an input panel where the user browses a folder, ticks image files into an ordered
 * selection list, and turns that list into the frames of the shared MnesicSurface.MyInput. StartMe
 * must run first: it resolves every widget and sibling controller by fixed child indexes, and
 * every other method relies on those fields. Browsing fills FolderContents with a ".." row, then
 * subfolder rows, then file rows. Ticking a file adds or removes a row of the same name under
 * SelectedImagesContents, whose sibling order becomes the frame order. Two flags set during the
 * frame are handled in LateUpdate, and CreateInputObject pushes the list, steps per frame and
 * granularity into MyInput before resetting the preview, compare and genetics panels.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using MnesicSurfaceContainer;

/// <summary>
/// Keeps no frame data itself: the chosen images are the children of SelectedImagesContents, and
/// the built frames live in MnesicSurface.MyInput.
/// </summary>
public class InputDefinitionController : MonoBehaviour
{
    /// <summary>
    /// Controller references filled by StartMe; every other method uses them without null checks.
    /// </summary>
    private GlobalController GlobalControllerScript;
    private GlobalUtilities GlobalUtilitiesScript;
    private GuiButtonClickController GuiButtonClickControllerScript;
    private SurfaceObjectController SurfaceObjectControllerScript;
    private GeneticsController GeneticsControllerScript;
    private PreviewController PreviewControllerScript;
    private CompareController CompareControllerScript;
    private SurfaceDefinitionController SurfaceDefinitionControllerScript;

    /// <summary>
    /// Folder rows are used with child 0 holding a FolderElementButton and child 1 holding the tick
    /// BasicButton and Button; selected rows only use child 0.
    /// </summary>
    public GameObject FolderElementPrefab;
    public GameObject ImageSelectedPrefab;

    private GameObject FolderContents;
    private GameObject SelectedImagesContents;

    /// <summary>
    /// SelectFolderElement and SelectImage both clear the two fields before setting one, so after
    /// either call at most one of these is set.
    /// </summary>
    private GameObject SelectedFolderElement;
    private GameObject SelectedImage;

    private Text FolderText;
    private Text StatusText;
    private Text FormatText;
    private Text DimentionsText;
    private Text FramesCountText;

    private Text TotStepsText;
    private InputField StepsPerFrameInput;

    private BasicButton TickButton;
    private BasicButton UpButton;
    private BasicButton DownButton;
    private BasicButton KeepButton;

    /// <summary>
    /// Joined with "/" and a row name to build each path handed to CheckFrame and
    /// AddFrameToPosition.
    /// </summary>
    private string CurrentInputPath;

    /// <summary>
    /// Flags raised during the frame and cleared in LateUpdate once their work is done.
    /// </summary>
    private bool DoLatejobSelectFolder;
    private bool DoLateJobForRefresh;

    /// <summary>
    /// Cleared by the first ChangeFolder call.
    /// </summary>
    public bool FolderNeverSet = true;
    /// <summary>
    /// Set by CreateEnable; while false, adding images leaves the Keep button as it is.
    /// </summary>
    private bool EnabledCreate = true;

	// Use this for initialization
	public void StartMe ()
    {
        // Scene objects are found by name, so renaming "Controller" or "3DObjectMain" leaves these
        // fields null.
        GlobalControllerScript = GameObject.Find("Controller").GetComponent<GlobalController>();
        GlobalUtilitiesScript = GameObject.Find("Controller").GetComponent<GlobalUtilities>();
        GuiButtonClickControllerScript = GameObject.Find("Controller").GetComponent<GuiButtonClickController>();
        SurfaceObjectControllerScript = GameObject.Find("3DObjectMain").GetComponent<SurfaceObjectController>();
        // Sibling panels are taken by position under the parent, so reordering the hierarchy
        // attaches the wrong components.
        SurfaceDefinitionControllerScript = transform.parent.GetChild(2).GetComponent<SurfaceDefinitionController>();
        GeneticsControllerScript = transform.parent.GetChild(3).GetComponent<GeneticsController>();
        PreviewControllerScript = transform.parent.GetChild(4).GetComponent<PreviewController>();
        CompareControllerScript = transform.parent.GetChild(5).GetChild(0).GetComponent<CompareController>();

        // Child indexes 0 to 13 of this panel are a fixed layout that the fields below depend on.
        FolderContents = transform.GetChild(7).GetChild(1).GetChild(0).gameObject;
        SelectedImagesContents = transform.GetChild(8).GetChild(1).GetChild(0).gameObject;

        FolderText = transform.GetChild(0).GetChild(1).GetComponent<Text>();
        StatusText = transform.GetChild(1).GetChild(1).GetComponent<Text>();
        FormatText = transform.GetChild(2).GetChild(1).GetComponent<Text>();
        DimentionsText = transform.GetChild(3).GetChild(1).GetComponent<Text>();
        FramesCountText = transform.GetChild(4).GetChild(1).GetComponent<Text>();
        TotStepsText = transform.GetChild(6).GetChild(1).GetComponent<Text>();

        StepsPerFrameInput = transform.GetChild(5).GetChild(1).GetComponent<InputField>();

        TickButton = transform.GetChild(9).GetComponent<BasicButton>();
        UpButton = transform.GetChild(10).GetComponent<BasicButton>();
        DownButton = transform.GetChild(11).GetComponent<BasicButton>();
        KeepButton = transform.GetChild(12).GetComponent<BasicButton>();

        // MyInput must exist before StepsPerFrameChanged below calls UpdateStepsPerFrame on it.
        if(MnesicSurface.MyInput == null)
        {
            MnesicSurface.MyInput = new MnesicSurfaceInput(1, new Vector3Short(1, 1, 1));
        }

        // Parses the steps field, so it must already hold an integer; the call also deactivates
        // genetics and logs its warning at startup.
        StepsPerFrameChanged();
        UpdateFrameFeedBack(null);

        // The panel starts hidden once its references are resolved.
        GlobalControllerScript.PanelOnOff(GlobalController.GuiGlobalState.Input, false);
    }

    private void LateUpdate ()
    {
		// Raised by SetFolderElement when a folder row is activated; picks the first row of the
		// list, which PopulateFolderContents always creates as the ".." entry.
		if(DoLatejobSelectFolder)
        {
            DoLatejobSelectFolder = false;
            SelectedFolderElement = FolderContents.transform.GetChild(0).gameObject;
            SelectFolderElement(SelectedFolderElement);
        }
        // Raised by selection and list changes, so several changes in one frame lead to a single
        // recount here.
        if(DoLateJobForRefresh)
        {
            DoLateJobForRefresh = false;
            RecalculateTotalSteps();
        }
	}

    /// <summary>
    /// With FullPath false, iPath is resolved against the folder shown in FolderText, for example
    /// "/data/imgs" with ".." gives "/data" after GetFullPath normalises it.
    /// </summary>
    public void ChangeFolder(string iPath, bool FullPath = true)
    {
        if (FullPath)
        {
            CurrentInputPath = iPath;
        }
        else
        {
            // Relies on FolderText.text holding the current path, which the line below keeps true.
            CurrentInputPath = Path.GetFullPath(Path.Combine(FolderText.text, iPath));
        }

        // The path is also written into the saved game data.
        GlobalUtilitiesScript.MyGameData.ImagesPosition = CurrentInputPath;

        FolderText.text = CurrentInputPath;
        PopulateFolderContents();
        // Selections do not carry over from one folder to another.
        ClearSelectedImagesContents();
        FolderNeverSet = false;
    }

    /// <summary>
    /// Turns off the highlight on every browser row and resets the info labels to "-".
    /// </summary>
    public void CleanFoldersSelection()
    {
        foreach(Transform FolderElement in FolderContents.transform)
        {
            FolderElement.GetChild(0).GetComponent<FolderElementButton>().Deselect();
        }
        SelectedFolderElement = null;
        UpdateFrameFeedBack(null);
    }

    /// <summary>
    /// Same as CleanFoldersSelection for the selected-images list, and it also schedules a recount.
    /// </summary>
    public void CleanImageSelection()
    {
        foreach(Transform Image in SelectedImagesContents.transform)
        {
            Image.GetChild(0).GetComponent<FolderElementButton>().Deselect();
        }

        SelectedImage = null;
        UpdateFrameFeedBack(null);
        DoLateJobForRefresh = true;
    }

    /// <summary>
    /// Clears both lists, highlights the given row, and for a file row shows the CheckFrame result;
    /// folder rows leave the labels at "-" from the clean calls.
    /// </summary>
    public void SelectFolderElement(GameObject FolderElementObjectObject)
    {
        CleanFoldersSelection();
        CleanImageSelection();

        SelectedFolderElement = FolderElementObjectObject;
        FolderElementObjectObject.transform.GetChild(0).GetComponent<FolderElementButton>().SetState(FolderElementButton.ButtonStates.Lit);

        if (!(FolderElementObjectObject.transform.GetChild(0).GetComponent<FolderElementButton>().IsFolder))
        {
            CheckFrameFeedback CurrCheckFrameFeedBack = MnesicSurface.MyInput.CheckFrame(CurrentInputPath + "/" + FolderElementObjectObject.transform.name);
            UpdateFrameFeedBack(CurrCheckFrameFeedBack);
        }
    }

    /// <summary>
    /// Moves the highlight one row up or down and stops at either end. For example, with 5 rows the
    /// highlight at index 4 moving down returns, and index 2 moving up selects index 1. The browser
    /// list wins if both selections are set, and nothing happens if neither is.
    /// </summary>
    public void SelectNextScrollElement(bool Up)
    {
        int SelectedIndex = 0;

        if (SelectedFolderElement != null)
        {
            int FocusedElementSiblingIndex = SelectedFolderElement.transform.GetSiblingIndex();
            // Holds the child count, so the last valid index is this value minus one.
            int LastElementSiblingIndex = SelectedFolderElement.transform.parent.childCount;
            
            // && binds tighter than ||, so this reads as (Up at top) or (down at bottom).
            if (Up && FocusedElementSiblingIndex == 0 || !Up && FocusedElementSiblingIndex == LastElementSiblingIndex - 1)
            {
                return;
            }
            
            if (Up)
            {
                SelectedIndex = FocusedElementSiblingIndex - 1;
            }
            else
            {
                SelectedIndex = FocusedElementSiblingIndex + 1;
            }
            SelectFolderElement(FolderContents.transform.GetChild(SelectedIndex).gameObject);
        }
        else if(SelectedImage != null)
        {
            int FocusedImageSiblingIndex = SelectedImage.transform.GetSiblingIndex();
            int LastImageSiblingIndex = SelectedImage.transform.parent.childCount;

            if (Up && FocusedImageSiblingIndex == 0 || !Up && FocusedImageSiblingIndex == LastImageSiblingIndex - 1)
            {
                return;
            }

            if (Up)
            {
                SelectedIndex = FocusedImageSiblingIndex - 1;
            }
            else
            {
                SelectedIndex = FocusedImageSiblingIndex + 1;
            }

            SelectImage(SelectedImagesContents.transform.GetChild(SelectedIndex).gameObject);
        }
    }

    /// <summary>
    /// Acts on the highlighted row as if it were pressed. Folder rows get PointerUp, and their
    /// first row is selected in the next LateUpdate. File rows toggle their tick and their entry in
    /// the selection list.
    /// </summary>
    public void SetFolderElement()
    {
        if (SelectedFolderElement == null) { return; }

        FolderElementButton FolderButtonScript = SelectedFolderElement.transform.GetChild(0).GetComponent<FolderElementButton>();
        FolderButtonScript.PointerUp();
        
        if (FolderButtonScript.IsFolder)
        {
            DoLatejobSelectFolder = true;
        }
        else
        {
            // Unsupported files can never enter the selection list from here.
            if (FolderButtonScript.IsUnsupported) { return; }

            BasicButton FolderElementBTN = SelectedFolderElement.transform.GetChild(1).GetComponent<BasicButton>();

            // A tick that is neither Lit nor Unlit, such as Disabled, matches neither branch and
            // nothing changes.
            if (FolderElementBTN.MyButtonState == BasicButton.ButtonStates.Lit)
            {
                FolderElementBTN.SetState(BasicButton.ButtonStates.Unlit);
                RemoveImageSelection(SelectedFolderElement.name);
            }
            else if (FolderElementBTN.MyButtonState == BasicButton.ButtonStates.Unlit)
            {
                FolderElementBTN.SetState(BasicButton.ButtonStates.Lit);
                AddImageSelection(SelectedFolderElement);
            }
        }
    }

    /// <summary>
    /// Highlights one selected image, sets Up and Down from its position, and sends its pixels to
    /// the 3D surface. For example, with 3 images, index 2 gives Up Unlit and Down Disabled because
    /// 2 &lt; 2 is false.
    /// </summary>
    public void SelectImage (GameObject ImageObject)
    {
        CleanFoldersSelection();
        CleanImageSelection();

        SelectedImage = ImageObject;
        ImageObject.transform.GetChild(0).GetComponent<FolderElementButton>().SetState(FolderElementButton.ButtonStates.Lit);

        if (ImageObject.transform.GetSiblingIndex() == 0)
        {
            UpButton.SetState(BasicButton.ButtonStates.Disabled);
        }
        else
        {
            UpButton.SetState(BasicButton.ButtonStates.Unlit);
        }

        if (ImageObject.transform.GetSiblingIndex() < SelectedImagesContents.transform.childCount - 1)
        {
            DownButton.SetState(BasicButton.ButtonStates.Unlit);
        }
        else
        {
            DownButton.SetState(BasicButton.ButtonStates.Disabled);
        }


        // Unlike the earlier branches, this path reads Width, Height and MyBytes, so it needs
        // CheckFrame to return a non-null result.
        CheckFrameFeedback CurrCheckFrameFeedBack = MnesicSurface.MyInput.CheckFrame(CurrentInputPath + "/" + ImageObject.transform.name);
        UpdateFrameFeedBack(CurrCheckFrameFeedBack);

        // BytesToColors yields one grey Color per byte, so MyBytes is read as one byte per pixel
        // of Width by Height.
        Texture2D CurrT2D = new Texture2D(CurrCheckFrameFeedBack.Width, CurrCheckFrameFeedBack.Height);
        CurrT2D.SetPixels(BytesToColors(CurrCheckFrameFeedBack.MyBytes));
        SurfaceObjectControllerScript.SetImage(CurrT2D, CurrCheckFrameFeedBack.MyBytes);
    }

    /// <summary>
    /// Appends a row named like the file, so new images go last in frame order and
    /// RemoveImageSelection can find the row by name.
    /// </summary>
    public void AddImageSelection (GameObject ImageToAdd)
    {
        CheckFrameFeedback CurrCheckFrameFeedBack = MnesicSurface.MyInput.CheckFrame(CurrentInputPath + "/" + ImageToAdd.name);

        GameObject CurrObject = Instantiate(ImageSelectedPrefab, SelectedImagesContents.transform);
        CurrObject.name = ImageToAdd.name;
        CurrObject.transform.GetChild(0).GetComponent<FolderElementButton>().StartMe(true, false, false, FolderElementButton.ButtonStates.Unlit, ImageToAdd.name);

        if (EnabledCreate)
        {
            KeepButton.SetState(BasicButton.ButtonStates.Unlit);
        }
        DoLateJobForRefresh = true;
    }

    /// <summary>
    /// Destroys the first row whose name matches, resets the tick button and schedules a recount.
    /// </summary>
    public void RemoveImageSelection(string ImageNameToRemove)
    {
        GameObject ObjectToDestroy = null;
        foreach (Transform ChildObject in SelectedImagesContents.transform)
        {
            if (ChildObject.transform.name == ImageNameToRemove)
            {
                ObjectToDestroy = ChildObject.gameObject;
                break;
            }
        }
        Destroy(ObjectToDestroy);

        TickButton.SetState(BasicButton.ButtonStates.Unlit);

        // Destroy takes effect only at the end of the frame, so the removed row still counts here,
        // and a count of 1 means the list is about to become empty.
        if (SelectedImagesContents.transform.childCount == 1)
        {
            KeepButton.SetState(BasicButton.ButtonStates.Disabled);
        }

        DoLateJobForRefresh = true;
    }

    /// <summary>
    /// Needs SelectedImage to be set. The index is read before the move, so a row at 1 lands at 0
    /// and Up is disabled. For example, with 4 images, index 2 moves to 1 and Up stays Unlit.
    /// </summary>
    public void MoveImageUp()
    {
        int FocusedImageSiblingIndex = SelectedImage.transform.GetSiblingIndex();
        int TotalImages = SelectedImage.transform.parent.childCount;

        if (FocusedImageSiblingIndex > 0)
        {
            
            SelectedImage.transform.SetSiblingIndex(FocusedImageSiblingIndex - 1);
        }

        if (FocusedImageSiblingIndex <= 1)
        {
            UpButton.SetState(BasicButton.ButtonStates.Disabled);
        }
        else
        {
            UpButton.SetState(BasicButton.ButtonStates.Unlit);
        }

        // After moving up, a row is never last, so Down is always possible.
        DownButton.SetState(BasicButton.ButtonStates.Unlit);
    }
    
    /// <summary>
    /// Uses the index from before the move. For example, with 4 images, index 1 moves to 2 and 1
    /// &lt; 2 keeps Down Unlit, while index 2 moves to 3 and Down becomes Disabled.
    /// </summary>
    public void MoveImageDown()
    {
        int FocusedImageSiblingIndex = SelectedImage.transform.GetSiblingIndex();
        int TotalImages = SelectedImage.transform.parent.childCount;
        
        if (FocusedImageSiblingIndex < TotalImages - 1)
        {
            SelectedImage.transform.SetSiblingIndex(FocusedImageSiblingIndex + 1);
        }

        UpButton.SetState(BasicButton.ButtonStates.Unlit);

        if (FocusedImageSiblingIndex < TotalImages - 2)
        {
            DownButton.SetState(BasicButton.ButtonStates.Unlit);
        }
        else
        {
            DownButton.SetState(BasicButton.ButtonStates.Disabled);
        }
    }

    /// <summary>
    /// Unticks every supported file row and calls RemoveImageSelection for each, whether or not it
    /// was ticked, then resets the labels and disables Keep.
    /// </summary>
    public void DeselectAllImages()
    {
        FolderElementButton CurrFolderElementButton;
        BasicButton CurrBasicButton;

        foreach (Transform CurrTransform in FolderContents.transform)
        {
            CurrFolderElementButton = CurrTransform.GetChild(0).GetComponent<FolderElementButton>();
            CurrBasicButton = CurrTransform.GetChild(1).GetComponent<BasicButton>();
            if (!CurrFolderElementButton.IsFolder && !CurrFolderElementButton.IsUnsupported)
            {
                CurrBasicButton.SetState(BasicButton.ButtonStates.Unlit);
                RemoveImageSelection(CurrTransform.gameObject.name);
            }
        }

        UpdateFrameFeedBack(null);
        KeepButton.SetState(BasicButton.ButtonStates.Disabled);
    }
    
    /// <summary>
    /// Empties the selection list, then re-adds every supported file in browser order, so a custom
    /// order is lost and no file is added twice.
    /// </summary>
    public void SelectAllImages()
    {
        FolderElementButton CurrFolderElementButton;
        BasicButton CurrBasicButton;

        foreach (Transform CurrTransform in SelectedImagesContents.transform)
        {
            Destroy(CurrTransform.gameObject);
        }

        foreach (Transform CurrTransform in FolderContents.transform)
        {
            CurrFolderElementButton = CurrTransform.GetChild(0).GetComponent<FolderElementButton>();
            CurrBasicButton = CurrTransform.GetChild(1).GetComponent<BasicButton>();
            if (!CurrFolderElementButton.IsFolder && !CurrFolderElementButton.IsUnsupported)
            {
                CurrBasicButton.SetState(BasicButton.ButtonStates.Lit);
                AddImageSelection(CurrTransform.gameObject);
            }
        }

        UpdateFrameFeedBack(null);
    }

    /// <summary>
    /// Rebuilds MyInput from the selection list and resets the dependent panels; any exception
    /// stops the sequence and is logged to the genetics console.
    /// </summary>
    public void CreateInputObject()
    {
        try
        {
            MnesicSurface.MyInput.ClearFrames();
            foreach (Transform CurrTrans in SelectedImagesContents.transform)
            {
                // The order of sibling rows decides the frame order.
                MnesicSurface.MyInput.AddFrameToPosition(CurrentInputPath + "/" + CurrTrans.name);
            }
            // int.Parse throws on an empty or non-numeric steps field; the catch below then reports
            // it, leaving the frames cleared or only partly added.
            MnesicSurface.MyInput.UpdateStepsPerFrame(int.Parse(StepsPerFrameInput.text));
            MnesicSurface.MyInput.UpdateGranularity(SurfaceDefinitionControllerScript.GetGranularity());
            GlobalControllerScript.UpdateSurfaceSelections(true);
            // Slider length is frames times steps, for example 10 images at 5 steps gives 50.
            PreviewControllerScript.SetSlider(MnesicSurface.MyInput.GetFramesCount() * MnesicSurface.MyInput.GetStepsPerFrame());
            CompareControllerScript.SetSlider(MnesicSurface.MyInput.GetFramesCount() * MnesicSurface.MyInput.GetStepsPerFrame());
            SurfaceDefinitionControllerScript.UpdateMemories();
            GeneticsControllerScript.ActivateReset();
            // Makes the genetics panel reset its time series on its next action.
            GeneticsControllerScript.ResetTimeSeriesAtNextAction = true;
        }
        catch (System.Exception e)
        {
            GeneticsControllerScript.AppendToConsole("Input not created: " + e.Message, GlobalUtilities.Severities.Error);
            return;
        }
    }

    /// <summary>
    /// Restores the steps field from saved game data, then runs the change handler so MyInput and
    /// the population get the value.
    /// </summary>
    public void ApplyStateData()
    {
        StepsPerFrameInput.text = GlobalUtilitiesScript.MyGameData.StepsPerFrame.ToString();
        StepsPerFrameChanged();
    }

    /// <summary>
    /// Throws if the steps field is empty or not numeric.
    /// </summary>
    public void CollectStateData()
    {
        GlobalUtilitiesScript.MyGameData.StepsPerFrame = int.Parse(StepsPerFrameInput.text);
    }

    /// <summary>
    /// Rebuilds the browser as a ".." row, then subfolders, then files, each in the order the
    /// Directory calls return them. Each file is checked with CheckFrame so unsupported ones can be
    /// marked.
    /// </summary>
    private void PopulateFolderContents()
    {
        foreach (Transform CurrTransform in FolderContents.transform)
        {
            Destroy(CurrTransform.gameObject);
        }

        string[] CurrentFilesPaths = Directory.GetFiles(CurrentInputPath);
        string[] CurrentFoldersPaths = Directory.GetDirectories(CurrentInputPath);

        GameObject BackCurrObject = Instantiate(FolderElementPrefab, FolderContents.transform);
        BackCurrObject.name = "..";
        BackCurrObject.transform.GetChild(0).GetComponent<FolderElementButton>().StartMe(false, true, false, FolderElementButton.ButtonStates.Unlit, "..");

        foreach (string CurrentFolderPath in CurrentFoldersPaths)
        {
            string CurrentFileName = new DirectoryInfo(CurrentFolderPath).Name;
            GameObject CurrObject = Instantiate(FolderElementPrefab, FolderContents.transform);
            CurrObject.name = CurrentFileName;
            CurrObject.transform.GetChild(0).GetComponent<FolderElementButton>().StartMe(false, true, false, FolderElementButton.ButtonStates.Unlit, CurrentFileName);
        }

        foreach(string CurrentFilePath in CurrentFilesPaths)
        {
            string CurrentFileName = Path.GetFileName(CurrentFilePath);
            CheckFrameFeedback CurrCheckFrameFeedBack = MnesicSurface.MyInput.CheckFrame(CurrentInputPath + "/" + CurrentFileName);

            GameObject CurrObject = Instantiate(FolderElementPrefab, FolderContents.transform);
            CurrObject.name = CurrentFileName;
            // A file counts as unsupported only when the CheckFrame message contains one of these
            // phrases, so a change in that wording changes which rows are blocked.
            CurrObject.transform.GetChild(0).GetComponent<FolderElementButton>().StartMe(false, false, CurrCheckFrameFeedBack.Message.Contains("Pixel Format NOT Supported") || CurrCheckFrameFeedBack.Message.Contains("Image Type NOT") ? true : false, FolderElementButton.ButtonStates.Unlit, CurrentFileName);
            // CurrObject is declared inside the loop, so each listener captures its own row.
            CurrObject.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() => { Input_FolderElementTick(CurrObject); });
        }
    }
    
    /// <summary>
    /// Empties the selection list and disables Up, Down, Keep and the button at child 13, since no
    /// image is left to act on.
    /// </summary>
    private void ClearSelectedImagesContents()
    {
        foreach(Transform CurrentImage in SelectedImagesContents.transform)
        {
            Destroy(CurrentImage.gameObject);
        }

        UpButton.SetState(BasicButton.ButtonStates.Disabled);
        DownButton.SetState(BasicButton.ButtonStates.Disabled);
        KeepButton.SetState(BasicButton.ButtonStates.Disabled);
        transform.GetChild(13).GetComponent<BasicButton>().SetState(BasicButton.ButtonStates.Disabled);

        UpdateFrameFeedBack(null);
    }

    /// <summary>
    /// Null shows "-" everywhere, an unsupported pixel format shows only the message, and any other
    /// result shows message, format and size; every path ends with a recount.
    /// </summary>
    private void UpdateFrameFeedBack(CheckFrameFeedback FrameFeedback)
    {
        if(FrameFeedback == null)
        {
            StatusText.text = "-";
            FormatText.text = "-";
            DimentionsText.text = "-";
            FramesCountText.text = SelectedImagesContents.transform.childCount.ToString();
        }
        else if (FrameFeedback.Message.Contains("Pixel Format NOT Supported"))
        {
            StatusText.text = FrameFeedback.Message;
            FormatText.text = "-";
            DimentionsText.text = "-";
            FramesCountText.text = SelectedImagesContents.transform.childCount.ToString();
        }
        else
        {
            StatusText.text = FrameFeedback.Message;
            FormatText.text = FrameFeedback.MyPixelFormat.ToString();
            DimentionsText.text = FrameFeedback.Width + "x" + FrameFeedback.Height;
            FramesCountText.text = SelectedImagesContents.transform.childCount.ToString();
        }

        RecalculateTotalSteps();
    }

    /// <summary>
    /// Pushes the steps value to MyInput and to the population if one exists, deactivates genetics
    /// and warns the user. A non-numeric field throws in the first parse, before anything is
    /// updated.
    /// </summary>
    public void StepsPerFrameChanged()
    {
        RecalculateTotalSteps();
        MnesicSurface.MyInput.UpdateStepsPerFrame(int.Parse(StepsPerFrameInput.text));
        GlobalControllerScript.UpdateSurfaceSelections(false);
        if (GlobalControllerScript.MyPopulation != null)
        {
            GlobalControllerScript.MyPopulation.SetStepsPerFrame(int.Parse(StepsPerFrameInput.text));
        }
        GeneticsControllerScript.DeActivateAll();
        GeneticsControllerScript.AppendToConsole("Steps Per Frame modified. You will have to reset the input, for the changes to have effect.", GlobalUtilities.Severities.Warning);
    }

    /// <summary>
    /// For example, 12 selected images at 4 steps per frame shows "12" and "48".
    /// </summary>
    public void RecalculateTotalSteps()
    {
        FramesCountText.text = (SelectedImagesContents.transform.childCount).ToString();
        TotStepsText.text = (SelectedImagesContents.transform.childCount * int.Parse(StepsPerFrameInput.text)).ToString();
    }

    /// <summary>
    /// Reads the tick state when the listener runs: Unlit removes the row from the selection list,
    /// and any other state adds it.
    /// </summary>
    public void Input_FolderElementTick(GameObject ButtonObj)
    {
        BasicButton ButtonScript = ButtonObj.transform.GetChild(1).GetComponent<BasicButton>();
        if (ButtonScript.MyButtonState == BasicButton.ButtonStates.Unlit)
        {
            RemoveImageSelection(ButtonObj.name);
        }
        else
        {
            AddImageSelection(ButtonObj);
        }
    }

    /// <summary>
    /// Records whether creating an input is allowed and sets the Keep button to match.
    /// </summary>
    public void CreateEnable(bool Enable)
    {
        if(Enable)
        {
            EnabledCreate = true;

            // Keep is re-enabled only if some images are selected.
            if(SelectedImagesContents.transform.childCount != 0)
                KeepButton.SetState(BasicButton.ButtonStates.Unlit);
        }
        else
        {
            EnabledCreate = false;
            KeepButton.SetState(BasicButton.ButtonStates.Disabled);
        }
    }

    /// <summary>
    /// Turns each byte into a grey colour with equal red, green and blue and alpha 1, for example
    /// 128 gives about 0.502 on each channel.
    /// </summary>
    private Color[] BytesToColors(byte[] Inputs)
    {
        Color[] ReturnValue = new Color[Inputs.Length];

        for (int i = 0; i < Inputs.Length; i++)
        {
            // Dividing by 255 maps 0..255 to 0..1, so full white stays white.
            float CurrValue = Inputs[i] / (float)255;
            ReturnValue[i] = new Color(CurrValue, CurrValue, CurrValue);
        }

        return ReturnValue;
    }
}
