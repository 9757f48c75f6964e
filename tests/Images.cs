/*
 * Provides the shared test helpers: a fresh temporary folder for each call, PNG images drawn from
 * a gray-level function, and an input built from uniform gray frames. That input is put into the
 * static MnesicSurface.MyInput. Because every surface and population test reads this static input
 * and shared flags, the assembly attribute turns off parallel test runs.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using MnesicSurfaceContainer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Draws small gray images for the tests and builds inputs from them.</summary>
public static class Images
{
    public static string TempDir()
    {
        // A new GUID in "N" form (32 hex digits) gives each call its own folder.
        var Dir = Path.Combine(Path.GetTempPath(), "mnesic-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Dir);
        return Dir;
    }

    public static string Draw(string Dir, string Name, int Width, int Height, Func<int, int, int> Gray)
    {
        var Path = System.IO.Path.Combine(Dir, Name);
        using (var MyBitmap = new Bitmap(Width, Height, PixelFormat.Format32bppArgb))
        {
            for (var X = 0; X < Width; X++)
                for (var Y = 0; Y < Height; Y++)
                    MyBitmap.SetPixel(X, Y, Color.FromArgb(255, Gray(X, Y), Gray(X, Y), Gray(X, Y)));
            MyBitmap.Save(Path, ImageFormat.Png);
        }
        return Path;
    }

    /// <summary>Sets MnesicSurface.MyInput to frames of one gray level each, as Keep does.</summary>
    public static MnesicSurfaceInput UseInput(Vector3Short Granularity, int StepsPerFrame, params int[] FrameGrays)
    {
        var Dir = TempDir();
        var Input = new MnesicSurfaceInput(StepsPerFrame, Granularity);
        for (var CntI = 0; CntI < FrameGrays.Length; CntI++)
        {
            var Gray = FrameGrays[CntI];
            // Each frame is a 6x6 image of one gray. Gray is declared inside the loop, so each
            // lambda keeps its own frame's value.
            Input.AddFrameToPosition(Draw(Dir, "f" + CntI + ".png", 6, 6, (X, Y) => Gray));
        }
        // The input is static, so it replaces the input for every surface until the next call.
        MnesicSurface.MyInput = Input;
        return Input;
    }
}
