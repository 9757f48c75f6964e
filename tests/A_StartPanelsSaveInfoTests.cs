using System.IO;
using System.Linq;
using Xunit;

public class A_StartPanelsSaveInfoTests
{
    [Fact]
    public void A1_FirstStartAppliesDefaultsAndReportsNoGpu()
    {
        var Run = new PlayerRun(Images.TempDir(), @"wait 0.5
click ButtonMnesicSurface
wait 0.3
print SurfacePanel
click ButtonInputDefinition
wait 0.3
print Input_StepsPerFrame
click ButtonGeneticParams
wait 0.3
print GeneticsPanel
");
        foreach (var Axis in new[] { "X", "Y", "Z" })
            Run.Has("Surface_" + Axis + "Size/InputField", "text=\"3\"");
        Run.Has("Input_StepsPerFrame/InputField", "text=\"20\"");
        Run.Has("Genetics_Population/InputField", "text=\"50\"");
        Run.Has("Surface_Message", "No CUDA compatible GPU found");
        Run.Has("RadioCS", "button=Disabled");
        Run.Has("RadioCPP", "button=Disabled");
        Run.Has("Surface_Streams/InputField", "readonly");
        // The population exists: Reset is enabled once the GPU check has made it.
        Run.Has("Genetics_ResetPopulation", "button=Unlit");
        Assert.DoesNotContain("Exception", Run.Output);
    }

    [Fact]
    public void A2_EachPanelButtonOpensItsPanelAndASecondClickClosesIt()
    {
        var Buttons = new[] { "ButtonInputDefinition", "ButtonMnesicSurface", "ButtonGeneticParams", "ButtonPreview", "ButtonCompare" };
        var Panels = new[] { "InputPanel", "SurfacePanel", "GeneticsPanel", "PreviewPanel", "ComparePanel" };
        var Script = "wait 0.5\n";
        foreach (var Button in Buttons)
            Script += "click " + Button + "\nwait 0.5\nprint ActionPanel\n" + string.Join("", Panels.Select(P => "print " + P + "\n"));
        Script += "click ButtonCompare\nwait 0.5\nprint ActionPanel\nprint ComparePanel\n";
        var Blocks = new PlayerRun(Images.TempDir(), Script).Output.Split(new[] { "--\n" }, System.StringSplitOptions.None);
        for (var I = 0; I < Buttons.Length; I++)
        {
            var Bar = Blocks[I * 6];
            foreach (var Other in Buttons)
                Assert.Contains(Other + ": button=" + (Other == Buttons[I] ? "Lit" : "Unlit"), Bar);
            for (var J = 0; J < Panels.Length; J++)
                Assert.Equal(I == J, Blocks[I * 6 + 1 + J].Contains("/" + Panels[J] + "/"));
        }
        Assert.Contains("ButtonCompare: button=Unlit", Blocks[30]);
        Assert.DoesNotContain("ComparePanel", Blocks[31]);
    }

    [Fact]
    public void A8_SavedSettingsAreBackAfterARestart()
    {
        var Data = Images.TempDir();
        new PlayerRun(Data, @"wait 0.5
click ButtonMnesicSurface
wait 0.3
type Surface_XSize/InputField 4
click ButtonGeneticParams
wait 0.3
type Genetics_Generations/InputField 7
click ButtonSave
wait 0.2
");
        Assert.True(File.Exists(Path.Combine(Data, "Saves", "SaveState")));
        var Run = new PlayerRun(Data, @"wait 0.5
click ButtonMnesicSurface
wait 0.3
print Surface_XSize
print Surface_TotalNeurons
click ButtonGeneticParams
wait 0.3
print Genetics_Generations
");
        Run.Has("Surface_XSize/InputField", "text=\"4\"");
        Run.Has("Surface_TotalNeurons/Value", "text=\"36\"");
        Run.Has("Genetics_Generations/InputField", "text=\"7\"");
    }

    [Fact]
    public void A9_InfoWritesAndOpensTheDocumentAndExitQuits()
    {
        var Data = Images.TempDir();
        var Run = new PlayerRun(Data, "wait 0.5\nclick ButtonInfo\nwait 0.2\nclick ButtonExit\n", KeepInputOpen: true, Seconds: 60);
        Assert.Equal(0, Run.ExitCode);
        var Document = Directory.GetFiles(Path.Combine(Data, "Resources"), "*.pdf").Single();
        Assert.StartsWith("%PDF", File.ReadAllText(Document));
        Assert.Contains("OpenURL: " + Document.Replace('\\', '/'), Run.Output);
    }
}
