/*
 * Drives the Player program through PlayerSession: each test starts a Player on a data folder,
 * writes click, type and wait actions to its input, and checks the lines that print shows for
 * named objects. A1 checks the first-start defaults and the no-GPU state. A2 checks that each
 * action button toggles its panel. A8 saves in one session and restarts on the same folder to find
 * the settings and kept surfaces again, then makes the save fail. A9 checks the info document and
 * the exit code.
 */
using System.IO;
using System.Linq;
using Xunit;

public class A_StartPanelsSaveInfoTests
{
    [Fact]
    public void A1_FirstStartAppliesDefaultsAndReportsNoGpu()
    {
        using (var Player = new PlayerSession())
        {
            // The panel is opened first because a closed panel prints no lines, so its fields
            // could not be found.
            Player.Do("click ButtonMnesicSurface");
            // Each of the three size fields starts at 3.
            foreach (var Axis in new[] { "X", "Y", "Z" })
                Player.Has("Surface_" + Axis + "Size/InputField", "text=\"3\"");
            // The test machine is expected to have no CUDA device, so the message, the disabled
            // radio buttons and the read-only streams field all follow from that.
            Player.Has("Surface_Message", "No CUDA compatible GPU found");
            Player.Has("RadioCS", "button=Disabled");
            Player.Has("RadioCPP", "button=Disabled");
            Player.Has("Surface_Streams/InputField", "readonly");
            Player.Do("click ButtonInputDefinition");
            Player.Has("Input_StepsPerFrame/InputField", "text=\"20\"");
            Player.Do("click ButtonGeneticParams");
            Player.Has("Genetics_Population/InputField", "text=\"50\"");
            // Reset is enabled once the GPU check has made the population.
            Player.Has("Genetics_ResetPopulation", "button=Unlit");
            // Output gathers every line printed since the start, so an exception printed at any
            // point fails the test.
            Assert.DoesNotContain("Exception", Player.Output);
        }
    }

    [Fact]
    public void A2_EachPanelButtonOpensItsPanelAndASecondClickClosesIt()
    {
        // Buttons and Panels are parallel: Buttons[I] opens Panels[I].
        var Buttons = new[] { "ButtonInputDefinition", "ButtonMnesicSurface", "ButtonGeneticParams", "ButtonPreview", "ButtonCompare" };
        var Panels = new[] { "InputPanel", "SurfacePanel", "GeneticsPanel", "PreviewPanel", "ComparePanel" };
        using (var Player = new PlayerSession())
        {
            for (var I = 0; I < Buttons.Length; I++)
            {
                // The wait lets frames run so the click takes effect before the print.
                Player.Do("click " + Buttons[I] + "\nwait 0.5");
                var Bar = Player.Print("ActionPanel");
                foreach (var Other in Buttons)
                    Assert.Contains(Bar, L => L.EndsWith(Other + ": button=" + (Other == Buttons[I] ? "Lit" : "Unlit")));
                for (var J = 0; J < Panels.Length; J++)
                    Assert.Equal(I == J, Player.Print(Panels[J]).Length > 0);
            }
            // After the loop ComparePanel is the open one, so a second click on its button closes
            // it.
            Player.Do("click ButtonCompare\nwait 0.5");
            Player.Has("ButtonCompare", "button=Unlit");
            Assert.Empty(Player.Print("ComparePanel"));
        }
    }

    [Fact]
    public void A8_SavedSettingsAndKeptSurfacesAreBackAfterARestart()
    {
        string Data, Kept;
        using (var Player = new PlayerSession(A_InputSurfaceGeneticsTests.DataWithImages()))
        {
            // The folder is remembered so the second session opens the same saved state.
            Data = Player.Data;
            A_InputSurfaceGeneticsTests.KeepInput(Player);
            A_InputSurfaceGeneticsTests.ResetPopulation(Player);
            // The first volatile row is remembered and moved to the kept list by its Keep button.
            Kept = Player.Rows("Genetics_SurfacesVolatile")[0];
            Player.Do("click Genetics_SurfacesVolatile/" + Kept + "/Keep\ntype Genetics_Generations/InputField 7");
            Player.Do("click ButtonMnesicSurface\ntype Surface_XSize/InputField 4\nclick ButtonSave");
            // Finish closes the input and waits for the exit, so the save is on disk before the
            // check and the restart.
            Player.Finish();
        }
        Assert.True(File.Exists(Path.Combine(Data, "Saves", "SaveState")));
        using (var Player = new PlayerSession(Data))
        {
            Player.Do("click ButtonMnesicSurface");
            Player.Has("Surface_XSize/InputField", "text=\"4\"");
            // X = 4 with Y and Z left at 3 gives 4 * 3 * 3 = 36 neurons.
            Player.Has("Surface_TotalNeurons/Value", "text=\"36\"");
            Player.Do("click ButtonGeneticParams");
            Player.Has("Genetics_Generations/InputField", "text=\"7\"");
            Assert.Equal(new[] { Kept }, Player.Rows("Genetics_SurfacesKept"));
            // A save that cannot be written is reported.
            Directory.Delete(Path.Combine(Data, "Saves"), true);
            // A file named Saves now stands where the directory was, so writing SaveState under it
            // fails.
            File.WriteAllText(Path.Combine(Data, "Saves"), "");
            Player.Do("click ButtonSave\nwait 0.2");
            Assert.Contains("State not saved", Player.Line("Genetics_Console/Viewport/Content/Text"));
        }
    }

    [Fact]
    public void A9_InfoWritesAndOpensTheDocumentAndExitQuits()
    {
        using (var Player = new PlayerSession())
        {
            Player.Do("click ButtonInfo\nwait 0.2\nclick ButtonExit");
            // The input stays open because ButtonExit is expected to end the Player by itself,
            // with exit code 0.
            Assert.Equal(0, Player.Finish(CloseInput: false));
            // Single requires exactly one PDF in Resources.
            var Document = Directory.GetFiles(Path.Combine(Player.Data, "Resources"), "*.pdf").Single();
            Assert.StartsWith("%PDF", File.ReadAllText(Document));
            // The logged URL uses forward slashes, so backslashes in the path are replaced before
            // matching.
            Assert.Contains("OpenURL: " + Document.Replace('\\', '/'), Player.Output);
        }
    }
}
