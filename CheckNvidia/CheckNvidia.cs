using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Lists the display adapters for SurfaceDefinitionController: given a folder, it writes
/// GraphicCards.txt there, each adapter's name on a line and its driver version on the next.
/// </summary>
public static class CheckNvidia
{
    public static int Main(string[] Args)
    {
        var Lines = new List<string>();
        var Cards = Directory.Exists("/sys/class/drm") ? Directory.GetDirectories("/sys/class/drm", "card*").Where(Card => !Path.GetFileName(Card).Contains("-")) : new string[0];
        foreach (var Card in Cards.OrderBy(Card => Card))
        {
            var Vendor = Read(Path.Combine(Card, "device", "vendor"));
            var Driver = Read(Path.Combine(Card, "device", "uevent")).Split('\n').Where(Line => Line.StartsWith("DRIVER=")).Select(Line => Line.Substring(7)).FirstOrDefault() ?? "unknown";
            var Nvidia = Vendor.Trim() == "0x10de";
            Lines.Add((Nvidia ? "NVIDIA " : "") + Driver + " " + Read(Path.Combine(Card, "device", "device")).Trim());
            Lines.Add(Read("/sys/module/" + Driver + "/version").Trim() is var Version && Version.Length > 0 ? Version : "-");
        }
        File.WriteAllLines(Path.Combine(Args.Length > 0 ? Args[0] : ".", "GraphicCards.txt"), Lines);
        return 0;
    }

    static string Read(string Path)
    {
        return File.Exists(Path) ? File.ReadAllText(Path) : "";
    }
}
