/*
 * Runs the scripts without a window and drives them from standard input. Main picks the data
 * folder, copies any missing resources into it, builds a Scene and loads the player loop. A
 * background thread then queues each input line. The main loop runs one fixed 1/60 s frame per
 * pass and paces itself against a stopwatch. Before each frame it does one of three things: counts
 * down a pending wait, applies one queued action through Apply, or stops once input has ended and
 * the queue is empty. Apply resolves paths through FindAny and Matches over MyScene.Roots, and
 * Deliver sends pointer events; replies and 'print' output go to standard output. Hovered and
 * Waiting carry state from one action to the next.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The host that starts the Unity scripts on the UnityEngine stand-in: it builds their scene, runs
/// the player loop at about 60 frames a second and applies the user's actions read from standard
/// input, one a line, between frames.
/// </summary>
public static class Player
{
    /// <summary>
    /// Each frame advances the game by exactly this step, whatever the wall time, and at most one
    /// action is applied per frame.
    /// </summary>
    const float FrameTime = 1 / 60f;
    static Scene MyScene;
    /// <summary>
    /// Print uses this to turn a non-white color into its index with GetColorIndex.
    /// </summary>
    static GlobalUtilities Colors;
    /// <summary>
    /// The object that last got PointerEnter; Unhover sends it PointerExit and clears it.
    /// </summary>
    static GameObject Hovered;
    /// <summary>
    /// Game seconds still to pass before the next action is taken. For example, "wait 0.5" holds
    /// the queue for about 30 frames, since each frame takes 1/60 off it.
    /// </summary>
    static float Waiting;

    public static int Main(string[] Args)
    {
        var Home = Path.GetDirectoryName(typeof(Player).Assembly.Location);
        // The first argument names the data folder; without one, the Player_Data folder beside the
        // assembly is used. Either way it becomes a full path.
        var Data = Path.GetFullPath(Args.Length > 0 ? Args[0] : Path.Combine(Home, "Player_Data"));
        // Files shipped beside the program are copied into the chosen folder, so a data folder
        // given as an argument still has them.
        CopyResources(Path.Combine(Home, "Player_Data", "Resources"), Path.Combine(Data, "Resources"));
        Application.dataPath = Data.Replace('\\', '/');

        // Exceptions no thread catches are written to the log, so they show up in the output.
        AppDomain.CurrentDomain.UnhandledException += (Sender, Error) => Debug.LogException((Exception)Error.ExceptionObject);
        MyScene = new Scene();
        Colors = MyScene.Controller.GetComponent<GlobalUtilities>();
        PlayerLoop.Load();

        // A thread-safe queue between the reader thread and this loop. TryTake never blocks, so
        // frames keep running while no input arrives.
        var Actions = new BlockingCollection<string>();
        // As a background thread, a ReadLine still blocked on input does not keep the process
        // alive.
        new Thread(() =>
        {
            string Line;
            while ((Line = Console.ReadLine()) != null) Actions.Add(Line);
            // Marks the end of input, so IsCompleted turns true once every queued line has been
            // taken.
            Actions.CompleteAdding();
        }) { IsBackground = true }.Start();

        var Clock = Stopwatch.StartNew();
        var Frames = 0L;
        while (!PlayerLoop.QuitRequested)
        {
            // A pending wait goes first: while it runs, nothing is taken from the queue, though
            // frames still run.
            if (Waiting > 0) Waiting -= FrameTime;
            else if (Actions.TryTake(out var Action)) Apply(Action.Trim());
            else if (Actions.IsCompleted) break;
            // A "quit" applied in this pass stops the loop before another frame runs.
            if (PlayerLoop.QuitRequested) break;
            PlayerLoop.Frame(FrameTime);
            Frames++;
            // How far the simulated time is ahead of the wall clock. After 120 frames the target
            // is 2000 ms; with 1950 ms elapsed, it sleeps 50 ms. When behind, it does not sleep,
            // so frames run back to back until they catch up.
            var Ahead = (int)(Frames * FrameTime * 1000 - Clock.ElapsedMilliseconds);
            if (Ahead > 0) Thread.Sleep(Ahead);
        }
        // Output is flushed before Environment.Exit ends the process.
        Console.Out.Flush();
        // Worker threads of the population may still run; the process ends with the loop.
        Environment.Exit(0);
        return 0;
    }

    /// <summary>
    /// Creates the target folder, then copies the top-level files of From that the target lacks.
    /// Existing files are never overwritten.
    /// </summary>
    static void CopyResources(string From, string To)
    {
        Directory.CreateDirectory(To);
        // Returns early when there is no source, or when source and target are the same folder, so
        // nothing is copied onto itself.
        if (!Directory.Exists(From) || Path.GetFullPath(From) == Path.GetFullPath(To)) return;
        foreach (var File in Directory.GetFiles(From))
        {
            var Target = Path.Combine(To, Path.GetFileName(File));
            if (!System.IO.File.Exists(Target)) System.IO.File.Copy(File, Target);
        }
    }

    static void Apply(string Line)
    {
        // Runs of spaces count as one separator, and a blank line does nothing.
        var Words = Line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (Words.Length == 0) return;
        // ArgumentExceptions such as unknown, ambiguous or hidden paths are reported on standard
        // output. Any other failure, such as a bad number or a missing word, goes to the log.
        try
        {
            switch (Words[0])
            {
                case "click":
                    Click(Find(Words, 1));
                    break;
                case "type":
                    var Target = Find(Words, 1);
                    var Field = Target.GetComponent<InputField>() ?? throw new ArgumentException("no InputField: " + Words[1]);
                    // Everything after the path is taken as typed text, inner spaces included. For
                    // "type Min 12 34", Words[1] "Min" is found at 5, so the text starts at 5+3+1
                    // = 9 and is "12 34".
                    Field.text = Words.Length > 2 ? Line.Substring(Line.IndexOf(Words[1], Words[0].Length) + Words[1].Length + 1) : "";
                    // Runs the field's end-of-edit listeners, as when the user leaves the field.
                    Field.onEndEdit.Invoke(Field.text);
                    break;
                case "slide":
                    var Bar = Find(Words, 1).GetComponent<Slider>() ?? throw new ArgumentException("no Slider: " + Words[1]);
                    Bar.value = float.Parse(Words[2], CultureInfo.InvariantCulture);
                    break;
                case "hover":
                    Unhover();
                    Hovered = Find(Words, 1);
                    // PointerOverUI is true only when the hovered object lies under the canvas,
                    // not for the 3D objects.
                    EventSystem.current.PointerOverUI = Under(Hovered, MyScene.Canvas);
                    Deliver(Hovered, EventTriggerType.PointerEnter);
                    break;
                case "unhover":
                    Unhover();
                    break;
                case "key":
                    UnityEngine.Input.PressKey(Words[1]);
                    break;
                case "mouse":
                    if (Words[1] == "move")
                    {
                        // The invariant culture makes "0.5" parse the same in any locale.
                        float X = float.Parse(Words[2], CultureInfo.InvariantCulture), Y = float.Parse(Words[3], CultureInfo.InvariantCulture);
                        UnityEngine.Input.SetAxis("Mouse X", X);
                        UnityEngine.Input.SetAxis("Mouse Y", Y);
                        // The two axes get this frame's movement, and mousePosition moves by the
                        // same amount.
                        UnityEngine.Input.mousePosition += new Vector3(X, Y, 0);
                    }
                    else UnityEngine.Input.SetButton("Fire" + (int.Parse(Words[2]) + 1), Words[1] == "down");
                    break;
                case "scroll":
                    UnityEngine.Input.SetAxis("Mouse ScrollWheel", float.Parse(Words[1], CultureInfo.InvariantCulture));
                    break;
                case "wait":
                    Waiting = float.Parse(Words[1], CultureInfo.InvariantCulture);
                    break;
                case "print":
                    // Walks the subtree depth first and skips hidden objects and those named
                    // Label. Each listing ends with "--".
                    foreach (var Go in Tree(Find(Words, 1)).Where(Go => Go.activeInHierarchy && Go.name != "Label"))
                        Print(Go);
                    Console.WriteLine("--");
                    break;
                case "quit":
                    PlayerLoop.QuitRequested = true;
                    break;
                default:
                    Console.WriteLine("unknown command: " + Line);
                    break;
            }
        }
        catch (ArgumentException Error)
        {
            Console.WriteLine(Error.Message);
            // A failed print still ends with "--", so every print's output carries the same
            // terminator.
            if (Words[0] == "print") Console.WriteLine("--");
        }
        catch (Exception Error)
        {
            Debug.LogException(Error);
        }
        // Flushed after each action so its output reaches the reader at once.
        Console.Out.Flush();
    }

    static void Unhover()
    {
        if (Hovered != null) Deliver(Hovered, EventTriggerType.PointerExit);
        Hovered = null;
        EventSystem.current.PointerOverUI = false;
    }

    /// <summary>Pointer down, pointer up, then the Button's click, to every handler on the object.</summary>
    static void Click(GameObject Go)
    {
        Deliver(Go, EventTriggerType.PointerDown);
        Deliver(Go, EventTriggerType.PointerUp);
        var Clicked = Go.GetComponent<Button>();
        if (Clicked != null) Guard(() => Clicked.onClick.Invoke());
    }

    static void Deliver(GameObject Go, EventTriggerType Type)
    {
        // One event data object is shared by every handler of this event.
        var Data = new PointerEventData();
        foreach (var Part in Go.GetComponents())
        {
            // An EventTrigger runs only its entries for this event type; they are copied to a list
            // first, so entries a callback adds are not run in this pass. A component that is an
            // EventTrigger is never also called through the handler interfaces.
            if (Part is EventTrigger Trigger)
                foreach (var Entry in Trigger.triggers.Where(E => E.eventID == Type).ToList())
                    Guard(() => Entry.callback.Invoke(Data));
            else if (Type == EventTriggerType.PointerDown && Part is IPointerDownHandler Down) Guard(() => Down.OnPointerDown(Data));
            else if (Type == EventTriggerType.PointerUp && Part is IPointerUpHandler Up) Guard(() => Up.OnPointerUp(Data));
            else if (Type == EventTriggerType.PointerEnter && Part is IPointerEnterHandler Enter) Guard(() => Enter.OnPointerEnter(Data));
            else if (Type == EventTriggerType.PointerExit && Part is IPointerExitHandler Exit) Guard(() => Exit.OnPointerExit(Data));
        }
    }

    /// <summary>As in the engine, a script's exception is logged and the rest goes on.</summary>
    static void Guard(Action Call)
    {
        try { Call(); }
        catch (Exception Error) { Debug.LogException(Error); }
    }

    // ---- objects by path ----

    static IEnumerable<GameObject> Tree(GameObject Top)
    {
        // Pre-order: the object itself, then each child's whole subtree in child order.
        yield return Top;
        foreach (Transform Child in Top.transform)
            foreach (var Below in Tree(Child.gameObject)) yield return Below;
    }

    static bool Under(GameObject Go, GameObject Top)
    {
        // The walk starts at Go itself, so Under(Top, Top) is true.
        for (var T = Go.transform; T != null; T = T.parent) if (T.gameObject == Top) return true;
        return false;
    }

    /// <summary>
    /// An object by its name, or by names joined by '/' that end at it, each an ancestor of the
    /// next; prefabs are not part of the scene. Only shown objects can be acted on.
    /// </summary>
    static GameObject Find(string[] Words, int Index)
    {
        var Found = FindAny(Words, Index);
        // Only print may name a hidden object; its listing then skips hidden objects anyway.
        if (!Found.activeInHierarchy && Words[0] != "print") throw new ArgumentException("not shown: " + Words[Index]);
        return Found;
    }

    static GameObject FindAny(string[] Words, int Index)
    {
        if (Words.Length <= Index) throw new ArgumentException("missing path");
        var Names = Words[Index].Split('/');
        // Searches every object under each root, hidden ones included. Prefabs is not among the
        // roots, so its children are never found. Exactly one match is accepted.
        var Found = MyScene.Roots.SelectMany(Tree).Where(Go => Go.name == Names.Last() && Matches(Go, Names)).ToList();
        if (Found.Count == 0) throw new ArgumentException("unknown path: " + Words[Index]);
        if (Found.Count > 1) throw new ArgumentException("ambiguous path: " + Words[Index]);
        return Found[0];
    }

    /// <summary>
    /// Walks up from the parent and uses up the leading names from right to left. The named
    /// ancestors need not be adjacent. "InputPanel/Value" matches InputPanel/Input_Status/Value:
    /// Next starts at 0, Input_Status is passed over, and InputPanel takes Next to -1. A single
    /// name leaves Next at -1 and always matches.
    /// </summary>
    static bool Matches(GameObject Go, string[] Names)
    {
        var Next = Names.Length - 2;
        for (var T = Go.transform.parent; T != null && Next >= 0; T = T.parent)
            if (T.name == Names[Next]) Next--;
        return Next < 0;
    }

    static string PathOf(GameObject Go)
    {
        var Names = new List<string>();
        // Builds the full path from root to object, joined with '/'.
        for (var T = Go.transform; T != null; T = T.parent) Names.Insert(0, T.name);
        return string.Join("/", Names);
    }

    /// <summary>
    /// Writes one line per object that has any of the listed components; white colors are left out,
    /// and newlines in text are written as \n.
    /// </summary>
    static void Print(GameObject Go)
    {
        var Parts = new List<string>();
        var Label = Go.GetComponent<Text>();
        if (Label != null) Parts.Add("text=\"" + Label.text.Replace("\n", "\\n") + "\"" + (Label.color == Color.white ? "" : " color=" + Colors.GetColorIndex(Label.color)));
        var Picture = Go.GetComponent<Image>();
        if (Picture != null && Picture.color != Color.white) Parts.Add("color=" + Colors.GetColorIndex(Picture.color));
        var Field = Go.GetComponent<InputField>();
        if (Field != null) Parts.Add("text=\"" + Field.text + "\"" + (Field.interactable ? "" : " readonly"));
        var Bar = Go.GetComponent<Slider>();
        if (Bar != null) Parts.Add("value=" + Bar.value.ToString(CultureInfo.InvariantCulture) + " range=" + Bar.minValue.ToString(CultureInfo.InvariantCulture) + ".." + Bar.maxValue.ToString(CultureInfo.InvariantCulture));
        var Basic = Go.GetComponent<BasicButton>();
        if (Basic != null) Parts.Add("button=" + Basic.MyButtonState);
        var States = Go.GetComponent<InternalButtonStates>();
        if (States != null) Parts.Add("states=" + States.GetState());
        var Plot = Go.GetComponent<SimplestPlot>();
        if (Plot != null)
        {
            // Picks the value arrays that match the plot type.
            var Series = Plot.MyPlotType == SimplestPlot.PlotType.TimeSeries ? Plot.SeriesPlotY.Select(S => S.YValues)
                : Plot.MyPlotType == SimplestPlot.PlotType.PhaseSpace ? Plot.PhaseSpacePlot.Select(S => S.YValues) : Plot.DistributionPlot.Select(D => D.Values);
            // Gives the anchors, the length of each series, each series' maximum (0 when empty)
            // and the cursor column.
            Parts.Add("anchors=" + ((RectTransform)Go.transform).anchorMin + "-" + ((RectTransform)Go.transform).anchorMax + " plot=" + Plot.MyPlotType
                + " series=" + string.Join(",", Series.Select(Y => Y.Length)) + " max=" + string.Join(",", Series.Select(Y => Y.DefaultIfEmpty(0).Max().ToString("0.##", CultureInfo.InvariantCulture))) + " cursor=" + Plot.CursorColumn);
        }
        foreach (var Shown in Go.GetComponents().OfType<Renderer>())
        {
            var Line = Shown as LineRenderer;
            // A LineRenderer shows its first point; any other renderer shows its material color
            // instead.
            Parts.Add((Line != null ? "vector=" + Line.GetPosition(0) + " " : "") + "shown=" + Shown.enabled
                + (Line == null ? " color=" + Shown.material.color : "") + (Shown.material.mainTexture == null ? "" : " texture=" + Shown.material.mainTexture.width + "x" + Shown.material.mainTexture.height));
        }
        // Only root objects print their world position and rotation.
        if (Go.transform.parent == null) Parts.Add("position=" + Go.transform.position + " rotation=" + Go.transform.eulerAngles);
        if (Parts.Count > 0) Console.WriteLine(PathOf(Go) + ": " + string.Join(" ", Parts));
    }
}
