// Replacement for the third-party SimplestPlot Unity asset (not the asset itself): just the members
// the scripts use. UpdatePlot draws the chosen kind into a texture of the set resolution, shown by
// the child object StartMe makes; SetSlider marks the cursor on it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SimplestPlot : MonoBehaviour
{
    public enum PlotType { TimeSeries, Distribution, PhaseSpace }

    public class SeriesClass
    {
        public Color MyColor = Color.white;
        public float[] YValues = new float[0];
    }

    public class DistributionClass
    {
        public Color MyColor = Color.white;
        public int NumberOfBins = 10;
        public float[] Values = new float[0];
    }

    public class PhaseSpaceClass
    {
        public Color MyColor = Color.white;
        public float[] XValues = new float[0];
        public float[] YValues = new float[0];
    }

    public List<SeriesClass> SeriesPlotY = new List<SeriesClass>();
    public List<DistributionClass> DistributionPlot = new List<DistributionClass>();
    public List<PhaseSpaceClass> PhaseSpacePlot = new List<PhaseSpaceClass>();
    public PlotType MyPlotType = PlotType.TimeSeries;
    public int FontSize = 10;
    public Color BackGroundColor = Color.black;
    public Color TextColor = Color.white;
    public Texture2D PlotTexture;
    /// <summary>The cursor's pixel column on the texture, -1 before SetSlider.</summary>
    public int CursorColumn = -1;
    Vector2 Resolution = new Vector2(200, 150);
    Color[] Drawn;
    Image Canvas;

    /// <summary>Makes the child object that shows the plot.</summary>
    public void StartMe()
    {
        var Child = new GameObject("PlotImage", typeof(RectTransform), typeof(Image));
        Child.transform.SetParent(transform);
        Canvas = Child.GetComponent<Image>();
        SetResolution(Resolution);
    }

    public void SetResolution(Vector2 NewResolution)
    {
        Resolution = NewResolution;
        PlotTexture = new Texture2D((int)Resolution.x, (int)Resolution.y);
        if (Canvas != null) Canvas.sprite = new Sprite { name = "Plot" };
    }

    /// <summary>Draws the series of the current plot type over the background.</summary>
    public void UpdatePlot()
    {
        int Width = PlotTexture.width, Height = PlotTexture.height;
        Drawn = Enumerable.Repeat(BackGroundColor, Width * Height).ToArray();
        switch (MyPlotType)
        {
            case PlotType.TimeSeries:
                var Ys = Finite(SeriesPlotY.SelectMany(S => S.YValues));
                var Longest = SeriesPlotY.Select(S => S.YValues.Length).DefaultIfEmpty(1).Max();
                foreach (var S in SeriesPlotY)
                    Lines(Enumerable.Range(0, S.YValues.Length).Select(I => (float)I).ToArray(), S.YValues, 0, Math.Max(Longest - 1, 1), Ys.Min(), Ys.Max(), S.MyColor);
                break;
            case PlotType.PhaseSpace:
                var Xs = Finite(PhaseSpacePlot.SelectMany(S => S.XValues));
                var Ps = Finite(PhaseSpacePlot.SelectMany(S => S.YValues));
                foreach (var S in PhaseSpacePlot)
                    Lines(S.XValues, S.YValues, Xs.Min(), Xs.Max(), Ps.Min(), Ps.Max(), S.MyColor);
                break;
            case PlotType.Distribution:
                foreach (var D in DistributionPlot)
                {
                    var Counts = Histogram(D);
                    var Highest = Math.Max(Counts.Max(), 1);
                    for (var Bin = 0; Bin < Counts.Length; Bin++)
                        for (var X = Bin * Width / Counts.Length; X < (Bin + 1) * Width / Counts.Length; X++)
                            for (var Y = 0; Y < Counts[Bin] * (Height - 1) / Highest; Y++)
                                Drawn[Y * Width + X] = D.MyColor;
                }
                break;
        }
        PlotTexture.SetPixels(Drawn);
        PlotTexture.Apply();
    }

    /// <summary>How many values fall in each of NumberOfBins equal bins between their min and max.</summary>
    static int[] Histogram(DistributionClass D)
    {
        var Counts = new int[Math.Max(D.NumberOfBins, 1)];
        var Values = Finite(D.Values);
        if (D.Values.Length == 0) return Counts;
        float Lo = Values.Min(), Hi = Values.Max();
        foreach (var V in D.Values.Where(IsFinite))
            Counts[Hi == Lo ? 0 : Math.Min((int)((V - Lo) / (Hi - Lo) * Counts.Length), Counts.Length - 1)]++;
        return Counts;
    }

    static bool IsFinite(float V) { return !float.IsNaN(V) && !float.IsInfinity(V); }
    static float[] Finite(IEnumerable<float> Values) { return Values.Where(IsFinite).DefaultIfEmpty(0).ToArray(); }

    void Lines(float[] Xs, float[] Ys, float XLo, float XHi, float YLo, float YHi, Color Col)
    {
        int Width = PlotTexture.width, Height = PlotTexture.height;
        Func<float, float, float, int, int> Scale = (V, Lo, Hi, Size) => !IsFinite(V) || Hi == Lo ? 0 : (int)Mathf.Clamp((V - Lo) / (Hi - Lo) * (Size - 1), 0, Size - 1);
        for (var I = 0; I < Math.Min(Xs.Length, Ys.Length); I++)
        {
            int X0 = Scale(Xs[I], XLo, XHi, Width), Y0 = Scale(Ys[I], YLo, YHi, Height);
            int X1 = I + 1 < Math.Min(Xs.Length, Ys.Length) ? Scale(Xs[I + 1], XLo, XHi, Width) : X0;
            int Y1 = I + 1 < Math.Min(Xs.Length, Ys.Length) ? Scale(Ys[I + 1], YLo, YHi, Height) : Y0;
            var Steps = Math.Max(Math.Max(Math.Abs(X1 - X0), Math.Abs(Y1 - Y0)), 1);
            for (var S = 0; S <= Steps; S++)
            {
                int X = X0 + (X1 - X0) * S / Steps, Y = Y0 + (Y1 - Y0) * S / Steps;
                Drawn[Y * Width + X] = Col;
            }
        }
    }

    /// <summary>Marks the cursor at Position out of Total as a column in the text colour.</summary>
    public void SetSlider(float Position, float Total)
    {
        if (Drawn == null) UpdatePlot();
        int Width = PlotTexture.width, Height = PlotTexture.height;
        CursorColumn = Total <= 1 ? 0 : (int)Mathf.Clamp(Position / (Total - 1) * (Width - 1), 0, Width - 1);
        var Marked = (Color[])Drawn.Clone();
        for (var Y = 0; Y < Height; Y++) Marked[Y * Width + CursorColumn] = TextColor;
        PlotTexture.SetPixels(Marked);
        PlotTexture.Apply();
    }
}
