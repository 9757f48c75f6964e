/*
 * Runs the player through the Input, Mnesic Surface and Genetic Parameters panels by scripted
 * clicks, typing, slides and waits, then reads back the printed state of named UI objects.
 * DataWithImages builds a data folder on disk, KeepInput turns its three images into an input of
 * 12 steps, and ResetPopulation builds ten surfaces from it; the tests that evolve or tick
 * surfaces call them in that order. Each test holds its PlayerSession in a using block, so the
 * session ends with the test. The preview and compare tests reuse the same three helpers.
 */
using System.IO;
using System.Linq;
using Xunit;

public class A_InputSurfaceGeneticsTests
{
    /// <summary>A data folder with "imgs": three 12x12 images, a file that is not one, and a sub-folder.</summary>
    internal static string DataWithImages()
    {
        var Data = Images.TempDir();
        var Folder = Path.Combine(Data, "imgs");
        Directory.CreateDirectory(Path.Combine(Folder, "sub"));
        // The three frames differ: f1 has 255 on columns 0 to 5 and 0 on the rest, f2 is 200
        // everywhere, and f3 rises by 20 a column up to 220.
        Images.Draw(Folder, "f1.png", 12, 12, (X, Y) => X < 6 ? 255 : 0);
        Images.Draw(Folder, "f2.png", 12, 12, (X, Y) => 200);
        Images.Draw(Folder, "f3.png", 12, 12, (X, Y) => X * 20);
        // A file that is not an image lets the listing show an entry that cannot be picked as a
        // frame.
        File.WriteAllText(Path.Combine(Folder, "notes.txt"), "not an image");
        return Data;
    }

    /// <summary>Keeps an input of the three images at 4 steps a frame, as the Input panel does.</summary>
    internal static void KeepInput(PlayerSession Player)
    {
        // The session opens on the data folder, so imgs is clicked to enter it; Select All then
        // picks all three images, and 4 steps a frame gives 3 × 4 = 12 steps.
        Player.Do("click ButtonInputDefinition\nclick Input_FolderContents/imgs/Name\nwait 0.1\nclick Input_SelectAll\ntype Input_StepsPerFrame/InputField 4\nwait 0.1\nclick Input_KeepButton\nwait 0.3");
    }

    /// <summary>Resets a population of 10 on the CPU and waits for it.</summary>
    internal static void ResetPopulation(PlayerSession Player)
    {
        Player.Do("click ButtonGeneticParams\ntype Genetics_Population/InputField 10\nclick Genetics_ResetPopulation");
        // The reset counts as finished once its button shows unlit again; callers rely on the ten
        // rows being listed after this returns.
        Player.WaitFor("Genetics_ResetPopulation", "button=Unlit");
    }

    [Fact]
    public void A3_BrowseTickOrderAndKeepBuildTheInput()
    {
        using (var Player = new PlayerSession(DataWithImages()))
        {
            Player.Do("click ButtonInputDefinition");
            // The folder field starts on the data folder, and the expected path has its
            // backslashes turned into slashes because the field shows forward slashes.
            Assert.EndsWith("text=\"" + Player.Data.Replace('\\', '/') + "\"", Player.Line("Input_FolderInput/Value"));
            Assert.Contains("imgs", Player.Rows("Input_FolderContents"));
            // Entering imgs and then '..' must bring the field back up, so it no longer ends in
            // /imgs.
            Player.Do("click Input_FolderContents/imgs/Name\nwait 0.1\nclick Input_FolderContents/../Name\nwait 0.1");
            Assert.DoesNotContain("/imgs\"", Player.Line("Input_FolderInput/Value"));
            Player.Do("click Input_FolderContents/imgs/Name\nwait 0.1");
            Assert.EndsWith("/imgs\"", Player.Line("Input_FolderInput/Value"));
            var Listed = Player.Print("Input_FolderContents");
            // The listing holds '..', the three images, the text file and the sub-folder; it is
            // sorted here because only the set of names is checked.
            Assert.Equal(new[] { "..", "f1.png", "f2.png", "f3.png", "notes.txt", "sub" }, Player.Rows("Input_FolderContents").OrderBy(N => N));
            // Readable images are named in green and the text file in red, and the text file gets
            // no Tick button.
            Assert.Contains(Listed, L => L.Contains("/f2.png/Name/Text: ") && L.EndsWith("color=Green"));
            Assert.Contains(Listed, L => L.Contains("/notes.txt/Name/Text: ") && L.EndsWith("color=Red"));
            Assert.DoesNotContain(Listed, L => L.Contains("/notes.txt/Tick"));

            // Clicking a name only inspects the file, reporting its pixel format and 12x12 size;
            // the next lines show it was not selected.
            Player.Do("click Input_FolderContents/f1.png/Name");
            Player.Has("Input_Status/Value", "OK, Pixel Format Supported");
            Player.Has("Input_Format/Value", "Format32bppArgb");
            Player.Has("Input_Dimention/Value", "12x12");

            // Ticks add frames in click order; the total of 40 for two frames means 20 steps a
            // frame before the field is typed.
            Player.Do("click Input_FolderContents/f1.png/Tick\nclick Input_FolderContents/f2.png/Tick\nwait 0.1");
            Assert.Equal(new[] { "f1.png", "f2.png" }, Player.Rows("Input_SelectedImages"));
            Player.Has("Input_TotalSteps/Value", "text=\"40\"");
            // Select All toggles: with two ticked it picks all three, a second press clears the
            // list, and a third picks all three again for the moves below.
            Player.Do("click Input_SelectAll\nwait 0.1");
            Assert.Equal(3, Player.Rows("Input_SelectedImages").Length);
            Player.Do("click Input_SelectAll\nwait 0.1");
            Assert.Empty(Player.Rows("Input_SelectedImages"));
            Player.Do("click Input_SelectAll\nwait 0.1");

            var Order = Player.Rows("Input_SelectedImages");
            // The order after Select All is read rather than assumed. Moving the second row up
            // gives [1, 0, 2] and leaves it on top, so Up is disabled; two Downs then carry it
            // past rows 0 and 2 to [0, 2, 1].
            Player.Do("click Input_SelectedImages/" + Order[1] + "/Name\nclick Input_UpButton");
            Assert.Equal(new[] { Order[1], Order[0], Order[2] }, Player.Rows("Input_SelectedImages"));
            Player.Has("Input_UpButton", "button=Disabled");
            Player.Do("click Input_DownButton\nclick Input_DownButton");
            Assert.Equal(new[] { Order[0], Order[2], Order[1] }, Player.Rows("Input_SelectedImages"));
            Player.Has("3DObjectMain/Image", "texture=12x12");

            Player.Do("type Input_StepsPerFrame/InputField 4");
            // Total steps are frames times steps a frame, 3 × 4 = 12, which after Keep gives three
            // frames and the 1..12 range of both timelines.
            Player.Has("Input_TotalSteps/Value", "text=\"12\"");
            Player.Do("click Input_KeepButton\nwait 0.3");
            Player.Has("Input_FramesCount/Value", "text=\"3\"");
            Player.Do("click ButtonPreview");
            Player.Has("Preview_Timeline/Slider", "range=1..12");
            Player.Do("click ButtonCompare");
            Player.Has("Compare_Timeline/Slider", "range=1..12");
            Player.Do("click ButtonGeneticParams");
            Player.Has("Genetics_ResetPopulation", "button=Unlit");
            // A frame that can no longer be read is reported.
            File.Delete(Path.Combine(Player.Data, "imgs", "f3.png"));
            // Keeping again after f3 is gone fails, and the failure shows in the Genetics console.
            Player.Do("click ButtonInputDefinition\nclick Input_KeepButton\nwait 0.3\nclick ButtonGeneticParams");
            Assert.Contains("Input not created", Player.Line("Genetics_Console/Viewport/Content/Text"));
        }
    }

    [Fact]
    public void A4_SurfaceSizesParamsAndEstimatesReachTheSurfaces()
    {
        using (var Player = new PlayerSession())
        {
            Player.Do("click ButtonMnesicSurface\ntype Surface_XSize/InputField 2\ntype Surface_ZSize/InputField 4\nwait 0.1");
            // Each neuron prints one line; with Y left at its default the grid holds 2 × 3 × 4 =
            // 24, so Y defaults to 3.
            Assert.Equal(2 * 3 * 4, Player.Print("3DObjectMain/Surface").Count(L => L.Contains("/Neuron: ")));
            Player.Has("Surface_TotalNeurons/Value", "text=\"24\"");
            Player.Has("Surface_MemoryPerSurface/Value", "text=\"1.20\"");
            Player.Do("click Surface_ActivationFunctionButton");
            Player.Has("Surface_ActivationFunctionButton", "states=2");
            Player.Do("click Surface_ActivationFunctionButton\nclick ButtonGeneticParams");
            Player.Has("Surface_ActivationFunctionButton", "states=0");
        }
    }

    [Fact]
    public void InputChecker_BringsEntriesBackIntoTheirBounds()
    {
        using (var Player = new PlayerSession())
        {
            Player.Do("click ButtonMnesicSurface");
            // Each entry is clamped when submitted: 0 for X rises to its minimum of 1.
            Player.Do("type Surface_XSize/InputField 0");
            Player.Has("Surface_XSize/InputField", "text=\"1\"");
            // No number counts as below the range.
            Player.Do("type Surface_ZSize/InputField");
            Player.Has("Surface_ZSize/InputField", "text=\"1\"");
            // For the current density the lower bound is 0.1.
            Player.Do("type Surface_CurrentDensityMagnitude/InputField x");
            Player.Has("Surface_CurrentDensityMagnitude/InputField", "text=\"0.1\"");
            // Values that are too large fall to the upper bound: 999 for Y, 36 bins and a
            // threshold of 0.9.
            Player.Do("type Surface_YSize/InputField 1000");
            Player.Has("Surface_YSize/InputField", "text=\"999\"");
            Player.Do("type Surface_AngleDistributionBins/InputField 40");
            Player.Has("Surface_AngleDistributionBins/InputField", "text=\"36\"");
            Player.Do("type Surface_ActivationThreshold/InputField 1");
            Player.Has("Surface_ActivationThreshold/InputField", "text=\"0.9\"");
            // Refractory min and max bound each other.
            Player.Do("type Surface_MinMaxRefractory/Min 50");
            // With the max at its default, a min of 50 is cut to 10, so the max starts at 10; a
            // max of 5 is then raised to that min of 10, and after a min of 8 a max of 2 rises to
            // 8.
            Player.Has("Surface_MinMaxRefractory/Min", "text=\"10\"");
            Player.Do("type Surface_MinMaxRefractory/Max 5");
            Player.Has("Surface_MinMaxRefractory/Max", "text=\"10\"");
            Player.Do("type Surface_MinMaxRefractory/Min 8\ntype Surface_MinMaxRefractory/Max 2");
            Player.Has("Surface_MinMaxRefractory/Max", "text=\"8\"");
        }
    }

    [Fact]
    public void A5_EvolveKeepTickAndCloneSurfaces()
    {
        using (var Player = new PlayerSession(DataWithImages()))
        {
            KeepInput(Player);
            ResetPopulation(Player);
            // Ten rows, one for each member of the population that ResetPopulation typed.
            var Rows = Player.Rows("Genetics_SurfacesVolatile");
            Assert.Equal(10, Rows.Length);
            // The first row carries the highest score, and the generation count starts at 0.
            Player.HasScoreOf("Genetics_HighestScore/Value", Rows[0]);
            Player.Has("Genetics_CurrentGeneration/Value", "text=\"0\"");
            Player.Do("click Genetics_SurfacesVolatile/" + Rows[0] + "/Name");
            Player.HasScoreOf("Genetics_Score/Value", Rows[0]);
            // Selecting a row fills in its score, and its energy must show something other than a
            // bare dash.
            Assert.DoesNotContain("\"-\"", Player.Line("Genetics_SurfaceEnergy/Value"));

            // One step runs one generation; the step button turning unlit again marks its end.
            Player.Do("click Genetics_StepButton");
            Player.WaitFor("Genetics_CurrentGeneration/Value", "text=\"1\"");
            Player.WaitFor("Genetics_StepButton", "button=Unlit");
            // After one generation the score plot is a time series of two series; the plot button
            // switches it to a distribution of ten series.
            Player.Has("Genetics_ScoresPlot", "plot=TimeSeries series=2");
            Player.Do("click Genetics_PlotButton");
            Player.Has("Genetics_ScoresPlot", "plot=Distribution series=10");

            // A copy and an unchanged mutant share a name, so only rows of a unique name are clicked.
            Rows = Player.Rows("Genetics_SurfacesVolatile").GroupBy(Row => Row).Where(Same => Same.Count() == 1).Select(Same => Same.Key).ToArray();
            Player.Do("click Genetics_SurfacesVolatile/" + Rows[0] + "/Keep");
            Assert.Equal(new[] { Rows[0] }, Player.Rows("Genetics_SurfacesKept"));
            // A kept surface holds its message: after another row is picked and this one picked
            // again, the typed text is back.
            Player.Do("click Genetics_SurfacesKept/" + Rows[0] + "/Name\ntype Genetics_KeptSurfaceMessage/InputField best so far");
            Player.Do("click Genetics_SurfacesVolatile/" + Rows[1] + "/Name\nclick Genetics_SurfacesKept/" + Rows[0] + "/Name");
            Player.Has("Genetics_KeptSurfaceMessage/InputField", "text=\"best so far\"");

            // The tick is given half a second before its state is read; with a tick lit, the reset
            // from example button reads unlit.
            Player.Do("click Genetics_SurfacesKept/" + Rows[0] + "/Tick\nwait 0.5");
            Player.Has("Genetics_SurfacesKept/" + Rows[0] + "/Tick", "button=Lit");
            Player.Has("Genetics_ResetFromExample", "button=Unlit");
            Player.Do("click Genetics_ResetFromExample");
            Player.WaitFor("Genetics_ResetPopulation", "button=Unlit");
            var Clones = Player.Rows("Genetics_SurfacesVolatile");
            Assert.Equal(10, Clones.Length);
            // Every clone shares the third underscore-separated part of its name with the ticked
            // kept surface.
            Assert.All(Clones, Name => Assert.Equal(Rows[0].Split('_')[2], Name.Split('_')[2]));

            // Removing the only kept surface empties the kept list.
            Player.Do("click Genetics_SurfacesKept/" + Rows[0] + "/Remove\nwait 0.1");
            Assert.Empty(Player.Rows("Genetics_SurfacesKept"));
        }
    }

    [Fact]
    public void OffspringSliders_KeepSummingToOneWithCountsForThePopulation()
    {
        using (var Player = new PlayerSession())
        {
            Player.Do("click ButtonGeneticParams");
            // Defaults 0.1, 0.4, 0.2, 0.3 of 50.
            Player.Has("Genetics_Crossover/Value", "text=\"0.10 (5)\"");
            // A rise is taken from New first, then from Copy.
            Player.Do("slide Genetics_Crossover/Slider 50");
            // Crossover rising from 0.1 to 0.5 needs 0.4: New gives all of its 0.2 and Copy gives
            // 0.2 more, falling from 0.3 to 0.1, while Mutation keeps 0.4. Each count is the share
            // of 50, so 0.5 gives 25.
            Player.Has("Genetics_Crossover/Value", "text=\"0.50 (25)\"");
            Player.Has("Genetics_New/Value", "text=\"0.00 (0)\"");
            Player.Has("Genetics_Copy/Value", "text=\"0.10 (5)\"");
            Player.Has("Genetics_Mutation/Value", "text=\"0.40 (20)\"");
            // A fall is given to New.
            Player.Do("slide Genetics_Mutation/Slider 20");
            // Mutation falling from 0.4 to 0.2 frees 0.2, and all of it goes to New, from 0 to
            // 0.2, or 10 of 50.
            Player.Has("Genetics_New/Value", "text=\"0.20 (10)\"");
            // The mutation strength shows its value on 0..0.1 and the mutated cells of a 3x3x3 surface.
            Player.Do("slide Genetics_MutationStrength/Slider 50");
            // Slider position 50 is half of 0..0.1, shown with three decimals as 0.050.
            Player.Has("Genetics_MutationStrength/Value", "text=\"0.050 (12)\"");
        }
    }

    [Fact]
    public void ScoreChecks_AndTargetsChangeTheFormula()
    {
        using (var Player = new PlayerSession())
        {
            Player.Do("click ButtonGeneticParams");
            // With no checks and no targets the numerator is just E.
            Player.Has("Formula/Numerator", "text=\"E\"");
            Player.Do("click Genetics_ScoreCheck2\nclick Genetics_ScoreCheck4");
            Player.Has("Formula/Denominator", "text=\"NC\"");
            Player.Do("type Genetics_ScoreTerm1/InputField 2\ntype Genetics_ScoreTerm4/InputField 3");
            // A target typed for term 1 turns E into |E-e| and moves it below the line, leaving 1
            // on top; one for term 4 turns N into |N-n|.
            Player.Has("Formula/Numerator", "text=\"1\"");
            Player.Has("Formula/Denominator", "text=\"|E-e||N-n|C\"");
        }
    }

    [Fact]
    public void Run_StopEndsAfterTheCurrentGeneration()
    {
        using (var Player = new PlayerSession(DataWithImages()))
        {
            KeepInput(Player);
            ResetPopulation(Player);
            // A run of 1000 generations is still going after half a second; meanwhile Start/Stop
            // shows its second state and Step is disabled.
            Player.Do("type Genetics_Generations/InputField 1000\nclick Genetics_StartStopButton\nwait 0.5");
            Player.Has("Genetics_StartStopButton", "states=1");
            Player.Has("Genetics_StepButton", "button=Disabled");
            // A second press stops the run after its current generation, so the count lands in
            // 1..999 and stays there for another second.
            Player.Do("click Genetics_StartStopButton");
            Player.WaitFor("Genetics_ResetPopulation", "button=Unlit");
            Assert.Contains("Operation Stopped", Player.Line("Genetics_Console/Viewport/Content/Text"));
            // The generation is the text between the first pair of quotes in the value line.
            var Generation = int.Parse(Player.Line("Genetics_CurrentGeneration/Value").Split('"')[1]);
            Assert.InRange(Generation, 1, 999);
            Player.Do("wait 1");
            Player.Has("Genetics_CurrentGeneration/Value", "text=\"" + Generation + "\"");
        }
    }

    [Fact]
    public void Ticks_AtMostTwoOfOneSizeAndOnlyWithAnInput()
    {
        // Data and Kept live outside the first session so the second session can reopen the same
        // folder and compare names.
        string Data;
        string[] Kept;
        using (var Player = new PlayerSession(DataWithImages()))
        {
            Data = Player.Data;
            KeepInput(Player);
            ResetPopulation(Player);
            var Rows = Player.Rows("Genetics_SurfacesVolatile");
            Player.Do(string.Join("\n", Rows.Take(3).Select(Row => "click Genetics_SurfacesVolatile/" + Row + "/Keep")));
            Kept = Player.Rows("Genetics_SurfacesKept");
            Assert.Equal(3, Kept.Length);
            // Each tick is given 0.3 s before the next is clicked.
            Player.Do(string.Join("\n", Kept.Select(Row => "click Genetics_SurfacesKept/" + Row + "/Tick\nwait 0.3")));
            // The third tick drops the oldest.
            Player.Has("Genetics_SurfacesKept/" + Kept[0] + "/Tick", "button=Unlit");
            Player.Has("Genetics_SurfacesKept/" + Kept[1] + "/Tick", "button=Lit");
            Player.Has("Genetics_SurfacesKept/" + Kept[2] + "/Tick", "button=Lit");

            // A surface of another size: ticking it leaves it ticked alone.
            Player.Do("click ButtonMnesicSurface\ntype Surface_XSize/InputField 2\nclick ButtonGeneticParams\nclick Genetics_ResetPopulation");
            Player.WaitFor("Genetics_ResetPopulation", "button=Unlit");
            var Small = Player.Rows("Genetics_SurfacesVolatile")[0];
            Player.Do("click Genetics_SurfacesVolatile/" + Small + "/Keep\nclick Genetics_SurfacesKept/" + Small + "/Tick\nwait 0.3");
            Player.Has("Genetics_SurfacesKept/" + Small + "/Tick", "button=Lit");
            Player.Has("Genetics_SurfacesKept/" + Kept[1] + "/Tick", "button=Unlit");
            Player.Has("Genetics_SurfacesKept/" + Kept[2] + "/Tick", "button=Unlit");
            // The state is saved and the session finished, so the next session on the same folder
            // starts from it.
            Player.Do("click ButtonSave\nwait 0.2");
            Player.Finish();
        }
        // After a restart the kept surfaces are back, but with no input a tick is refused.
        using (var Player = new PlayerSession(Data))
        {
            Player.Do("click ButtonGeneticParams");
            // Take(3) compares the first three kept; the smaller surface kept later follows them
            // in the list.
            Assert.Equal(Kept, Player.Rows("Genetics_SurfacesKept").Take(3));
            Player.Do("click Genetics_SurfacesKept/" + Kept[0] + "/Tick");
            // With no input after the restart the tick stays unlit, and the console gives the
            // reason.
            Player.Has("Genetics_SurfacesKept/" + Kept[0] + "/Tick", "button=Unlit");
            Assert.Contains("No Input defined yet", Player.Line("Genetics_Console/Viewport/Content/Text"));
        }
    }
}
