/*
 * Builds in code the object tree the scripts read. The constructor first makes the Controller
 * object with its script components, the hidden Prefabs holder, the canvas, and the two surface
 * objects with a camera each. It then builds the action bar and five panels, and last hands panels
 * and objects to the controllers' fields. The helpers Make, Row, Field, Slider, Timeline, List,
 * Button and ListRow create children in a fixed order, with the label at 0 and the value at 1.
 * Events go in as EventTrigger entries through On. Hover wiring depends on the name's prefix, and
 * ButtonPressed wiring on the DownButtons and PressedButtons lists. Roots lists what Player
 * searches.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds in code the objects and components the scripts expect, as the engine would load their
/// scene, and wires the events the inspector wired.
/// </summary>
public class Scene
{
    /// <summary>
    /// Objects whose name starts with one of these report hover and unhover to HoverController;
    /// InputFields are left out.
    /// </summary>
    static readonly string[] HoverPrefixes = { "Button", "Input_", "Surface_", "Genetics_", "Preview_", "Compare_", "Radio", "HoverTextArea" };
    /// <summary>
    /// These buttons call ButtonPressed on pointer down, before their BasicButton's own handler
    /// runs.
    /// </summary>
    static readonly string[] DownButtons = { "ButtonInputDefinition", "ButtonMnesicSurface", "ButtonGeneticParams", "ButtonPreview", "ButtonCompare" };
    /// <summary>
    /// These buttons call ButtonPressed on pointer up, after their BasicButton's PointerUp handler.
    /// </summary>
    static readonly string[] PressedButtons =
    {
        "ButtonInfo", "ButtonExit", "ButtonSave", "Input_SelectAll", "Input_UpButton", "Input_DownButton", "Input_RecycleButton",
        "Input_KeepButton", "Surface_ActivationFunctionButton", "Genetics_ResetFromExample", "Genetics_ResetPopulation",
        "Genetics_StepButton", "Genetics_StartStopButton", "Genetics_PlotButton", "RadioCS", "RadioCPP",
        "Preview_VectorTypeButton", "Preview_VectorColorButton", "Preview_ToggleVectors", "Preview_TransTypeButton",
        "Preview_ColorTypeButton", "Preview_ColorButton1", "Preview_ColorButton2", "Preview_ToggleNeurons",
        "Preview_StepBackwardButton", "Preview_StepForwardButton", "Preview_SpeedButton", "Preview_LoopButton",
        "Preview_PlotNeuronCountButton", "Preview_PlotConsumptionButton", "Preview_PlotEEnergyButton", "Preview_ProtMEnergyButton",
        "Compare_StepBackwardButton", "Compare_StepForwardButton", "Compare_SpeedButton", "Compare_LoopButton",
        "Compare_PlotNeuronCountButton", "Compare_PlotConsumptionButton", "Compare_PlotEEnergyButton", "Compare_ProtMEnergyButton"
    };

    /// <summary>
    /// Prefabs is kept out of Roots, so Player's path search never reaches the templates.
    /// </summary>
    public GameObject Controller, Canvas, Prefabs;
    public GameObject[] Roots;
    GuiButtonClickController Clicks;
    HoverController Hover;
    GlobalUtilities Utilities;

    public Scene()
    {
        Controller = new GameObject("Controller");
        // Both gradients are set to new Gradient objects before any script uses them.
        Utilities = Controller.AddComponent<GlobalUtilities>();
        var Global = Controller.AddComponent<GlobalController>();
        Clicks = Controller.AddComponent<GuiButtonClickController>();
        var Mouse = Controller.AddComponent<MouseOperations>();
        Hover = Controller.AddComponent<HoverController>();
        Utilities.GradientRed = new Gradient();
        Utilities.GradientBlue = new Gradient();

        Prefabs = new GameObject("Prefabs");
        // Set inactive, so the templates under it stay hidden.
        Prefabs.SetActive(false);
        Canvas = new GameObject("MainCanvas", typeof(RectTransform));
        // The two surfaces stand 2000 units apart on x. Each camera sits 4 up and 500 back from
        // its own surface, so each camera sees only one of them.
        var Main = SurfaceObject("3DObjectMain", new Vector3(1000, 0, 0));
        var Secondary = SurfaceObject("3DObjectSecondary", new Vector3(-1000, 0, 0));
        var CameraMain = new GameObject("CameraMain", typeof(Camera));
        CameraMain.transform.position = new Vector3(1000, 4, -500);
        var CameraSecondary = new GameObject("CameraSecondary", typeof(Camera));
        CameraSecondary.transform.position = new Vector3(-1000, 4, -500);
        Roots = new[] { Controller, Canvas, Main, Secondary, CameraMain, CameraSecondary };

        var ActionBar = Make("ActionBar", Canvas);
        var ActionPanel = Make("ActionPanel", ActionBar, typeof(GridLayoutGroup));
        // The grid type is looked up by name in Assembly-CSharp, and its Columns field is set by
        // reflection to 6, one per action button built below.
        var Grid = ActionPanel.AddComponent(Type.GetType("DynamicGridLayoutGroup, Assembly-CSharp"));
        Grid.GetType().GetField("Columns").SetValue(Grid, 6);
        foreach (var Name in new[] { "ButtonInputDefinition", "ButtonMnesicSurface", "ButtonGeneticParams", "ButtonPreview", "ButtonCompare", "ButtonExport" })
            Button(Name, ActionPanel, true);
        Button("ButtonSave", ActionBar);
        Button("ButtonInfo", ActionBar);
        Button("ButtonExit", ActionBar);
        var HoverBox = Make("HoverBox", ActionBar, typeof(MyTextSizeFitter));
        // HoverTextArea sits under Mask under HoverBox. Its name matches a hover prefix, so it
        // reports hover too.
        var HoverText = Make("HoverTextArea", Make("Mask", HoverBox), typeof(Text));
        var MouseState = Make("MouseState", ActionBar, typeof(Text));

        var Input = InputPanel();
        var Surface = SurfacePanel();
        var Genetics = GeneticsPanel();
        var Preview = PreviewPanel();
        var Compare = ComparePanel();

        Global.ActionPanel = ActionPanel;
        // Each panel goes to both controllers, except Compare.
        Global.InputPanel = Clicks.InputPanel = Input;
        Global.SurfacePanel = Clicks.SurfacePanel = Surface;
        Global.GeneticsPanel = Clicks.GeneticsPanel = Genetics;
        Global.PreviewPanel = Clicks.PreviewPanel = Preview;
        Global.ComparePanel = Compare;
        // GuiButtonClickController gets CompareControls, the panel's first child, which holds the
        // CompareController.
        Clicks.ComparePanel = Compare.transform.GetChild(0).gameObject;
        Mouse.MessageFeedback = MouseState.GetComponent<Text>();
        Mouse.MainObject = Main;
        Mouse.SecondaryObject = Secondary;
        Hover.TextObject = HoverText;
    }

    // ---- building blocks ----

    GameObject Make(string Name, GameObject Parent, params Type[] Components)
    {
        // Every object from Make has a RectTransform first, then the given components.
        var Go = new GameObject(Name, new[] { typeof(RectTransform) }.Concat(Components).ToArray());
        Go.transform.SetParent(Parent.transform);
        // Hover wiring is added before any other entry, so on hover HoverController is called
        // before a button's own enter and exit handlers.
        if (HoverPrefixes.Any(Name.StartsWith) && !Components.Contains(typeof(InputField)))
        {
            On(Go, EventTriggerType.PointerEnter, () => Hover.ObjectHovered(Go));
            On(Go, EventTriggerType.PointerExit, () => Hover.ObjectUnhovered());
        }
        return Go;
    }

    static void On(GameObject Go, EventTriggerType Type, Action Call)
    {
        // One EventTrigger per object is reused, so entries run in the order they were added.
        var Trigger = Go.GetComponent<EventTrigger>() ?? Go.AddComponent<EventTrigger>();
        var Entry = new EventTrigger.Entry { eventID = Type };
        // The event data is dropped; Call takes no argument.
        Entry.callback.AddListener(Data => Call());
        Trigger.triggers.Add(Entry);
    }

    GameObject Label(GameObject Parent, string Name = "Label", string Value = "")
    {
        var Go = Make(Name, Parent, typeof(Text));
        Go.GetComponent<Text>().text = Value;
        return Go;
    }

    /// <summary>A BasicButton with an Image, starting unlit unless Lit; States gives it InternalButtonStates.</summary>
    GameObject Button(string Name, GameObject Parent, bool Switch = false, int States = 0, Action OnRelease = null, bool Lit = false)
    {
        var Go = Make(Name, Parent, typeof(Image));
        // Added before BasicButton's entries, so this runs ahead of them on pointer down.
        if (DownButtons.Contains(Name)) On(Go, EventTriggerType.PointerDown, () => Clicks.ButtonPressed(Go));
        var Basic = Go.AddComponent<BasicButton>();
        Basic.SwitchNButton = Switch;
        // Current and previous state start equal, so no change is pending at start.
        Basic.MyButtonState = Basic.PrevButtonState = Lit ? BasicButton.ButtonStates.Lit : BasicButton.ButtonStates.Unlit;
        // Each of the six sprites gets the button name plus its state, so sprites of different
        // buttons can be told apart.
        foreach (var Sprite in new[] { "Lit", "Unlit", "Pressed", "Disabled", "HoveredLit", "HoveredUnlit" })
            typeof(BasicButton).GetField("Sprite" + Sprite).SetValue(Basic, new Sprite { name = Name + Sprite });
        if (States > 0)
        {
            var Internal = Go.AddComponent<InternalButtonStates>();
            // One lit and one unlit sprite per internal state, named by index: Lit0, Unlit0, and
            // so on.
            Internal.LitSprites = Enumerable.Range(0, States).Select(I => new Sprite { name = "Lit" + I }).ToArray();
            Internal.UnlitSprites = Enumerable.Range(0, States).Select(I => new Sprite { name = "Unlit" + I }).ToArray();
        }
        // Handler order on pointer up: BasicButton first, then ButtonPressed for PressedButtons,
        // then OnRelease.
        On(Go, EventTriggerType.PointerDown, Basic.PointerDown);
        On(Go, EventTriggerType.PointerUp, Basic.PointerUp);
        On(Go, EventTriggerType.PointerEnter, Basic.PointerEnter);
        On(Go, EventTriggerType.PointerExit, Basic.PointerExit);
        if (PressedButtons.Contains(Name)) On(Go, EventTriggerType.PointerUp, () => Clicks.ButtonPressed(Go));
        if (OnRelease != null) On(Go, EventTriggerType.PointerUp, OnRelease);
        return Go;
    }

    /// <summary>An InputField; with bounds it gets an InputChecker (Int: integer; bounds inclusive where said).</summary>
    GameObject Field(GameObject Parent, string Value, Action Changed, bool Int = true, float? Min = null, float? Max = null, bool MinEquals = false, bool MaxEquals = false, string Name = "InputField")
    {
        // The EventTrigger is added here, so the listener below always finds one even when Changed
        // is null.
        var Go = Make(Name, Parent, typeof(InputField), typeof(EventTrigger));
        var Field = Go.GetComponent<InputField>();
        Field.text = Value;
        // Changed is kept as an EndDrag entry, an event Player's Deliver never sends. It is
        // reached only through the end-of-edit listener below, and only when no checker exists.
        if (Changed != null) On(Go, EventTriggerType.EndDrag, Changed);
        InputChecker Checker = null;
        if (Min != null || Max != null)
        {
            Checker = Go.AddComponent<InputChecker>();
            Checker.IntegerNFloating = Int;
            // A missing bound becomes the float extreme, so only the given side limits the value.
            Checker.Min = Min ?? float.MinValue;
            Checker.Max = Max ?? float.MaxValue;
            Checker.MinEquals = MinEquals;
            Checker.MaxEquals = MaxEquals;
        }
        // On end of edit, a field with bounds runs only its checker. A field without bounds runs
        // each trigger entry with null data, which here means Changed alone, since InputFields get
        // no hover entries.
        Field.onEndEdit.AddListener(Text =>
        {
            if (Checker != null) Checker.Check();
            else foreach (var Entry in Go.GetComponent<EventTrigger>().triggers) Entry.callback.Invoke(null);
        });
        return Go;
    }

    /// <summary>A row: a label Text at 0 and its value at 1.</summary>
    GameObject Row(GameObject Parent, string Name, Func<GameObject, GameObject> Value = null)
    {
        // Child 0 is the label, and child 1 is either a "Value" text set to "-" or what Value
        // builds.
        var Go = Make(Name, Parent);
        Label(Go);
        if (Value == null) Label(Go, "Value", "-"); else Value(Go);
        return Go;
    }

    GameObject Slider(GameObject Parent, float Min, float Max, Action<float> Changed)
    {
        var Go = Make("Slider", Parent, typeof(Slider));
        var Bar = Go.GetComponent<Slider>();
        Bar.maxValue = Max;
        Bar.minValue = Min;
        // Changed gets the slider's new value.
        Bar.onValueChanged.AddListener(V => Changed(V));
        return Go;
    }

    /// <summary>A timeline: a label at 0, the slider at 1 (its changes go to Changed), the step label at 2.</summary>
    void Timeline(string Name, GameObject Parent, Action Changed)
    {
        var Go = Make(Name, Parent);
        Label(Go);
        // The timeline's slider runs from 0 to 1, and Changed ignores the value.
        Slider(Go, 0, 1, V => Changed());
        Label(Go, "Value");
    }

    /// <summary>A list: a label at 0, then viewport 1 holding the content 0.</summary>
    GameObject List(GameObject Parent, string Name)
    {
        // Viewport is child 1 because the label is child 0; Content sits inside it.
        var Go = Make(Name, Parent, typeof(ScrollRect));
        Label(Go);
        Make("Content", Make("Viewport", Go));
        return Go;
    }

    /// <summary>
    /// Surface objects are roots outside the canvas. Each is tilted by -20 and -25 degrees and has
    /// two MeshRenderer children, Image and Surface.
    /// </summary>
    GameObject SurfaceObject(string Name, Vector3 Position)
    {
        var Go = new GameObject(Name);
        Go.transform.position = Position;
        Go.transform.rotation = Quaternion.Euler(-20, -25, 0);
        var Controller = Go.AddComponent<SurfaceObjectController>();
        new GameObject("Image", typeof(MeshRenderer)).transform.SetParent(Go.transform);
        new GameObject("Surface", typeof(MeshRenderer)).transform.SetParent(Go.transform);
        // The neuron prefab is built on the first call and shared by both surfaces. Prefabs must
        // already exist, which the constructor ensures by making it first.
        if (NeuronPrefab == null)
        {
            NeuronPrefab = new GameObject("Neuron", typeof(MeshRenderer), typeof(LineRenderer));
            NeuronPrefab.transform.SetParent(Prefabs.transform);
        }
        Controller.NeuronPrefab = NeuronPrefab;
        return Go;
    }

    GameObject NeuronPrefab;

    /// <summary>A list row: "Name" (Image, the row's button script, EventTriggerOverrider) with its Text, then the buttons.</summary>
    GameObject ListRow<TButton>(string Name, bool Folder, params Tuple<string, bool>[] Buttons) where TButton : MonoBehaviour
    {
        // Built under Prefabs, so each row template stays hidden.
        var Go = Make(Name, Prefabs);
        var Face = Make("Name", Go, typeof(Image), typeof(TButton), typeof(EventTriggerOverrider));
        Face.GetComponent<EventTriggerOverrider>().FolderElementNotSurfaceElement = Folder;
        // ColorLit, ColorUnlit and ColorHovered are set by reflection to grey, dark grey and
        // celest.
        foreach (var Field in new[] { "ColorLit", "ColorUnlit", "ColorHovered" })
            typeof(TButton).GetField(Field).SetValue(Face.GetComponent<TButton>(),
                Utilities.GetColor(Field == "ColorLit" ? GlobalUtilities.ColorCode.Grey : Field == "ColorUnlit" ? GlobalUtilities.ColorCode.DarkGrey : GlobalUtilities.ColorCode.Celest));
        Label(Face, "Text");
        // Each tuple gives a button's name and whether it is a switch. Its added UI Button lets
        // Player's Click invoke onClick.
        foreach (var Button in Buttons)
            this.Button(Button.Item1, Go, Button.Item2).AddComponent<Button>();
        return Go;
    }

    // ---- panels ----

    GameObject InputPanel()
    {
        var Panel = Make("InputPanel", Canvas);
        var Controller = Panel.AddComponent<InputDefinitionController>();
        foreach (var Name in new[] { "Input_FolderInput", "Input_Status", "Input_Format", "Input_Dimention", "Input_FramesCount" })
            Row(Panel, Name);
        // Steps per frame is an integer from 0 to 1000, with both bounds left non-inclusive.
        Row(Panel, "Input_StepsPerFrame", Go => Field(Go, "20", () => Controller.StepsPerFrameChanged(), true, 0, 1000));
        Row(Panel, "Input_TotalSteps");
        List(Panel, "Input_FolderContents");
        List(Panel, "Input_SelectedImages");
        Button("Input_SelectAll", Panel, true);
        foreach (var Name in new[] { "Input_UpButton", "Input_DownButton", "Input_KeepButton", "Input_RecycleButton" })
            Button(Name, Panel);
        // FolderElement rows have a Tick switch; ImageSelected rows have no buttons.
        Controller.FolderElementPrefab = ListRow<FolderElementButton>("FolderElement", true, Tuple.Create("Tick", true));
        Controller.ImageSelectedPrefab = ListRow<FolderElementButton>("ImageSelected", true);
        return Panel;
    }

    GameObject SurfacePanel()
    {
        var Panel = Make("SurfacePanel", Canvas);
        var Controller = Panel.AddComponent<SurfaceDefinitionController>();
        // One action shared by every field that changes the neuron parameters.
        Action Params = () => Controller.NeuronParamsChanged();
        foreach (var Axis in new[] { "X", "Y", "Z" })
            Row(Panel, "Surface_" + Axis + "Size", Go => Field(Go, "3", () => Controller.DimentionsChanged(), true, 0, 1000));
        // Integer from 0 to 36; only 36 itself is allowed.
        Row(Panel, "Surface_AngleDistributionBins", Go => Field(Go, "36", Params, true, 0, 36, false, true));
        Row(Panel, "Surface_ActivationFunction", Go => Button("Surface_ActivationFunctionButton", Go, false, 3));
        Row(Panel, "Surface_MaxActivationEndurance", Go => Field(Go, "20", Params, true, 3, 100, true, true));
        // Min is the row's value at child 1, and Max is added after it at child 2. Each field
        // tells the controller which side changed before the parameters are recalculated.
        var Refractory = Row(Panel, "Surface_MinMaxRefractory", Go => Field(Go, "3", () => { Controller.SetMinmaxRefactory(true); Params(); }, true, 1, 10, true, true, "Min"));
        Field(Refractory, "10", () => { Controller.SetMinmaxRefactory(false); Params(); }, true, 3, 100, true, true, "Max");
        Row(Panel, "Surface_ActivationThreshold", Go => Field(Go, "0.5", Params, false, 0, 1, true, false));
        Row(Panel, "Surface_CurrentDensityMagnitude", Go => Field(Go, "1", Params, false, 0, 1, false, true));
        foreach (var Name in new[] { "Surface_TotalNeurons", "Surface_MemoryPerNeuron", "Surface_TotalSteps", "Surface_MemoryPerSurface", "Surface_TotalMemory", "Surface_GPUCard", "Surface_GPUDrivers" })
            Row(Panel, Name);
        Label(Panel, "Surface_Message");
        var Devices = Make("Surface_DeviceSelection", Panel, typeof(RadioSelector));
        Label(Devices);
        Label(Devices, "Title");
        // The radio group holds the BasicButtons of RadioCS and RadioCPP, in that order.
        Devices.GetComponent<RadioSelector>().AllRadios = new[] { Button("RadioCS", Devices), Button("RadioCPP", Devices) }.Select(B => B.GetComponent<BasicButton>()).ToArray();
        // The streams field has bounds but no change action.
        Row(Panel, "Surface_Streams", Go => Field(Go, "0", null, true, 1, 10, true, true));
        return Panel;
    }

    GameObject GeneticsPanel()
    {
        var Panel = Make("GeneticsPanel", Canvas);
        var Controller = Panel.AddComponent<GeneticsController>();
        var Link = Panel.AddComponent<GeneticsSlidersLink>();
        var Sliders = new Slider[5];
        var Names = new[] { "Genetics_Crossover", "Genetics_Mutation", "Genetics_MutationStrength", "Genetics_Copy", "Genetics_New" };
        for (var I = 0; I < Names.Length; I++)
        {
            var Row = Make(Names[I], Panel);
            Label(Row);
            Label(Row, "Value");
            // Mutation strength, index 2, is not linked to the others. It gets a SliderToText with
            // Max 0.1, and its changes go straight to the controller.
            if (I == 2)
            {
                var ToText = Row.AddComponent<SliderToText>();
                ToText.Transform = true;
                ToText.Max = 0.1f;
                Sliders[I] = Slider(Row, 0, 100, V => { ToText.Check(); Controller.MutationStrengthModified(); }).GetComponent<Slider>();
            }
            else Sliders[I] = Slider(Row, 0, 100, V => Link.Check(Row)).GetComponent<Slider>();
        }
        Link.CrossoverSlider = Sliders[0];
        Link.MutationSlider = Sliders[1];
        Link.CopySlider = Sliders[3];
        Link.NewSlider = Sliders[4];

        var Score = Make("Genetics_ScoreFunction", Panel);
        Label(Score);
        // Four score terms, each a field and a check switch, both calling ScoreFunctionModified.
        for (var I = 1; I <= 4; I++)
        {
            var Row = Make("Genetics_ScoreTerm" + I, Score);
            Label(Row);
            Field(Row, "0.00", () => Controller.ScoreFunctionModified());
            Button("Genetics_ScoreCheck" + I, Row, true, 0, () => Controller.ScoreFunctionModified());
        }
        var Formula = Make("Formula", Score);
        Label(Formula, "Numerator");
        Label(Formula, "Denominator");

        // A population change also redraws the linked sliders.
        Row(Panel, "Genetics_Population", Go => Field(Go, "50", () => { Controller.PopulationModified(); Link.DrawEm(); }, true, 5, 1000, true, true));
        Row(Panel, "Genetics_Generations", Go => Field(Go, "5", () => Controller.GenerationsModified(), true, 1, 1000, true, true));
        Row(Panel, "Genetics_Threads", Go => Field(Go, "4", () => Controller.ThreadsModified(), true, 1, 50, true, true));
        List(Panel, "Genetics_SurfacesVolatile");
        List(Panel, "Genetics_SurfacesKept");
        Button("Genetics_ResetFromExample", Panel);
        Button("Genetics_ResetPopulation", Panel);
        Button("Genetics_StepButton", Panel);
        Button("Genetics_StartStopButton", Panel, false, 2);
        var Console = List(Panel, "Genetics_Console");
        // Puts the console text at Genetics_Console/Viewport/Content: child 1 of the list is
        // Viewport, and its child 0 is Content.
        Label(Console.transform.GetChild(1).GetChild(0).gameObject, "Text");
        foreach (var Name in new[] { "Genetics_CurrentGeneration", "Genetics_HighestScore", "Genetics_SurfaceEnergy", "Genetics_SurfaceConsumption",
                                     "Genetics_SurfaceDistance", "Genetics_SurfaceSourcesCount", "Genetics_Score" })
            Row(Panel, Name);
        var Message = Make("Genetics_KeptSurfaceMessage", Panel);
        Label(Message);
        Label(Message, "Title");
        Field(Message, "", () => Controller.KeptMessageModified());
        Make("Genetics_ScoresPlot", Panel, typeof(SimplestPlot));
        Button("Genetics_PlotButton", Panel, false, 2);
        // Volatile rows have a Keep button; kept rows have Remove and a Tick switch.
        Controller.SurfaceVolatilePrefab = ListRow<SurfaceElementButton>("SurfaceVolatile", false, Tuple.Create("Keep", false));
        Controller.SurfaceKeptPrefab = ListRow<SurfaceElementButton>("SurfaceKept", false, Tuple.Create("Remove", false), Tuple.Create("Tick", true));
        return Panel;
    }

    GameObject PreviewPanel()
    {
        var Panel = Make("PreviewPanel", Canvas);
        var Controller = Panel.AddComponent<PreviewController>();
        Timeline("Preview_Timeline", Panel, () => Controller.SliderUpdated(false));
        var Vectors = Make("Preview_Vectors", Panel);
        Label(Vectors);
        Button("Preview_VectorTypeButton", Vectors, false, 3);
        // Color buttons have 14 internal states.
        Button("Preview_VectorColorButton", Vectors, false, 14);
        Button("Preview_ToggleVectors", Panel, true);
        var Trans = Make("Preview_NeuronTrans", Panel);
        Label(Trans);
        Button("Preview_TransTypeButton", Trans, false, 6);
        var Colors = Make("Preview_NeuronColor", Panel);
        Label(Colors);
        Button("Preview_ColorTypeButton", Colors, false, 5);
        Button("Preview_ColorButton1", Colors, false, 14);
        Button("Preview_ColorButton2", Colors, false, 14);
        Button("Preview_ToggleNeurons", Panel, true);
        foreach (var Name in new[] { "Preview_PlotNeuronCountButton", "Preview_PlotConsumptionButton", "Preview_PlotEEnergyButton", "Preview_ProtMEnergyButton" })
            Button(Name, Panel, true, Lit: true);
        Button("Preview_StepBackwardButton", Panel);
        Button("Preview_StepForwardButton", Panel);
        Button("Preview_PlayButton", Panel, false, 2);
        Button("Preview_SpeedButton", Panel, false, 4);
        Button("Preview_LoopButton", Panel, true);
        foreach (var Name in new[] { "NeuronCount", "Consumption", "EEnergy", "MEnergy" })
            Make("Preview_" + Name + "Plot", Panel, typeof(SimplestPlot));
        return Panel;
    }

    GameObject ComparePanel()
    {
        var Panel = Make("ComparePanel", Canvas);
        // The controls and their CompareController sit in CompareControls; the four plots are its
        // siblings under the panel, each with an On3DObjectTriggerOverrider.
        var Controls = Make("CompareControls", Panel);
        var Controller = Controls.AddComponent<CompareController>();
        Timeline("Compare_Timeline", Controls, () => Controller.SliderUpdated(false));
        Button("Compare_LoopButton", Controls, true);
        Button("Compare_StepBackwardButton", Controls);
        Button("Compare_StepForwardButton", Controls);
        Button("Compare_PlayButton", Controls, false, 2);
        Button("Compare_SpeedButton", Controls, false, 4);
        foreach (var Name in new[] { "Compare_PlotNeuronCountButton", "Compare_PlotConsumptionButton", "Compare_PlotEEnergyButton", "Compare_ProtMEnergyButton" })
            Button(Name, Controls, true, Lit: true);
        foreach (var Name in new[] { "NeuronCount", "Consumption", "EEnergy", "MEnergy" })
            Make("Compare_Plot_" + Name, Panel, typeof(SimplestPlot), typeof(On3DObjectTriggerOverrider));
        return Panel;
    }
}
