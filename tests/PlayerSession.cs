using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

/// <summary>Player.exe on a data folder: actions written to its input, what it prints read back.</summary>
public sealed class PlayerSession : IDisposable
{
    static readonly string Exe = typeof(PlayerSession).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(A => A.Key == "PlayerExe").Value;
    readonly Process Player;
    readonly BlockingCollection<string> Lines = new BlockingCollection<string>();
    readonly StringBuilder All = new StringBuilder();
    public readonly string Data;

    public PlayerSession(string DataFolder = null)
    {
        Data = DataFolder ?? Images.TempDir();
        Player = Process.Start(new ProcessStartInfo("mono", "\"" + Exe + "\" \"" + Data + "\"")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        });
        Player.OutputDataReceived += (Sender, Line) => { if (Line.Data != null) { lock (All) All.AppendLine(Line.Data); Lines.Add(Line.Data); } };
        Player.BeginOutputReadLine();
        Do("wait 0.5");
    }

    /// <summary>Everything the Player printed so far.</summary>
    public string Output { get { lock (All) return All.ToString(); } }

    public void Do(string Actions)
    {
        Player.StandardInput.WriteLine(Actions.Replace("\r", ""));
        Player.StandardInput.Flush();
    }

    /// <summary>The lines print shows for PATH, after every action sent before it.</summary>
    public string[] Print(string Path)
    {
        Do("print " + Path);
        var Printed = new List<string>();
        string Line;
        while (Lines.TryTake(out Line, 60000) && Line != "--") Printed.Add(Line);
        if (Line != "--") throw new TimeoutException("no answer to print " + Path + ":\n" + Output);
        return Printed.ToArray();
    }

    /// <summary>The printed line of the object PATH names ("" if none).</summary>
    public string Line(string Path)
    {
        var Name = Path.Split('/').Last();
        return Print(Path).FirstOrDefault(L => L.Split(new[] { ": " }, 2, StringSplitOptions.None)[0].Split('/').Last() == Name) ?? "";
    }

    public void Has(string PathEnd, string Expected)
    {
        Assert.Contains(Expected, Line(PathEnd));
    }

    /// <summary>The number a Text of PATH shows is the score in a surface's name, to its two decimals.</summary>
    public void HasScoreOf(string Path, string SurfaceName)
    {
        var Shown = float.Parse(Line(Path).Split('"')[1]);
        Assert.InRange(float.Parse(SurfaceName.Split('_')[1]) - Shown, -0.0051f, 0.0051f);
    }

    /// <summary>Waits (the frames going on) until the line of PathEnd holds Expected.</summary>
    public string WaitFor(string PathEnd, string Expected, int Seconds = 60)
    {
        var Until = DateTime.Now.AddSeconds(Seconds);
        string Found;
        while (!(Found = Line(PathEnd)).Contains(Expected))
        {
            if (DateTime.Now > Until) throw new TimeoutException(PathEnd + " never showed " + Expected + ", last: " + Found);
            Do("wait 0.2");
        }
        return Found;
    }

    /// <summary>The names of the rows of a list (its Content's children).</summary>
    public string[] Rows(string List)
    {
        return Print(List).Where(L => L.Contains("/Content/") && L.Contains("/Name/Text:"))
            .Select(L => L.Substring(L.IndexOf("/Content/") + 9)).Select(L => L.Substring(0, L.IndexOf("/Name/Text:"))).ToArray();
    }

    /// <summary>Ends the input (unless the Player is to end by itself) and returns its exit code.</summary>
    public int Finish(bool CloseInput = true, int Seconds = 60)
    {
        if (CloseInput) Player.StandardInput.Close();
        if (!Player.WaitForExit(Seconds * 1000)) throw new TimeoutException("Player did not end:\n" + Output);
        Player.WaitForExit();
        return Player.ExitCode;
    }

    public void Dispose()
    {
        if (!Player.HasExited) Player.Kill();
        Player.Dispose();
    }
}
