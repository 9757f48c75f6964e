using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

/// <summary>Runs Player.exe on a data folder with the given actions and collects what it prints.</summary>
public class PlayerRun
{
    static readonly string Exe = typeof(PlayerRun).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(A => A.Key == "PlayerExe").Value;
    public readonly string Output;
    public readonly int ExitCode;

    /// <summary>Actions one a line; with KeepInputOpen the Player must end by itself.</summary>
    public PlayerRun(string DataFolder, string Actions, bool KeepInputOpen = false, int Seconds = 120)
    {
        var Start = new ProcessStartInfo("mono", "\"" + Exe + "\" \"" + DataFolder + "\"")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        using (var Process = System.Diagnostics.Process.Start(Start))
        {
            var Error = Process.StandardError.ReadToEndAsync();
            var Out = Process.StandardOutput.ReadToEndAsync();
            Process.StandardInput.Write(Actions.Replace("\r", ""));
            Process.StandardInput.Flush();
            if (!KeepInputOpen) Process.StandardInput.Close();
            if (!Process.WaitForExit(Seconds * 1000))
            {
                Process.Kill();
                throw new TimeoutException("Player did not end:\n" + Out.Result);
            }
            Output = Out.Result + Error.Result;
            ExitCode = Process.ExitCode;
        }
    }

    /// <summary>The printed line of the object whose path ends with PathEnd.</summary>
    public string Line(string PathEnd)
    {
        return Output.Split('\n').Where(L => L.Contains(PathEnd + ": ")).Select(L => L.Trim()).LastOrDefault() ?? "";
    }

    public void Has(string PathEnd, string Expected)
    {
        Assert.Contains(Expected, Line(PathEnd));
    }
}
