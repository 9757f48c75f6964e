/*
 * Binds a Unity panel of input fields to the surface size and the neuron parameters, and pushes
 * each edit into the default surface, the population (when one exists) and the shared
 * MnesicSurface input, then refreshes the memory estimates. StartMe must run first: it finds the
 * widgets by fixed child index, builds DefaultSurface, writes an embedded executable to disk and
 * queues DoNvidiaStuff on the thread pool. That worker fills the GPU text fields and GPUAvailable,
 * then raises GraphicsReady. SetGPUUIs moves those results onto the UI, creates the Population and
 * lowers the flag. ApplyStateData and CollectStateData copy values between the fields and
 * MyGameData.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using MnesicSurfaceContainer;

public class SurfaceDefinitionController : MonoBehaviour
{
    /// <summary>
    /// Controller references, all looked up once in StartMe.
    /// </summary>
    private GlobalController GlobalControllerScript;
    private GlobalUtilities GlobalUtilitiesScript;
    private GeneticsController GeneticsControllerScript;

    private SurfaceObjectController MainSurfaceObjectControllerScript;
    private SurfaceObjectController SecondarySurfaceObjectControllerScript;
    private PreviewController PreviewControllerScript;

    /// <summary>
    /// Panel widgets, resolved in StartMe by child position, so reordering the panel's hierarchy
    /// breaks these lookups.
    /// </summary>
    private InputField XSizeInput;
    private InputField YSizeInput;
    private InputField ZSizeInput;
    private InputField AngleBinsInput;
    private InputField ActThreshInput;
    private InputField MaxActEnduranceInput;
    private InputField MinRefractoryInput;
    private InputField MaxRefractoryInput;
    private InputField CurrMagInput;
    private InternalButtonStates ActivationFunctionStatesScript;
    private Text TotalNeuronsText;
    private Text MemPerNeuronText;
    private Text TotalStepsText;
    private Text MemoryPerSurfaceText;
    private Text TotalMemoryText;
    private Text GPUNameText;
    private Text GPUDriverText;
    private Text GPUMessageText;
    private BasicButton CPURadio;
    private BasicButton GPURadio;
    public InputField StreamsInput;

    /// <summary>
    /// Created in StartMe, queried by the worker thread, then handed to the new Population in
    /// SetGPUUIs.
    /// </summary>
    private CudaUtilities MyCudaUtilities;
    /// <summary>
    /// Written by DoNvidiaStuff on the pool thread and read on the main thread only after
    /// GraphicsReady is true.
    /// </summary>
    string DeviceText;
    string DriverString;
    string GPUMessage;
    bool GPUAvailable;
    /// <summary>
    /// Raised by the worker once every result field is written, and lowered by SetGPUUIs after it
    /// has applied them.
    /// </summary>
    public bool GraphicsReady;

    /// <summary>
    /// Application.dataPath, captured in StartMe so that the worker can build file paths from a
    /// plain string.
    /// </summary>
    string CurrPath;

    // Use this for initialization
    public void StartMe()
    {
        GlobalControllerScript = GameObject.Find("Controller").GetComponent<GlobalController>();
        GlobalUtilitiesScript = GameObject.Find("Controller").GetComponent<GlobalUtilities>();
        // Sibling panels at fixed indices 3 and 4 under the same parent.
        GeneticsControllerScript = transform.parent.GetChild(3).GetComponent<GeneticsController>();
        PreviewControllerScript = transform.parent.GetChild(4).GetComponent<PreviewController>();

        MainSurfaceObjectControllerScript = GameObject.Find("3DObjectMain").GetComponent<SurfaceObjectController>();
        SecondarySurfaceObjectControllerScript = GameObject.Find("3DObjectSecondary").GetComponent<SurfaceObjectController>();

        // Each row keeps its editable widget at child 1. Row 6 holds min and max refractory at
        // children 1 and 2, row 16 is the message text itself, and row 17 holds the two radios at
        // children 2 and 3.
        XSizeInput = transform.GetChild(0).GetChild(1).GetComponent<InputField>();
        YSizeInput = transform.GetChild(1).GetChild(1).GetComponent<InputField>();
        ZSizeInput = transform.GetChild(2).GetChild(1).GetComponent<InputField>();
        AngleBinsInput = transform.GetChild(3).GetChild(1).GetComponent<InputField>();
        ActivationFunctionStatesScript = transform.GetChild(4).GetChild(1).GetComponent<InternalButtonStates>();
        MaxActEnduranceInput = transform.GetChild(5).GetChild(1).GetComponent<InputField>();
        MinRefractoryInput = transform.GetChild(6).GetChild(1).GetComponent<InputField>();
        MaxRefractoryInput = transform.GetChild(6).GetChild(2).GetComponent<InputField>();
        ActThreshInput = transform.GetChild(7).GetChild(1).GetComponent<InputField>();
        CurrMagInput = transform.GetChild(8).GetChild(1).GetComponent<InputField>();
        TotalNeuronsText = transform.GetChild(9).GetChild(1).GetComponent<Text>();
        MemPerNeuronText = transform.GetChild(10).GetChild(1).GetComponent<Text>();
        TotalStepsText = transform.GetChild(11).GetChild(1).GetComponent<Text>();
        MemoryPerSurfaceText = transform.GetChild(12).GetChild(1).GetComponent<Text>();
        TotalMemoryText = transform.GetChild(13).GetChild(1).GetComponent<Text>();
        GPUNameText = transform.GetChild(14).GetChild(1).GetComponent<Text>();
        GPUDriverText = transform.GetChild(15).GetChild(1).GetComponent<Text>();
        GPUMessageText = transform.GetChild(16).GetComponent<Text>();
        CPURadio = transform.GetChild(17).GetChild(2).GetComponent<BasicButton>();
        GPURadio = transform.GetChild(17).GetChild(3).GetComponent<BasicButton>();
        StreamsInput = transform.GetChild(18).GetChild(1).GetComponent<InputField>();


        // Built from the current size fields. If any size is outside 1 to 999, GetGranularity
        // gives the all-zero size.
        GlobalControllerScript.DefaultSurface = new MnesicSurface(GetGranularity());
        GlobalControllerScript.PanelOnOff(GlobalController.GuiGlobalState.Surface, false);


        // The embedded "CheckNvidia" asset is written out as an executable under the data folder,
        // replacing any earlier copy, so the worker can start it as a process.
        CurrPath = Application.dataPath;
        string CheckNvidiaPath = CurrPath + "/Resources/CheckNvidia.exe";
        TextAsset bindata = Resources.Load("CheckNvidia", typeof(TextAsset)) as TextAsset;
        System.IO.File.WriteAllBytes(CheckNvidiaPath, bindata.bytes);

        MyCudaUtilities = new CudaUtilities();

        // The resources folder is passed as the work item's state. StartMe returns at once,
        // without waiting for the GPU check.
        System.Threading.ThreadPool.QueueUserWorkItem(DoNvidiaStuff, Application.dataPath + "/Resources");
    }

    public void ApplyStateData()
    {
        //General
        XSizeInput.text = GlobalUtilitiesScript.MyGameData.XSize.ToString();
        YSizeInput.text = GlobalUtilitiesScript.MyGameData.YSize.ToString();
        ZSizeInput.text = GlobalUtilitiesScript.MyGameData.ZSize.ToString();
        AngleBinsInput.text = GlobalUtilitiesScript.MyGameData.AngleBins.ToString();
        ActivationFunctionStatesScript.SetState((int)GlobalUtilitiesScript.MyGameData.ActivationFunction);
        ActThreshInput.text = GlobalUtilitiesScript.MyGameData.ActivationThreashold.ToString();
        MaxActEnduranceInput.text = GlobalUtilitiesScript.MyGameData.MaxActivationEndurance.ToString();
        MinRefractoryInput.text = GlobalUtilitiesScript.MyGameData.MinRefractory.ToString();
        MaxRefractoryInput.text = GlobalUtilitiesScript.MyGameData.MaxRefractory.ToString();
        // Called once in each direction after both refractory texts are set, so each field's
        // InputChecker bound matches the other field's new value.
        SetMinmaxRefactory(true);
        SetMinmaxRefactory(false);
        CurrMagInput.text = GlobalUtilitiesScript.MyGameData.CurrentDensityMagnitude.ToString();
        StreamsInput.text = GlobalUtilitiesScript.MyGameData.Streams.ToString();
        // The radios show the saved CPUNGPU choice only when the GPU check succeeded; true lights
        // the CPU radio. Before the worker has finished, GPUAvailable is false and both radios are
        // disabled.
        if (GPUAvailable)
        {
            if (GlobalUtilitiesScript.MyGameData.CPUNGPU)
            {
                CPURadio.SetState(BasicButton.ButtonStates.Lit);
                GPURadio.SetState(BasicButton.ButtonStates.Unlit);
            }
            else
            {
                CPURadio.SetState(BasicButton.ButtonStates.Unlit);
                GPURadio.SetState(BasicButton.ButtonStates.Lit);
            }
        }
        else
        {
            CPURadio.SetState(BasicButton.ButtonStates.Disabled);
            GPURadio.SetState(BasicButton.ButtonStates.Disabled);
        }

        // Pushes the restored values into the surfaces and the population. Each call also logs its
        // warning to the console.
        DimentionsChanged();
        NeuronParamsChanged();
    }

    /// <summary>
    /// int.Parse, float.Parse and short.Parse throw FormatException on non-numeric text, so every
    /// field must hold a number before this runs.
    /// </summary>
    public void CollectStateData()
    {
        // An out-of-range size yields the all-zero size, so zeros are saved for all three axes.
        Vector3Short Granularity = GetGranularity();
        GlobalUtilitiesScript.MyGameData.XSize = Granularity.X;
        GlobalUtilitiesScript.MyGameData.YSize = Granularity.Y;
        GlobalUtilitiesScript.MyGameData.ZSize = Granularity.Z;
        GlobalUtilitiesScript.MyGameData.AngleBins = Int32.Parse(AngleBinsInput.text);
        GlobalUtilitiesScript.MyGameData.ActivationFunction = (ActivationFunctions)ActivationFunctionStatesScript.GetState();
        GlobalUtilitiesScript.MyGameData.ActivationThreashold = float.Parse(ActThreshInput.text);
        GlobalUtilitiesScript.MyGameData.MaxActivationEndurance = Int32.Parse(MaxActEnduranceInput.text);
        GlobalUtilitiesScript.MyGameData.MinRefractory = Int32.Parse(MinRefractoryInput.text);
        GlobalUtilitiesScript.MyGameData.MaxRefractory = Int32.Parse(MaxRefractoryInput.text);
        GlobalUtilitiesScript.MyGameData.CurrentDensityMagnitude = float.Parse(CurrMagInput.text);
        GlobalUtilitiesScript.MyGameData.Streams = Int32.Parse(StreamsInput.text);
        // True only when the CPU radio is Lit, so disabled radios save false.
        GlobalUtilitiesScript.MyGameData.CPUNGPU = CPURadio.MyButtonState == BasicButton.ButtonStates.Lit;
    }

    public void DimentionsChanged()
    {
        Vector3Short MyGranularity = GetGranularity();
        // The all-zero size is GetGranularity's rejection value. Returning here leaves surfaces,
        // population and input untouched.
        if (MyGranularity.X == 0 && MyGranularity.Y == 0 && MyGranularity.Z == 0)
            return;

        // MnesicSurface.MyInput is static and shared. It is built with StepsPerFrame only the
        // first time; later calls change only its granularity.
        if (MnesicSurface.MyInput == null)
            MnesicSurface.MyInput = new MnesicSurfaceInput(GlobalUtilitiesScript.MyGameData.StepsPerFrame, MyGranularity);
        else MnesicSurface.MyInput.UpdateGranularity(MyGranularity);
        if (GlobalControllerScript.MyPopulation != null)
        {
            GlobalControllerScript.MyPopulation.SetGranularity(MyGranularity);
        }
        // Active runs are stopped before the default surface and the 3D preview are reshaped.
        // Surfaces whose size no longer matches are deselected and the selections refreshed.
        GeneticsControllerScript.DeactivateRuns();
        GlobalControllerScript.DefaultSurface.SetGranularity(MyGranularity);
        MainSurfaceObjectControllerScript.Reshape(MyGranularity.X, MyGranularity.Y, MyGranularity.Z, 0);
        GlobalControllerScript.DeselectIncompatibleSurfaces(MyGranularity);
        GlobalControllerScript.UpdateSurfaceSelections(false);

        // Runs after MyInput is guaranteed to exist, since UpdateMemories reads its frame and step
        // counts.
        UpdateMemories();
        GeneticsControllerScript.AppendToConsole("Dimentions modified. You will have to reset the population, for the changes to have effect.", GlobalUtilities.Severities.Warning);
    }

    /// <summary>
    /// Min true sets the max field's lower bound from the min text, and false sets the min field's
    /// upper bound from the max text. With min 5 and max 20, the max field gets Min=5 and the min
    /// field gets Max=20.
    /// </summary>
    public void SetMinmaxRefactory(bool Min)
    {
        if (Min)
            MaxRefractoryInput.GetComponent<InputChecker>().Min = Int32.Parse(MinRefractoryInput.text);
        else MinRefractoryInput.GetComponent<InputChecker>().Max = Int32.Parse(MaxRefractoryInput.text);
    }

    public void NeuronParamsChanged()
    {
        int MyAngleBins = Int32.Parse(AngleBinsInput.text);

        ActivationFunctions MyActivationFunction = (ActivationFunctions)ActivationFunctionStatesScript.GetState();

        float MyActivationThreshold = float.Parse(ActThreshInput.text);
        int MyMaxActivationEndurance = Int32.Parse(MaxActEnduranceInput.text);
        int MyMinRefractory = Int32.Parse(MinRefractoryInput.text);
        int MyMaxRefractory = Int32.Parse(MaxRefractoryInput.text);
        float MyCurrDensity = float.Parse(CurrMagInput.text);
        // The population is optional here, but DefaultSurface is always updated with the same
        // values.
        if (GlobalControllerScript.MyPopulation != null)
        {
            GlobalControllerScript.MyPopulation.SetNeuronDefaults(MyAngleBins, MyActivationFunction
                , MyMaxActivationEndurance, MyMinRefractory, MyMaxRefractory, MyActivationThreshold, MyCurrDensity);
        }
        GlobalControllerScript.DefaultSurface.SetNeuronDefaults(MyAngleBins, MyActivationFunction
            , MyMaxActivationEndurance, MyMinRefractory, MyMaxRefractory, MyActivationThreshold, MyCurrDensity);
        GlobalControllerScript.UpdateSurfaceSelections(false);

        UpdateMemories();
        GeneticsControllerScript.AppendToConsole("Neuron Params modified. Next generation will use the new params.", GlobalUtilities.Severities.Warning);
    }

    /// <summary>
    /// short.Parse throws on text outside -32768 to 32767. Within that range, each axis must lie in
    /// 1 to 999, else all three become zero: "0","5","5" gives (0,0,0), and "4","5","6" gives
    /// (4,5,6).
    /// </summary>
    public Vector3Short GetGranularity()
    {
        short XSize = Int16.Parse(XSizeInput.text);
        short YSize = Int16.Parse(YSizeInput.text);
        short ZSize = Int16.Parse(ZSizeInput.text);
        if (XSize < 1 || YSize < 1 || ZSize < 1 || XSize > 999 || YSize > 999 || ZSize > 999)
            return new Vector3Short(0, 0, 0); //Failed
        else return new Vector3Short(XSize, YSize, ZSize);
    }

    /// <summary>
    /// Compares text with ToString, so "05" against 5 counts as a change. With no change,
    /// DimentionsChanged is skipped, along with its DeactivateRuns call and its warning.
    /// </summary>
    public void SetGranularity(Vector3Short NewGranularity)
    {
        //Check if we will have any changes
        bool AnyChanges = XSizeInput.text != NewGranularity.X.ToString() || YSizeInput.text != NewGranularity.Y.ToString() || ZSizeInput.text != NewGranularity.Z.ToString();

        if(AnyChanges)
        {
            XSizeInput.text = NewGranularity.X.ToString();
            YSizeInput.text = NewGranularity.Y.ToString();
            ZSizeInput.text = NewGranularity.Z.ToString();

            DimentionsChanged();
        }
    }

    public void UpdateMemories()
    {
        Vector3Short MyGranularity = GetGranularity();
        // Because GetGranularity caps each axis at 999, the product fits in int (at most
        // 997,002,999) before it widens to long. An invalid size gives zero neurons.
        long MyNeuronsCount = MyGranularity.X * MyGranularity.Y * MyGranularity.Z;
        long MyStepsCount = MnesicSurface.MyInput.GetFramesCount() * MnesicSurface.MyInput.GetStepsPerFrame();
        long MyAngleBins = Int64.Parse(AngleBinsInput.text);
        long MyPopulationCount = Int64.Parse(GeneticsControllerScript.PopulationInput.text);
        TotalNeuronsText.text = MyNeuronsCount.ToString();
        MemPerNeuronText.text = "51";
        TotalStepsText.text = MyStepsCount.ToString();
        //NeuronMemory
        long MyNeuronsMemory = 51 * MyNeuronsCount;
        //SurfaceMemory
        long MyPersistMem = 4 * MyStepsCount * (3 * MyNeuronsCount + 5 + MyAngleBins*MyAngleBins) + 12 * MyStepsCount * MyNeuronsCount * 2; // float = 4, [3= PolarCoord] [12 = CompactAxon] * [2 = Reserve]
        // Displayed in units of 1024 bytes. Adding 51,000 neuron bytes to the example gives
        // 3,659,400 bytes, shown as "3573.63".
        MemoryPerSurfaceText.text = ((MyNeuronsMemory + MyPersistMem)/1024d).ToString("0.00");
        //PopulationMemory
        long MyTotalMem = ((MyNeuronsMemory + MyPersistMem) * MyPopulationCount * 2)/(1024*1024); //* 2 For back up data.
        TotalMemoryText.text = MyTotalMem.ToString();
    }


    /// <summary>
    /// This runs on a thread-pool thread. It only fills fields and must not touch Unity objects.
    /// GraphicsReady is set when the check ends, also when it fails; GPUMessage then says why.
    /// </summary>
    void DoNvidiaStuff(object Data)
    {
        // Three flags that pick which message branch runs below. MaxDevice stays -1 only when no
        // device is found, and it is never used in that case.
        bool GPUDetected = false;
        bool DriverRecognized = false;
        bool DriverUpdated = false;
        Version MaxVersion;
        int MaxDevice = -1;
        Version DriverVersion = new Version(0, 0, 0, 0);
        try
        {
            MyCudaUtilities.GPUCheck();
            if (MyCudaUtilities.GPUDevicesProperties.Count > 0)
            {
                GPUDetected = true;
                MaxVersion = new Version(0, 0, 0, 0);
                // Keeps the device with the highest ComputeCapability. The strict > keeps the
                // first device on ties.
                for (int i = 0; i < MyCudaUtilities.GPUDevicesProperties.Count; i++)
                {
                    Version NewVersion = MyCudaUtilities.GPUDevicesProperties[i].ComputeCapability;
                    if (NewVersion > MaxVersion)
                    {
                        MaxVersion = NewVersion;
                        MaxDevice = i;
                    }
                }
                // Version comparison goes component by component from major to revision, against
                // the threshold Version(0,0,3,0).
                if (MaxVersion >= new Version(0, 0, 3, 0))
                {
                    DriverRecognized = true;
                    string ResourcesPath = (string)Data;
                    // Runs the extracted executable with the resources path as its argument and
                    // blocks this worker thread until it exits. GraphicCards.txt is then read from
                    // the same folder; if it is missing, ReadAllLines throws into the catch block.
                    System.Diagnostics.Process CheckNvidiaProcess = new System.Diagnostics.Process();
                    CheckNvidiaProcess.StartInfo.FileName = CurrPath + "/Resources/CheckNvidia.exe";
                    CheckNvidiaProcess.StartInfo.Arguments = ResourcesPath;
                    CheckNvidiaProcess.Start();
                    CheckNvidiaProcess.WaitForExit();
                    CheckNvidiaProcess.Close();
                    string[] GPUInfo = System.IO.File.ReadAllLines(CurrPath + "/Resources/GraphicCards.txt");
                    for (int i = 0; i < GPUInfo.Length; i++)
                    {
                        // For each line containing "NVIDIA", the last six characters of the next
                        // line become the build and revision, and a later match overwrites an
                        // earlier one. A line ending "3.7651" gives 0.0.3.7651. A match on the
                        // last line, or a next line shorter than six characters, throws into the
                        // catch block.
                        if (GPUInfo[i].Contains("NVIDIA"))
                        {
                            int Start = GPUInfo[i + 1].Length - 6;
                            DriverVersion = new Version("0.0." + GPUInfo[i + 1].Substring(Start, 6));
                        }
                    }
                    // 0.0.3.7651 passes here. It is printed below as Build 3, then 7651/100 =
                    // "76", then "." and 7651%100 = "51", giving "376.51".
                    if (DriverVersion >= new Version(0, 0, 3, 7651))
                    { //Evil Kepler GPUs invalidate backward compatability.
                        DriverUpdated = true;
                    }
                }
            }

            //Successfull data gathering
            if (GPUDetected)
            {
                if (DriverRecognized)
                {
                    if (DriverUpdated)
                    {
                        // This is the only branch that sets GPUAvailable to true and selects a
                        // CUDA device.
                        DeviceText = MyCudaUtilities.GPUDevicesProperties[MaxDevice].DeviceName + " (CC=" + MyCudaUtilities.GPUDevicesProperties[MaxDevice].ComputeCapability + ")";
                        DriverString = DriverVersion.Build + "" +
                                  (DriverVersion.Revision / 100).ToString("00") + "." + (DriverVersion.Revision % 100).ToString("00");
                        GPUMessage = "All is good. Compatible GPU found and driver is up to date.";
                        GPUAvailable = true;
                        MyCudaUtilities.SetDevice(MaxDevice);
                    }
                    else
                    {
                        // An old driver leaves GPUAvailable unchanged and shows the version in red
                        // rich text.
                        DeviceText = MyCudaUtilities.GPUDevicesProperties[MaxDevice].DeviceName + " (CC=" + MyCudaUtilities.GPUDevicesProperties[MaxDevice].ComputeCapability + ")";
                        DriverString = "<color=red>" + DriverVersion.Build + "" +
                                  (DriverVersion.Revision / 100).ToString("00") + "." + (DriverVersion.Revision % 100).ToString("00") + ".</color>";
                        GPUMessage = "<b><color=red> Please update your driver. Need at least 376.51.</color></b>";
                    }
                } //DriverRecognizedCloser
                else //DriverRecognized
                {
                    DeviceText = MyCudaUtilities.GPUDevicesProperties[MaxDevice].DeviceName + "<color=red> (CC=" + MyCudaUtilities.GPUDevicesProperties[MaxDevice].ComputeCapability + ")</color>";
                    DriverString = "-";
                    GPUMessage = "<b><color=red> Your GPU device is not compatible. Need at least ComputationCapability=3.0 (GTX 660 or later). </color></b>";
                }
            }
            else //GPUDetected
            {
                DeviceText = "-";
                DriverString = "-";
                GPUMessage = "<b><color=red> No CUDA compatible GPU found. You will not be able to use the GPU acceleration. </color></b>";
            }
            // Raised only after every result field above is assigned, so the main thread sees
            // complete text.
            GraphicsReady = true;
        }
        catch (Exception E)
        {
            // A failed check leaves the GPU off, and the population is still set up on the CPU.
            GPUAvailable = false;
            DeviceText = "-";
            DriverString = "-";
            GPUMessage = "<b><color=red> GPU check failed: " + E.Message + "</color></b>";
            GraphicsReady = true;
        }
    }

    public void SetGPUUIs()
    {
        // With a GPU, the CPU radio starts lit and the streams field is editable with 3. Without
        // one, both radios are disabled and streams is locked at 0.
        if (GPUAvailable)
        {
            CPURadio.SetState(BasicButton.ButtonStates.Lit);
            GPURadio.SetState(BasicButton.ButtonStates.Unlit);
            StreamsInput.interactable = true;
            StreamsInput.text = "3";
        }
        else
        {
            CPURadio.SetState(BasicButton.ButtonStates.Disabled);
            GPURadio.SetState(BasicButton.ButtonStates.Disabled);
            StreamsInput.interactable = false;
            StreamsInput.text = "0";
        }
        // A new Population is created on every call, using the CudaUtilities the worker
        // configured. State data is then applied and reset is enabled.
        GlobalControllerScript.MyPopulation = new Population(MyCudaUtilities);
        GlobalUtilitiesScript.ApplyStateData();
        GeneticsControllerScript.ActivateReset();
        GPUNameText.text = DeviceText;
        GPUDriverText.text = DriverString;
        GPUMessageText.text = GPUMessage;
        // Lowered after the UI is updated, so anything polling GraphicsReady applies the results
        // once.
        GraphicsReady = false;
    }
}
