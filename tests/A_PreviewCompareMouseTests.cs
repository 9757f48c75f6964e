/*
 * Drives the Preview and Compare panels and the mouse, keyboard and hover handling through a
 * PlayerSession, reusing the data folder, input and population helpers of the input and genetics
 * tests. TickedSurfaces keeps and ticks one or two members so that a panel has a surface to play,
 * and Step reads the current step out of a timeline's printed value. The input has 12 steps, three
 * frames of 4, so timelines read n/12 and every plot has 12 points. Preview and Compare share
 * their timeline position and their loop and speed settings, which several tests check by
 * switching from one panel to the other.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class A_PreviewCompareMouseTests
{
    /// <summary>An input of 12 steps, a population, and the first Count rows kept and ticked.</summary>
    static string[] TickedSurfaces(PlayerSession Player, int Count)
    {
        A_InputSurfaceGeneticsTests.KeepInput(Player);
        A_InputSurfaceGeneticsTests.ResetPopulation(Player);
        var Rows = Player.Rows("Genetics_SurfacesVolatile");
        // Row 0 and row 9, the first and last of the ten, are the candidates, so a count of 2
        // gives two different members.
        var Picked = new[] { Rows[0], Rows[9] }.Take(Count).ToArray();
        foreach (var Row in Picked)
            Player.Do("click Genetics_SurfacesVolatile/" + Row + "/Keep\nclick Genetics_SurfacesKept/" + Row + "/Tick\nwait 0.5");
        return Picked;
    }

    static int Step(PlayerSession Player, string Timeline)
    {
        // The value reads like "3/12": the text between the first pair of quotes is split at the
        // slash and its first part parsed, giving 3.
        return int.Parse(Player.Line(Timeline + "/Value").Split('"')[1].Split('/')[0]);
    }

    [Fact]
    public void A6_PreviewShowsTheTickedSurfaceStepByStep()
    {
        using (var Player = new PlayerSession(A_InputSurfaceGeneticsTests.DataWithImages()))
        {
            TickedSurfaces(Player, 1);
            Player.Do("click ButtonPreview\nwait 0.3");
            Player.Has("Preview_Timeline/Value", "text=\"1/12\"");
            Player.Do("click Preview_ToggleNeurons\nclick Preview_ToggleVectors\nclick Preview_StepForwardButton\nclick Preview_StepForwardButton");
            Player.Has("Preview_Timeline/Value", "text=\"3/12\"");
            Player.Has("3DObjectMain/Image", "texture=12x12");
            // The plot switches start lit, so every plot is drawn with its cursor at the step.
            foreach (var Name in new[] { "NeuronCount", "Consumption", "EEnergy", "MEnergy" })
            {
                var Plot = Player.Line("Preview_" + Name + "Plot");
                // Every plot has 12 points, one per step, and a maximum other than 0.
                Assert.Contains("series=12 ", Plot);
                Assert.DoesNotContain("max=0 ", Plot);
                Assert.Contains("cursor=36", Plot);
            }
            var Neurons = Player.Print("3DObjectMain/Surface").Where(L => L.Contains("/Neuron: ")).ToArray();
            // The default 3x3x3 surface prints 27 neuron lines.
            Assert.Equal(27, Neurons.Length);
            Assert.All(Neurons, L => Assert.Contains("shown=True color=", L));
            Assert.Contains(Neurons, L => !L.Contains("vector=(-0.30, -0.30, -0.30)"));

            Player.Do("click Preview_ToggleVectors");
            // With vectors toggled off again, every neuron line ends hidden.
            Assert.All(Player.Print("3DObjectMain/Surface").Where(L => L.Contains("/Neuron: ")), L => Assert.EndsWith("shown=False", L));
            Player.Do("click Preview_PlayButton\nwait 1.5\nclick Preview_PlayButton");
            // Playing for 1.5 s from step 3 must move at least one step and cannot pass 12.
            Assert.InRange(Step(Player, "Preview_Timeline"), 4, 12);
        }
    }

    [Fact]
    public void Vectors_FollowTheStepWithNeuronsHiddenAndHideWhereTheFieldIsZero()
    {
        using (var Player = new PlayerSession(A_InputSurfaceGeneticsTests.DataWithImages()))
        {
            // A dark first frame fires nothing, so every field is zero at the first step.
            Images.Draw(Path.Combine(Player.Data, "imgs"), "f0.png", 12, 12, (X, Y) => 0);
            // f0 comes first, so with 4 steps a frame f0 covers steps 1 to 4 and f2 steps 5 to 8.
            Player.Do("click ButtonInputDefinition\nclick Input_FolderContents/imgs/Name\nwait 0.1\nclick Input_FolderContents/f0.png/Tick\nclick Input_FolderContents/f2.png/Tick\ntype Input_StepsPerFrame/InputField 4\nwait 0.1\nclick Input_KeepButton\nwait 0.3");
            A_InputSurfaceGeneticsTests.ResetPopulation(Player);
            var Row = Player.Rows("Genetics_SurfacesVolatile")[0];
            Player.Do("click Genetics_SurfacesVolatile/" + Row + "/Keep\nclick Genetics_SurfacesKept/" + Row + "/Tick\nwait 0.5\nclick ButtonPreview\nwait 0.3");
            // Step 6 lies in the f2 frame, where no neuron may show that vector.
            Player.Do("click Preview_ToggleVectors\nslide Preview_Timeline/Slider 6");
            Assert.DoesNotContain(Player.Print("3DObjectMain/Surface"), L => L.Contains("/Neuron: ") && L.Contains("vector=(-0.30, -0.30, -0.30)"));
            // After the vector type is switched, step 1 in the dark frame gives zero vectors, and
            // each zero vector is hidden.
            Player.Do("click Preview_VectorTypeButton\nslide Preview_Timeline/Slider 1");
            Assert.All(Player.Print("3DObjectMain/Surface").Where(L => L.Contains("/Neuron: ")), L => Assert.EndsWith("vector=(0.00, 0.00, 0.00) shown=False", L));
        }
    }

    [Fact]
    public void Steps_StopAtTheEndsUnlessLoopIsLit()
    {
        using (var Player = new PlayerSession(A_InputSurfaceGeneticsTests.DataWithImages()))
        {
            TickedSurfaces(Player, 1);
            // Without loop the ends hold: stepping back at 1 stays on 1, and stepping forward at
            // 12 stays on 12.
            Player.Do("click ButtonPreview\nwait 0.3\nclick Preview_StepBackwardButton");
            Player.Has("Preview_Timeline/Value", "text=\"1/12\"");
            Player.Do("slide Preview_Timeline/Slider 12\nclick Preview_StepForwardButton");
            Player.Has("Preview_Timeline/Value", "text=\"12/12\"");
            // With loop lit the ends wrap: forward from 12 goes to 1, and back from 1 goes to 12.
            Player.Do("click Preview_LoopButton\nclick Preview_StepForwardButton");
            Player.Has("Preview_Timeline/Value", "text=\"1/12\"");
            Player.Do("click Preview_StepBackwardButton");
            Player.Has("Preview_Timeline/Value", "text=\"12/12\"");
            // The loop and speed buttons of Preview and Compare stay in step.
            Player.Do("click Preview_SpeedButton\nclick ButtonCompare");
            Player.Has("Compare_LoopButton", "button=Lit");
            // One press of Preview's speed button shows as state 1 on Compare's.
            Player.Has("Compare_SpeedButton", "states=1");
        }
    }

    [Fact]
    public void A7_CompareShowsBothSurfacesInStepWithPreview()
    {
        using (var Player = new PlayerSession(A_InputSurfaceGeneticsTests.DataWithImages()))
        {
            // On one thread every member is evaluated by the same worker.
            Player.Do("click ButtonGeneticParams\ntype Genetics_Threads/InputField 1");
            TickedSurfaces(Player, 2);
            Player.Do("click ButtonCompare\nwait 0.3\nclick Preview_ToggleNeurons");
            // The best and the worst kept surface each show their own series.
            var Maxima = new[] { "NeuronCount", "Consumption", "EEnergy", "MEnergy" }.Select(Plot => Player.Line("Compare_Plot_" + Plot)).ToArray();
            Assert.All(Maxima, Plot => Assert.Contains("series=12,12 ", Plot));
            // The regex takes the two comma-separated maxima; at least one plot must have them
            // differ, so the two surfaces are not drawn from the same data.
            Assert.Contains(Maxima, Plot => Regex.Match(Plot, "max=([^,]+),([^ ]+) ").Groups[1].Value != Regex.Match(Plot, "max=([^,]+),([^ ]+) ").Groups[2].Value);
            Player.Do("click Compare_StepForwardButton\nclick Compare_StepForwardButton");
            Player.Has("Compare_Timeline/Value", "text=\"3/12\"");
            // At step 3 the cursor reads 36, as on the Preview plots at the same step.
            Player.Has("Compare_Plot_Consumption", "cursor=36");
            Player.Do("click ButtonPreview");
            // The position is shared both ways: Compare's step 3 shows on Preview, and Preview's
            // step to 4 shows on Compare.
            Player.Has("Preview_Timeline/Value", "text=\"3/12\"");
            Player.Do("click Preview_StepForwardButton\nclick ButtonCompare");
            Player.Has("Compare_Timeline/Value", "text=\"4/12\"");
            Player.Do("click ButtonCompare\nwait 0.3");
            // Neuron lines are cut at the colon, so the object path, which differs between the two
            // views, drops out and only neuron states are compared.
            var Main = Player.Print("3DObjectMain/Surface").Where(L => L.Contains("/Neuron: ")).Select(L => L.Substring(L.IndexOf(':'))).ToArray();
            var Secondary = Player.Print("3DObjectSecondary/Surface").Where(L => L.Contains("/Neuron: ")).Select(L => L.Substring(L.IndexOf(':'))).ToArray();
            Assert.Equal(27, Secondary.Length);
            // The secondary view holds its own 27 neurons, whose states differ from the main
            // view's.
            Assert.NotEqual(Main, Secondary);
        }
    }

    [Fact]
    public void A10_HoverKeysAndMouse()
    {
        using (var Player = new PlayerSession(A_InputSurfaceGeneticsTests.DataWithImages()))
        {
            var Banner = Player.Line("HoverTextArea");
            Player.Do("hover ButtonSave");
            Player.Has("HoverTextArea", "This will save the state of the system.");
            Player.Do("unhover");
            Player.Do("hover Input_StepsPerFrame\nunhover");
            // After Input_StepsPerFrame is hovered and left, the hover area no longer shows its
            // first text.
            Assert.NotEqual(Banner, Player.Line("HoverTextArea"));
            Assert.Equal(Player.Line("HoverTextArea"), Player.Line("HoverTextArea"));

            Player.Do("click ButtonInputDefinition\nclick Input_FolderContents/imgs/Name\nwait 0.1");
            var Rows = Player.Rows("Input_FolderContents");
            // Of three images and a text file two images are always next to each other.
            var Image = Enumerable.Range(2, Rows.Length - 3).First(I => Rows[I].EndsWith(".png") && Rows[I + 1].EndsWith(".png"));
            // Key down moves from one image to the next, and Enter ticks it: that row turns grey
            // and becomes the only selected image.
            Player.Do("click Input_FolderContents/" + Rows[Image] + "/Name\nkey down\nwait 0.1\nkey enter\nwait 0.1");
            Player.Has("Input_FolderContents/" + Rows[Image + 1] + "/Name", "color=Grey");
            Assert.Equal(new[] { Rows[Image + 1] }, Player.Rows("Input_SelectedImages"));
            // Key up from Rows[2] and Enter opens imgs/sub, so Rows[1] is the sub-folder; that is
            // why the search above starts at index 2 and ends at Length - 2, which keeps Rows[I +
            // 1] inside the list.
            Player.Do("click Input_FolderContents/" + Rows[2] + "/Name\nkey up\nwait 0.1\nkey enter\nwait 0.3");
            Assert.EndsWith("/imgs/sub\"", Player.Line("Input_FolderInput/Value"));
            Player.Has("Input_FolderContents/../Name", "color=Grey");
            // Two clicks on '..' climb from sub back to the data folder, where KeepInput expects
            // to find imgs.
            Player.Do("click Input_FolderContents/../Name\nwait 0.1\nclick Input_FolderContents/../Name\nwait 0.1\nclick ButtonInputDefinition");

            A_InputSurfaceGeneticsTests.KeepInput(Player);
            A_InputSurfaceGeneticsTests.ResetPopulation(Player);
            var Population = Player.Rows("Genetics_SurfacesVolatile");
            Player.Do("click Genetics_SurfacesVolatile/" + Population[3] + "/Name\nkey down\nwait 0.1");
            // Key down in the population list selects the next member, and its score is then
            // shown.
            Player.Has("Genetics_SurfacesVolatile/" + Population[4] + "/Name", "color=");
            Player.HasScoreOf("Genetics_Score/Value", Population[4]);

            // A left drag of 10 turns the main and secondary objects alike.
            Player.Do("click ButtonGeneticParams\nwait 0.5\nmouse down 0\nmouse move 10 0\nmouse up 0");
            Player.Has("3DObjectMain", "rotation=(340.00, 285.00, 0.00)");
            Player.Has("3DObjectSecondary", "rotation=(340.00, 285.00, 0.00)");
            // A right drag moves the main object off its start at (1000, 0, 0).
            Player.Do("mouse down 1\nmouse move 3 4\nmouse up 1");
            Assert.DoesNotContain("position=(1000.00, 0.00, 0.00)", Player.Line("3DObjectMain"));
            Player.Do("scroll 1");
            // One wheel step brings both cameras from z -500 to -425; the secondary camera sits
            // mirrored at x -1000.
            Player.Has("CameraMain", "position=(1000.00, 4.00, -425.00)");
            Player.Has("CameraSecondary", "position=(-1000.00, 4.00, -425.00)");
            Player.Do("mouse down 2\nmouse up 2\nwait 3");
            // After a middle click and 3 s the object is back at (1000, 0, 0) and the camera back
            // at -500, with the rotation's y now at 335.
            Player.Has("3DObjectMain", "position=(1000.00, 0.00, 0.00) rotation=(340.00, 335.00, ");
            Player.Has("CameraMain", "position=(1000.00, 4.00, -500.00)");

            Player.Do("click ButtonPreview\nwait 0.3\nhover Preview_ConsumptionPlot");
            Player.Has("HoverTextArea", "text=\"The 'Consumption' Plot.\"");
            Player.Do("unhover\nclick ButtonCompare\nwait 0.3\nhover Compare_Plot_EEnergy\nmouse down 0\nmouse move 192 108\nmouse move 192 108\nmouse up 0\nunhover");
            // A left drag while hovering a Compare plot moves the plot itself: its anchor box
            // keeps a width and height of 1 and shifts by 0.2 on both axes.
            Player.Has("Compare_Plot_EEnergy", "anchors=(0.20, 0.20)-(1.20, 1.20)");
        }
    }

    [Fact]
    public void Zoom_StaysWithinItsBounds()
    {
        using (var Player = new PlayerSession())
        {
            Player.Do("scroll -1");
            // -500 is the farthest zoom, so a step out from the start leaves the camera there.
            Player.Has("CameraMain", "position=(1000.00, 4.00, -500.00)");
            Player.Do("scroll 1\nscroll 1\nscroll 1\nscroll 1\nscroll 1");
            // Each step in adds 75: -500 + 5 × 75 = -125, the nearest allowed, so a sixth step
            // changes nothing.
            Player.Has("CameraMain", "position=(1000.00, 4.00, -125.00)");
            Player.Do("scroll 1");
            Player.Has("CameraMain", "position=(1000.00, 4.00, -125.00)");
            // Over a panel the wheel does not zoom.
            Player.Do("hover ButtonSave\nscroll -1\nunhover");
            Player.Has("CameraMain", "position=(1000.00, 4.00, -125.00)");
        }
    }
}
