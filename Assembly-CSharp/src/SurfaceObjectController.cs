/*
 * Draws a MnesicSurface as a grid of neuron objects under the second child, each showing a chosen
 * per-neuron value through its material color and a chosen vector through its line renderer, with
 * an image quad under the first child. StartMe must run first to cache children and build a 1x1x1
 * grid. Reshape rebuilds the grid, UpdateVectors and UpdateNeurons fill line positions and colors
 * for one result step, and Redraw enables renderers from the visibility flags. While Illustration
 * or DefaultNLoad is set, face neurons get a fixed placeholder look instead of surface data.
 */
using UnityEngine;
using MnesicSurfaceContainer;

public class SurfaceObjectController : MonoBehaviour
{
    GlobalController GlobalControllerScript;
    PreviewController PreviewControllerScript;

    MnesicSurface MySurface;

    public GameObject NeuronPrefab;
    GameObject QuadObject, SurfaceObject;
    MeshRenderer ProcessingRenderer;
    /// <summary>
    /// These three arrays share one [x, y, z] shape and are reallocated together in Reshape; every
    /// loop in this class takes the grid size from VectorsRenderers alone, so they must stay in
    /// step.
    /// </summary>
    Material[,,] NeuronsMaterials;
    MeshRenderer[,,] NeuronsRenderers;
    LineRenderer[,,] VectorsRenderers;
    /// <summary>
    /// Maps a value used as gradient time to a color between the start and end colors set by
    /// SetNeuronColors; its alpha is ignored because UpdateNeurons supplies alpha separately.
    /// </summary>
    Gradient NeuronGradient = new Gradient();

    /// <summary>
    /// The integer codes given to SetVectorsType, SetVNeuronsType and SetNeuronColors are cast
    /// straight to these enums, so member order defines the codes: 2 selects MCamps.
    /// </summary>
    public enum VectorTypes { Sources, ECamps, MCamps }
    public enum NeuronTransTypes { Uniform, Sources, EEnergy, MEnergy, Connectivity, Thresholds }
    /// <summary>
    /// This enum lacks Uniform, so the same data has different codes here and in NeuronTransTypes:
    /// Sources is 0 for color but 1 for transparency.
    /// </summary>
    public enum NeuronTypesTypes { Sources, EEnergy, MEnergy, Connectivity, Thresholds }

    VectorTypes MyVectorType = VectorTypes.Sources;
    NeuronTransTypes MyNeuronTransType = NeuronTransTypes.Uniform;
    NeuronTypesTypes MyNeuronColorType = NeuronTypesTypes.Sources;

    System.Random MyRandom;

    public bool ImageShowing = true, VectorsShowing = true, NeuronsShowing = true;
    /// <summary>
    /// Either Illustration or DefaultNLoad makes UpdateVectors and UpdateNeurons draw the
    /// placeholder, but Redraw reads only Illustration when deciding to hide inner neurons.
    /// </summary>
    public bool Illustration = true, DefaultNLoad = true;

    public void StartMe()
    {
        GlobalControllerScript = GameObject.Find("Controller").GetComponent<GlobalController>();
        PreviewControllerScript = GameObject.Find("MainCanvas").transform.GetChild(4).GetComponent<PreviewController>();

        QuadObject = transform.GetChild(0).gameObject;
        SurfaceObject = transform.GetChild(1).gameObject;

        ProcessingRenderer = SurfaceObject.GetComponent<MeshRenderer>();

        MyRandom = new System.Random();

        // The surface must exist before Reshape, because Reshape's update calls read
        // MySurface.Running.
        MySurface = new MnesicSurface(new Vector3Short(1, 1, 1));
        Reshape(1, 1, 1, 0);

        NeuronGradient.SetKeys(new GradientColorKey[]{ new GradientColorKey(), new GradientColorKey() },
                               new GradientAlphaKey[] { new GradientAlphaKey(), new GradientAlphaKey() });

        // Hides everything: the vector pass returns early without redrawing, and the neuron pass
        // then calls Redraw if the surface is not running, which, with Illustration now false,
        // disables the quad and every neuron and vector renderer.
        SetVisibilities(false, false, false, false, 0);
    }

    /// <summary>
    /// Rebuilds the grid at the current surface's granularity, fills it from result Step, then
    /// hides the processing indicator; the other overload only stores the reference and leaves the
    /// grid at its old size until this runs.
    /// </summary>
    public void SetSurface(int Step)
    {
        Reshape(MySurface.GetGranularity().X, MySurface.GetGranularity().Y, MySurface.GetGranularity().Z, Step);

        SetProcessingMessage(false);
    }

    public void SetSurface(MnesicSurface NewMnesicSurface)
    {
        MySurface = NewMnesicSurface;
    }

    /// <summary>
    /// A null texture clears the quad and returns before MyBytes is read; otherwise each byte
    /// becomes one grey pixel.
    /// </summary>
    public void SetImage(Texture2D NewTexture = null, byte[] MyBytes = null)
    {
        QuadObject.GetComponent<Renderer>().material.mainTexture = NewTexture;
        if (NewTexture == null)
            return;

        // MyBytes must hold exactly one byte per texture pixel in SetPixels order, row by row from
        // the bottom; a byte of 128 gives grey 0.502. Apply then uploads the pixels.
        Color[] MyColors = new Color[MyBytes.Length];
        for(int i = 0; i < MyBytes.Length; i++)
        {
            float CurrByte = MyBytes[i] / 255f;
            MyColors[i] = new Color(CurrByte, CurrByte, CurrByte);
        }

        NewTexture.SetPixels(MyColors);
        NewTexture.Apply();
    }

    /// <summary>
    /// Sets only the end color of every line, so each line blends from its unchanged start color to
    /// NewColor.
    /// </summary>
    public void SetVectorsColors(Color NewColor)
    {
        // For every vector
        for(int i = 0;i < VectorsRenderers.GetLength(0); i++)
            for (int j = 0; j < VectorsRenderers.GetLength(1); j++)
                for (int k = 0; k < VectorsRenderers.GetLength(2); k++)
                {
                    // Update its color
                    VectorsRenderers[i, j, k].endColor = NewColor;
                }    
    }

    /// <summary>
    /// Only stores the choice; vectors change at the next UpdateVectors call. SetNeuronColors and
    /// SetVNeuronsType likewise take effect only at the next UpdateNeurons.
    /// </summary>
    public void SetVectorsType(int Code)
    {
        MyVectorType = (VectorTypes)Code;
    }

    public void SetNeuronColors(int Code, Color StartColor, Color EndColor)
    {
        MyNeuronColorType = (NeuronTypesTypes)Code;

        GradientColorKey[] CurrColorKeys = new GradientColorKey[2];
        // Key times 0 and 1 put StartColor at gradient time 0 and EndColor at 1, with Unity
        // blending between them; the alpha keys are left as they were.
        CurrColorKeys[0].color = StartColor;
        CurrColorKeys[0].time = 0f;
        CurrColorKeys[1].color = EndColor;
        CurrColorKeys[1].time = 1f;
        NeuronGradient.colorKeys = CurrColorKeys;
    }

    public void SetVNeuronsType(int Code)
    {
        MyNeuronTransType = (NeuronTransTypes)Code;
    }

    public void SetProcessingMessage(bool On)
    {
        // This is the surface object's own renderer, separate from the neuron children that
        // Reshape creates and destroys.
        ProcessingRenderer.enabled = On;
    }

    public void Reshape(short X, short Y, short Z, int Step)
    {
        // Calculate the scale for every neuron
        float NewScaleX = 1f / X;
        float NewScaleY = 1f / Y;
        float NewScaleZ = 1f / Z;
        // Each neuron fills one cell of a unit cube: with X = 4 each is 0.25 wide.
        Vector3 NewScale = new Vector3(NewScaleX, NewScaleY, NewScaleZ);

        // Calculate the initial position
        float IniPosX = -0.5f + NewScaleX / 2;
        // Cell centres start half a cell in from the -0.5 face: for X = 4 the x centres are
        // -0.375, -0.125, 0.125 and 0.375.
        float IniPosY = -0.5f + NewScaleY / 2;
        float IniPosZ = -0.5f + NewScaleZ / 2;

        // Resize the Mats
        NeuronsRenderers = new MeshRenderer[X, Y, Z];
        NeuronsMaterials = new Material[X, Y, Z];
        VectorsRenderers = new LineRenderer[X, Y, Z];

        // Destroy every previous neuron/vector
        foreach (Transform child in SurfaceObject.transform)
        {
            // Unity defers Destroy to the end of the frame, so iterating the transform while
            // destroying is not disturbed, though the old children remain until then alongside the
            // new ones.
            Destroy(child.gameObject);
        }

        // For every new neuron/vector
        for (int x = 0; x < X; x++)
        {
            for (int y = 0; y < Y; y++)
            {
                // Renderer.material gives each neuron its own material instance, so UpdateNeurons
                // can color them one by one; the line width is the mean cell size, e.g. (0.25 +
                // 0.5 + 1) / 3 = 0.583 for a 4 by 2 by 1 grid.
                for (int z = 0; z < Z; z++)
                {
                    // Create it
                    GameObject auxGO = Instantiate(NeuronPrefab, SurfaceObject.transform);
                    // Initialize its position
                    auxGO.transform.localPosition = new Vector3(IniPosX + NewScaleX * x, IniPosY + NewScaleY * y, IniPosZ + NewScaleZ * z);
                    // Initialize its scale
                    auxGO.transform.localScale = NewScale;
                    // Save a reference to the mesh renderer
                    NeuronsRenderers[x, y, z] = auxGO.GetComponent<MeshRenderer>();
                    // Save a copy of the material
                    NeuronsMaterials[x, y, z] = NeuronsRenderers[x, y, z].material;
                    // Save a reference to the line renderer
                    VectorsRenderers[x, y, z] = auxGO.GetComponent<LineRenderer>();
                    // Adapt the width multiplier to a size of the neurons
                    VectorsRenderers[x, y, z].widthMultiplier = (NewScaleX + NewScaleY + NewScaleZ) / 3f;
                }
            }
        }

        // Update the neurons properties
        UpdateVectors(Step, false);
        // Only the neuron pass redraws, so Redraw runs once after both passes when the surface is
        // not running.
        UpdateNeurons(Step, true);
    }

    public void SetVisibilities(bool ShowImage, bool ShowVectors, bool ShowNeurons, bool Showillustration, int Step = 0)
    {
        ImageShowing = ShowImage;
        VectorsShowing = ShowVectors;
        NeuronsShowing = ShowNeurons;
        Illustration = Showillustration;

        // Update the neurons transparencies and visibility
        UpdateVectors(Step, false);
        UpdateNeurons(Step, true);
    }

    /// <summary>
    /// While the surface is running this changes nothing, not even visibility; with vectors hidden
    /// it only redraws when asked, leaving line positions as they were.
    /// </summary>
    public void UpdateVectors(int Step, bool iRedraw)
    {
        // If vectors are not shown, function unnecessary
        // If the surface is running, do nothing
        if (!VectorsShowing || MySurface.Running)
        {
            // But re-draw (if user pressed key)
            if (iRedraw && !MySurface.Running)
            {
                Redraw();
            }

            // And stop the function
            return;
        }

        // Temp variables
        Vector3[] NewPositions;

        // If illustration
        if(Illustration || DefaultNLoad)
        {
            // For every vector
            for (int i = 0; i < VectorsRenderers.GetLength(0); i++)
            {
                // Only neurons on the i = 0, j = 0 or k = 0 faces get the placeholder diagonal;
                // inner lines keep whatever positions they last had, and Redraw hides them when
                // Illustration is on.
                for (int j = 0; j < VectorsRenderers.GetLength(1); j++)
                {
                    for (int k = 0; k < VectorsRenderers.GetLength(2); k++)
                    {
                        // And only on border neurons
                        if ((i == 0) || (j == 0) || (k == 0))
                        {
                            // Set a fixed position
                            NewPositions = new Vector3[2];
                            NewPositions[0] = new Vector3(-0.3f, -0.3f, -0.3f);
                            NewPositions[1] = new Vector3(0.3f, 0.3f, 0.3f);

                            // And apply it
                            VectorsRenderers[i, j, k].SetPositions(NewPositions);
                        }
                    }
                }
            }
        }
        else
        {
            // For every vector
            for (int i = 0; i < VectorsRenderers.GetLength(0); i++)
            {
                for (int j = 0; j < VectorsRenderers.GetLength(1); j++)
                {
                    for (int k = 0; k < VectorsRenderers.GetLength(2); k++)
                    {
                        // Each line is set from the chosen data at this neuron and Step; the
                        // getters return two endpoints mirrored through the neuron's centre.
                        switch (MyVectorType)
                        {
                            case VectorTypes.Sources:
                                NewPositions = GetvectorsFromSources(i, j, k, Step);
                                break;
                            case VectorTypes.ECamps:
                                NewPositions = GetvectorsFromECamps(i, j, k, Step);
                                break;
                            case VectorTypes.MCamps:
                                NewPositions = GetvectorsFromMCamps(i, j, k, Step);
                                break;
                            default:
                                NewPositions = new Vector3[2];
                                NewPositions[0] = new Vector3(0f, 0f, 0f);
                                NewPositions[1] = new Vector3(0f, 0f, 0f);
                                break;
                        }

                        // Convert the magnitudes to positions
                        VectorsRenderers[i, j, k].SetPositions(NewPositions);
                    }
                }
            }
        }
        

        if (iRedraw)
        {
            Redraw();
        }
    }

    /// <summary>
    /// Works like UpdateVectors: nothing while running, only a redraw when neurons are hidden,
    /// otherwise each material color comes from the gradient plus a separate alpha value.
    /// </summary>
    public void UpdateNeurons(int Step, bool iRedraw)
    {
        // If neurons are not shown, function unnecessary
        // If the surface is running, do nothing
        if (!NeuronsShowing || MySurface.Running)
        {
            // But re-draw (if user pressed key)
            if (iRedraw && !MySurface.Running)
            {
                Redraw();
            }

            // And stop the function
            return;
        }

        // Temp variables
        Color CurrColor;
        float NewTransparency, NewColor;

        // Calculate the opacity which depends on the size of the array
        float MeanGridSize = (VectorsRenderers.GetLength(0) +
                            VectorsRenderers.GetLength(1) +
                            VectorsRenderers.GetLength(2)) / 3;
        // MeanGridSize is computed with integer division before becoming float, so a 4 by 4 by 5
        // grid gives 4 and Multiplier = 20 / (256 * 4) = 0.0195, while a 1x1x1 grid gives 0.078;
        // the alpha shrinks as the grid grows.
        float Multiplier = 20f / (256f * MeanGridSize);

        // If illustration
        if (Illustration || DefaultNLoad)
        {
            // For every neuron
            for (int i = 0; i < VectorsRenderers.GetLength(0); i++)
            {
                for (int j = 0; j < VectorsRenderers.GetLength(1); j++)
                {
                    for (int k = 0; k < VectorsRenderers.GetLength(2); k++)
                    {
                        // And only on border neurons
                        if ((i == 0) || (j == 0) || (k == 0))
                        {
                            // Use the uniform opacity
                            NewTransparency = Multiplier;

                            // Use the middle color
                            NewColor = 0.5f;

                            // Actualize the color of the material
                            CurrColor = NeuronGradient.Evaluate(NewColor);
                            NeuronsMaterials[i, j, k].color = new Color(CurrColor.r, CurrColor.g, CurrColor.b, NewTransparency);
                        }
                    }
                }
            }
        }
        else
        {
            // For every neuron
            for (int i = 0; i < VectorsRenderers.GetLength(0); i++)
            {
                for (int j = 0; j < VectorsRenderers.GetLength(1); j++)
                {
                    for (int k = 0; k < VectorsRenderers.GetLength(2); k++)
                    {
                        // Switch the chosen transparency values
                        switch (MyNeuronTransType)
                        {
                            // The chosen value is used as alpha exactly as returned; Uniform uses
                            // the size-based Multiplier instead.
                            case NeuronTransTypes.Uniform:
                                NewTransparency = Multiplier;
                                break;
                            case NeuronTransTypes.Sources:
                                NewTransparency = GetFloatFromSources(i, j, k, Step);
                                break;
                            case NeuronTransTypes.EEnergy:
                                NewTransparency = GetFloatFromEEnergy(i, j, k, Step);
                                break;
                            case NeuronTransTypes.MEnergy:
                                NewTransparency = GetFloatFromMEnergy(i, j, k, Step);
                                break;
                            case NeuronTransTypes.Connectivity:
                                NewTransparency = GetFloatFromConnectivity(i, j, k);
                                break;
                            case NeuronTransTypes.Thresholds:
                                NewTransparency = GetFloatFromThresholds(i, j, k);
                                break;
                            default:
                                NewTransparency = 0;
                                break;
                        }

                        // Switch the chosen colors values
                        switch (MyNeuronColorType)
                        {
                            // The chosen value is passed straight to the gradient as its time, 0
                            // giving StartColor and 1 EndColor.
                            case NeuronTypesTypes.Sources:
                                NewColor = GetFloatFromSources(i, j, k, Step);
                                break;
                            case NeuronTypesTypes.EEnergy:
                                NewColor = GetFloatFromEEnergy(i, j, k, Step);
                                break;
                            case NeuronTypesTypes.MEnergy:
                                NewColor = GetFloatFromMEnergy(i, j, k, Step);
                                break;
                            case NeuronTypesTypes.Connectivity:
                                NewColor = GetFloatFromConnectivity(i, j, k);
                                break;
                            case NeuronTypesTypes.Thresholds:
                                NewColor = GetFloatFromThresholds(i, j, k);
                                break;
                            default:
                                NewColor = 0;
                                break;
                        }

                        // Actualize the color of the material
                        CurrColor = NeuronGradient.Evaluate(NewColor);
                        NeuronsMaterials[i, j, k].color = new Color(CurrColor.r, CurrColor.g, CurrColor.b, NewTransparency);
                    }
                }
            }
        }

        if (iRedraw)
        {
            Redraw();
        }
    }

    /// <summary>
    /// Applies the visibility flags: the quad follows ImageShowing, and with Illustration only face
    /// neurons may show while inner ones are turned off.
    /// </summary>
    void Redraw()
    {
        QuadObject.GetComponent<MeshRenderer>().enabled = ImageShowing;

        if (Illustration)
        {
            for (int i = 0; i < VectorsRenderers.GetLength(0); i++)
                for (int j = 0; j < VectorsRenderers.GetLength(1); j++)
                    for (int k = 0; k < VectorsRenderers.GetLength(2); k++)
                    {
                        if ((i == 0) || (j == 0) || (k == 0))
                        {
                            VectorsRenderers[i, j, k].enabled = VectorsShowing;
                            NeuronsRenderers[i, j, k].enabled = NeuronsShowing;
                        }
                        else
                        {
                            VectorsRenderers[i, j, k].enabled = false;
                            NeuronsRenderers[i, j, k].enabled = false;
                        }
                    }
        }
        else
        {
            for (int i = 0; i < VectorsRenderers.GetLength(0); i++)
                for (int j = 0; j < VectorsRenderers.GetLength(1); j++)
                    for (int k = 0; k < VectorsRenderers.GetLength(2); k++)
                    {
                        // A line whose first endpoint is at the origin is hidden, which catches
                        // zero activation or zero field since both endpoints then coincide.
                        VectorsRenderers[i, j, k].enabled = VectorsShowing && !(VectorsRenderers[i, j, k].GetPosition(0).magnitude == 0);
                        NeuronsRenderers[i, j, k].enabled = NeuronsShowing;
                    }
        }
    }
    
    /// <summary>
    /// The line is centred on the neuron: activation 0.5, density magnitude 2 and direction (1, 0,
    /// 0) give endpoints (1, 0, 0) and (-1, 0, 0).
    /// </summary>
    Vector3[] GetvectorsFromSources(int X, int Y, int Z, int Step)
    {
        Vector3[] NewPositions = new Vector3[2];

        float Magnitude = MySurface.MyResults.NeuronActivation[Step][X, Y, Z] *
                          MySurface.MyDescription.Neurons[X, Y, Z].GetCurrentDensityMagnitude();
        Vector3Float DirectionVector = MySurface.MyDescription.Neurons[X, Y, Z].CurrDensityDirection.ToVector3();

        NewPositions[0] = new Vector3(DirectionVector.X, DirectionVector.Y, DirectionVector.Z) * Magnitude;
        NewPositions[1] = -NewPositions[0];

        return NewPositions;
    }

    Vector3[] GetvectorsFromECamps(int X, int Y, int Z, int Step)
    {
        Vector3[] NewPositions = new Vector3[2];

        NewPositions[0] = new Vector3(MySurface.MyResults.ElectricCampDistribution[Step][X, Y, Z].X,
                                      MySurface.MyResults.ElectricCampDistribution[Step][X, Y, Z].Y,
                                      MySurface.MyResults.ElectricCampDistribution[Step][X, Y, Z].Z);
        // Squashes the length with tanh, so lengths stay under 1 while direction is kept: a field
        // of length 2 becomes length 0.964. A zero field stays zero, so Redraw hides it.
        float Multiplier = NewPositions[0].magnitude == 0 ? 0 : (float)System.Math.Tanh(NewPositions[0].magnitude) / NewPositions[0].magnitude;
        NewPositions[0] *= Multiplier;

        NewPositions[1] = -NewPositions[0];

        return NewPositions;
    }

    Vector3[] GetvectorsFromMCamps(int X, int Y, int Z, int Step)
    {
        Vector3[] NewPositions = new Vector3[2];

        NewPositions[0] = new Vector3(MySurface.MyResults.MagneticCampDistribution[Step][X, Y, Z].X,
                                      MySurface.MyResults.MagneticCampDistribution[Step][X, Y, Z].Y,
                                      MySurface.MyResults.MagneticCampDistribution[Step][X, Y, Z].Z);
        // Same tanh squashing as the electric field: a length of 0.5 becomes tanh(0.5) = 0.462.
        float Multiplier = NewPositions[0].magnitude == 0 ? 0 : (float)System.Math.Tanh(NewPositions[0].magnitude) / NewPositions[0].magnitude;
        NewPositions[0] *= Multiplier;

        NewPositions[1] = -NewPositions[0];

        return NewPositions;
    }

    float GetFloatFromSources(int X, int Y, int Z, int Step)
    {
        return MySurface.MyResults.NeuronActivation[Step][X, Y, Z];
    }

    float GetFloatFromEEnergy(int X, int Y, int Z, int Step)
    {
        return MySurface.MyResults.ElectricEnergyDistribution[Step][X, Y, Z];
    }

    float GetFloatFromMEnergy(int X, int Y, int Z, int Step)
    {
        return MySurface.MyResults.MagneticEnergyDistribution[Step][X, Y, Z];
    }

    /// <summary>
    /// Averages the six links to face neighbours; the X link stored at index X joins X - 1 and X,
    /// so Left reads X and Right reads X + 1, with the same scheme in Y and Z.
    /// </summary>
    float GetFloatFromConnectivity(int X, int Y, int Z)
    {
        float Left = (X == 0) ? 0 : MySurface.MyDescription.GetXConnectivityMatrix(X, Y, Z);
        float Right = (X == MySurface.GetGranularity().X - 1) ? 0 : MySurface.MyDescription.GetXConnectivityMatrix(X + 1, Y, Z);
        float Up = (Y == 0) ? 0 : MySurface.MyDescription.GetYConnectivityMatrix(X, Y, Z);
        float Down = (Y == MySurface.GetGranularity().Y - 1) ? 0 : MySurface.MyDescription.GetYConnectivityMatrix(X, Y + 1, Z);
        float Forward = (Z == 0) ? 0 : MySurface.MyDescription.GetZConnectivityMatrix(X, Y, Z);
        float Back = (Z == MySurface.GetGranularity().Z - 1) ? 0 : MySurface.MyDescription.GetZConnectivityMatrix(X, Y, Z + 1);

        // Missing neighbours at the grid border count as 0 yet the divisor stays 6, so a corner
        // neuron with three links of 1 scores 0.5.
        return (Left + Right + Up + Down + Forward + Back) / 6f;
    }

    float GetFloatFromThresholds(int X, int Y, int Z)
    {
        // Reads the neuron's activation threshold from the surface description, which needs no
        // Step.
        return MySurface.MyDescription.Neurons[X, Y, Z].GetActivationThreshold();
    }
}
