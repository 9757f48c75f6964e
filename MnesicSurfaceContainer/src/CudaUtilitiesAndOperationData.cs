/*
 * Runs a population of MnesicSurface objects through CUDA kernels with ManagedCuda and defines the
 * parameter objects that describe population operations. CudaUtilities opens an embedded PTX
 * module when it is constructed. GPUEvaluate then creates a context on DeviceID and loads four
 * kernels from that module. It spreads population indexes over several streams, allocates
 * per-stream device buffers, runs the step kernels and a score kernel for each surface, writes
 * five scores back into that surface and frees the GPU resources. SetDevice or GPUCheck sets
 * DeviceID, which GPUEvaluate uses when it creates the context. Each OperationData subclass
 * carries the shared score, device, result, random and verbosity settings plus its own parents or
 * strength.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ManagedCuda;
using ManagedCuda.BasicTypes;
using ManagedCuda.VectorTypes;

namespace MnesicSurfaceContainer
{
/// <summary>
/// One instance serves one evaluation at a time: GPUEvaluate refills the population, sizes, streams
/// and device buffers on each call, and Dispose releases them together with the context at the end.
/// </summary>
public class CudaUtilities
{
    /// <summary>
    /// Created in GPUEvaluate and disposed in Dispose; the kernels, streams and device buffers made
    /// after it all belong to it.
    /// </summary>
    private CudaContext MyCudaContext;
    /// <summary>
    /// Opened once in the constructor and passed to each LoadKernelPTX call in GPUEvaluate.
    /// </summary>
    private Stream KernelsStream ;

    //Streams and kernels
    private CudaKernel              DoOneStepKernel;
    /// <summary>
    /// LaunchStreams runs the two half-step kernels for each Z slice of each step, all of the first
    /// half before any of the second; DoOneStepKernel is launched only by LaunchStreamsPrioritized.
    /// </summary>
    private CudaKernel              DoOneHalfStepKernel;
    private CudaKernel              DoSecondHalfStepKernel;
    /// <summary>
    /// Launched once per surface after its steps, with one thread per input step; it fills the five
    /// floats of that stream's D_Scores entry.
    /// </summary>
    private CudaKernel              CalcScoreKernel;

    /// <summary>
    /// Set by SetDevice, or to -1 by GPUCheck when no device is found or the query throws; read
    /// only when GPUEvaluate creates the context.
    /// </summary>
    private int DeviceID;
    /// <summary>
    /// Count of CudaStreams and of entries in every per-stream buffer list; surfaces are dealt to
    /// the streams in turn.
    /// </summary>
    private int StreamsCount;
    /// <summary>
    /// Sizes the result buffers and the GO_ offsets, while the launch loops count
    /// MnesicSurface.MyInput.GetTotalSteps() instead.
    /// </summary>
    private int StepsCount;
    /// <summary>
    /// Passed unchanged as an int argument to the CalcScore kernel.
    /// </summary>
    private int ScoreFunction;
    private float[] ScoreParams;
    private int DebugLog;

    //Surface Containing section
    private MnesicSurface[] Population;
    /// <summary>
    /// Cells per axis: X by Y is the thread block of each step kernel, and Z is the number of slice
    /// launches per step.
    /// </summary>
    private Vector3Short Granularity;

    //This section contains the configurations for the debuglog results. 
    //This defines the size of the list of floats that are sent back to the Host-side in larger quantities only if the DebugLog is set to Advanced
    //SizingSpecs
    private int DebugMemorySize = 100000;
    //MallocLayout
    private int GO_NeurActivOffset; //+= StepCount * Granularity.X * Granularity.Y * Granularity.Z;
    /// <summary>
    /// With StepsCount 10 and a 4x4x2 grid (32 cells): activations start at 0, consumption at 320,
    /// electric energy at 330 and magnetic energy at 340.
    /// </summary>
    private int GO_ConsumedOffset; // += StepCount;
    private int GO_TotEEOffset; // += StepCount;
    private int GO_TotMEOffset; // += StepCount;
    /// <summary>
    /// Base index into H_DebugMemory of the 12-float per-cell records that DebugLogActications
    /// prints; GPUEvaluate sets it to 0.
    /// </summary>
    private int GO_DetailedActivations;

    //Host Memory ||Device appropriate sections of CPU memory || Pinned memory would probably be better
    private List<byte[]>        H_SurfaceDescription; // The order is X - Y - Z - Elements - Types  so inside the C++ code the arrangement is Surface_Description[(int z*Granularity.X*Granularity.Y + y*Granularity.X + x)*16+elementindex]
    private List<byte[]>        H_ConnectivityMatrix; // 3x X x Y x Z  and the inside is arranged as XMatrix[ Z*X*Y + y*X + x], - then YMatrix same structure then ZMatrix
    //Device Memory ||
    private List<CudaDeviceVariable<byte>> D_SurfaceDescription;
    private List<CudaDeviceVariable<byte>> D_ConnectivityMatrix;
    /// <summary>
    /// Floats sized StepsCount*(3+X*Y*Z), laid out by the GO_ offsets; zeroed for each surface and
    /// read back by DebugLogResults.
    /// </summary>
    private List<CudaDeviceVariable<float>> D_SurfaceResult;
    /// <summary>
    /// Byte buffer of StepsCount*3*X*Y*Z entries, zeroed before each surface; its counterpart
    /// D_ListOfSourcesSize holds one int per step.
    /// </summary>
    private List<CudaDeviceVariable<byte>> D_ListOfSources;
    private List<CudaDeviceVariable<int>> D_ListOfSourcesSize;
    /// <summary>
    /// Five floats per stream in the order GetSurfaceResults reads them: score, total energy,
    /// consumption, average distance and source count.
    /// </summary>
    private List<CudaDeviceVariable<float>> D_Scores;
    /// <summary>
    /// Ten ints are allocated; Mallocs fills the first nine.
    /// </summary>
    private CudaDeviceVariable<int>         D_Globals;
    private CudaDeviceVariable<float>       D_ScoreParams;
    /// <summary>
    /// A single buffer shared by every stream and passed to every kernel launch.
    /// </summary>
    private CudaDeviceVariable<float>       D_DebugMemory;

    /// <summary>
    /// Replaced with a new array on each GetDebugMemBack call; the DebugLog formatting methods read
    /// from it.
    /// </summary>
    private float[] H_DebugMemory;
    private float[] H_SurfaceResult;

    /// <summary>
    /// One stream per stream index, created in PrepareStreamsIndexes and disposed in Dispose.
    /// </summary>
    private List<CudaStream>                CudaStreams;
    /// <summary>
    /// For each stream, the population indexes in launch order: entry j is the j-th surface that
    /// stream evaluates.
    /// </summary>
    private List<int>[] SurfToStreamIndexes;
    /// <summary>
    /// Length of the longest queue, which is always stream 0's; it bounds the outer loop of
    /// LaunchStreamsPrioritized.
    /// </summary>
    private int MaxSurfacesInAStream;

    //Hardware
    public List<CudaDeviceProperties> GPUDevicesProperties;

    /// <summary>
    /// The resource name must match the manifest name of the embedded PTX. If it is not found the
    /// constructor throws, so no instance exists without a kernel stream; the catch rethrows the
    /// exception as it is.
    /// </summary>
    public CudaUtilities()
    {
        try
        {
            //Opens the precompiled kernel PTX assembly which contains all the device side code
            string FullRelativePath = @"MnesicSurfaceContainer.Kernel.ptx";            
            KernelsStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(FullRelativePath);
            if (null == KernelsStream)
            {
                throw new System.Exception("Problem while loading MnesicSurfaceContainer.Kernel.ptx.");
            }
        }
        catch (System.Exception)
        {
            throw;
        }
    }

    //Setup functions

    public void SetDevice(int NewDeviceID)
    {
        // Nothing checks the value here; it should be an index among the devices that GPUCheck
        // lists, and it is used the next time GPUEvaluate builds a context.
        DeviceID = NewDeviceID;
    }
    /// <summary>
    /// Driver errors are caught and turned into an empty property list with DeviceID -1, so the
    /// caller sees "no device" rather than an exception. When devices exist, DeviceID keeps its
    /// earlier value.
    /// </summary>
    public void GPUCheck() // returns list of device iDs and structs describing device properties
    {
        try
        {
            int DeviceCount = ManagedCuda.CudaContext.GetDeviceCount();
            GPUDevicesProperties = new List<CudaDeviceProperties>();

            for (int i = 0; i < DeviceCount; i++)
            {
                GPUDevicesProperties.Add(CudaContext.GetDeviceInfo(i));
            }

            // With zero devices the loop adds nothing and DeviceID becomes -1.
            if (DeviceCount == 0)
            {
                this.DeviceID = -1;
            }
        }
        catch
        {
            GPUDevicesProperties = new List<CudaDeviceProperties>();
            this.DeviceID = -1;
        }
    }


    //----------------GPU EVALUATION---------------------------------------
    public void GPUEvaluate(MnesicSurface[] iPopulation, Vector3Short iGranularity, int iStepsCount,int iStreamsCount,int iScoreFunction, float[] iScoreParams, int iDebugLog)
    {
       
        // Scores land in the objects of iPopulation through GetSurfaceResults, so after this
        // method returns the caller reads them from the same array.
        StreamsCount = iStreamsCount;
        this.Population = iPopulation;
        this.Granularity = iGranularity;
        this.StepsCount = iStepsCount;
        this.ScoreFunction = iScoreFunction;
        this.ScoreParams = iScoreParams;
        this.DebugLog = iDebugLog;
        //Defining constants for certain memory locations inside the DeviceResult memory section. 
        this.GO_NeurActivOffset = 0;
        // Each block follows the previous one: activations take StepsCount*X*Y*Z floats, and
        // consumption, electric energy and magnetic energy take StepsCount floats each.
        this.GO_ConsumedOffset = this.GO_NeurActivOffset + this.StepsCount * this.Granularity.X * this.Granularity.Y * this.Granularity.Z;
        this.GO_TotEEOffset = this.GO_ConsumedOffset + this.StepsCount;
        this.GO_TotMEOffset = this.GO_TotEEOffset + this.StepsCount;
        this.GO_DetailedActivations  = 0;

        this.MyCudaContext = new CudaContext(this.DeviceID); // Creates the CUDA context / Process at the predefined DeviceID - Select appropriate device through CudaUtilities.SetDevice

        //Device Side kernel function repository
        //Gets the kernel/function descriptions of the kernel/functions that are to be ran on the GPU
        this.DoOneStepKernel = MyCudaContext.LoadKernelPTX(this.KernelsStream, "DoOneStep");
        this.DoOneHalfStepKernel = MyCudaContext.LoadKernelPTX(this.KernelsStream, "DoOneHalfStep");
        this.DoSecondHalfStepKernel = MyCudaContext.LoadKernelPTX(this.KernelsStream, "DoSecondHalfStep");
        this.CalcScoreKernel = MyCudaContext.LoadKernelPTX(this.KernelsStream, "CalcScore");

        // It also creates the CudaStreams that LaunchStreams and Dispose rely on.
        PrepareStreamsIndexes(); //Extremely usefull splits the Population into N streams's worth, and aranges it so the execution is prioritized per step/structure

        // Runs after the kernels are loaded, because it writes the MyInput constant into each
        // kernel's module.
        Mallocs();

        this.MyCudaContext.Synchronize(); //Probably parhaps unnecessary

        //Operations.
        this.LaunchStreams();
        this.MyCudaContext.Synchronize(); //just to make sure that all has gone through
        this.Dispose(); //Disposes the Gpu memory mallocs and the Cudacontext so the next instance can start
    }
    /// <summary>
    /// Evaluates stream 0's queue, then stream 1's, and so on. GetDebugMemBack synchronizes the
    /// whole context after each step, and each surface ends with a stream synchronize, so the
    /// streams run one after another rather than side by side.
    /// </summary>
    private void LaunchStreams()
    {
        // A single block of X by Y threads, so X*Y must fit the device's threads-per-block limit;
        // for example 16x16 gives 256 threads.
        this.DoOneStepKernel.BlockDimensions      = new dim3(this.Granularity.X, this.Granularity.Y);
        this.DoOneStepKernel.GridDimensions       = new dim3(1);
        this.DoOneHalfStepKernel.BlockDimensions  = new dim3(this.Granularity.X, this.Granularity.Y);
        this.DoOneHalfStepKernel.GridDimensions   = new dim3(1);
        this.DoSecondHalfStepKernel.BlockDimensions = new dim3(this.Granularity.X, this.Granularity.Y);
        this.DoSecondHalfStepKernel.GridDimensions  = new dim3(1);
        // One thread per input step, which is also limited by the threads-per-block limit.
        this.CalcScoreKernel.BlockDimensions      = new dim3(MnesicSurface.MyInput.GetTotalSteps());
        this.CalcScoreKernel.GridDimensions       = new dim3(1);

        for (int i = 0; i < this.StreamsCount; i++) // Per Stream Population Evaluation
        {
            for (int j = 0; j < this.SurfToStreamIndexes[i].Count; j++) // Per Member of Stream Evaluation
            {
                int actualindex = this.SurfToStreamIndexes[i][j];
                // Writes surface actualindex into stream i's staging arrays, replacing the
                // previous surface's data.
                PrepareSurfaceData(i, actualindex);
                //Performing the Upload.
                this.D_SurfaceDescription[i].AsyncCopyToDevice(this.H_SurfaceDescription[i], this.CudaStreams[i].Stream);
                this.D_ConnectivityMatrix[i].AsyncCopyToDevice(this.H_ConnectivityMatrix[i], this.CudaStreams[i].Stream);
                // The kernels add into these buffers, so each surface starts from zero rather than
                // from the previous surface's values.
                this.D_SurfaceResult[i].MemsetAsync(0, this.CudaStreams[i].Stream);
                this.D_ListOfSources[i].MemsetAsync(0, this.CudaStreams[i].Stream);
                this.D_ListOfSourcesSize[i].MemsetAsync(0, this.CudaStreams[i].Stream);
                this.D_Scores[i].MemsetAsync(0, this.CudaStreams[i].Stream);

                // Launches on one stream run in the order they are issued, so every slice's first
                // half-step finishes before any slice's second half-step starts, and step k
                // finishes before step k+1.
                for (int k = 0; k < MnesicSurface.MyInput.GetTotalSteps(); k++) //Per Step of execution
                {
                    //Tick Odd
                    for (int z = 0; z < this.Granularity.Z; z++) //Per Tick of execution (X-Y Plane rendering)
                    {
                        this.DoOneHalfStepKernel.RunAsync(this.CudaStreams[i].Stream, new object[] { this.D_Globals.DevicePointer, k, z, this.D_SurfaceDescription[i].DevicePointer, this.D_ConnectivityMatrix[i].DevicePointer, this.D_SurfaceResult[i].DevicePointer, this.D_ListOfSources[i].DevicePointer, this.D_ListOfSourcesSize[i].DevicePointer, this.D_DebugMemory.DevicePointer });
                    }
                    //Tick Even
                    for (int z = 0; z < this.Granularity.Z; z++) //Per Tick of execution (X-Y Plane rendering)
                    {
                        this.DoSecondHalfStepKernel.RunAsync(this.CudaStreams[i].Stream, new object[] { this.D_Globals.DevicePointer, k, z, this.D_SurfaceDescription[i].DevicePointer, this.D_SurfaceResult[i].DevicePointer, this.D_ListOfSources[i].DevicePointer, this.D_ListOfSourcesSize[i].DevicePointer, this.D_DebugMemory.DevicePointer });
                    }
                    // Waits for the whole context and copies the entire debug buffer to the host
                    // after each step.
                    GetDebugMemBack();

                }//LoadResultsCopy
                this.CalcScoreKernel.RunAsync(this.CudaStreams[i].Stream, new object[] { this.D_Globals.DevicePointer, this.D_SurfaceResult[i].DevicePointer, this.D_ListOfSources[i].DevicePointer, this.D_ListOfSourcesSize[i].DevicePointer, this.ScoreFunction, D_ScoreParams.DevicePointer, this.D_Scores[i].DevicePointer, this.D_DebugMemory.DevicePointer });
                // Ensures the score kernel has finished and D_Scores holds final values before
                // they are copied.
                this.CudaStreams[i].Synchronize();
                // Receives the queue position j, not the population index; GetSurfaceResults maps
                // it back through SurfToStreamIndexes.
                GetSurfaceResults(i, j);
                GetDebugMemBack();

            }
        }
    }
    /// <summary>
    /// Interleaves the streams: for each queue position i, the step counter s moves forward, and at
    /// each s every stream gets its next piece of work. With TotalSteps 5, s runs from 0 to 6: s 0
    /// uploads and zeroes, s 1 to 3 and 5 to 6 launch DoOneStep over all Z slices, and s 4 scores
    /// and collects.
    /// </summary>
    private void LaunchStreamsPrioritized()
    {
        this.DoOneStepKernel.BlockDimensions = new dim3(this.Granularity.X, this.Granularity.Y);
        this.DoOneStepKernel.GridDimensions = new dim3(1);
        this.CalcScoreKernel.BlockDimensions = new dim3(MnesicSurface.MyInput.GetTotalSteps());
        this.CalcScoreKernel.GridDimensions = new dim3(1);

        for (int i = 0; i < this.MaxSurfacesInAStream; i++) // Per Stream currently worked on SurfaceMember Execution
        {
            for (int s = 0; s < MnesicSurface.MyInput.GetTotalSteps() + 2; s++) // This + 2 // Per evaluation of the whole Sim-time (additional steps so kernels can retrieve results actions.
            {
                for (int j = 0; j < this.StreamsCount; j++) // Per Stream - Number of concurrent streams
                {
                    // Streams whose queues are shorter skip the positions beyond their own count.
                    if (i < this.SurfToStreamIndexes[j].Count) // When there is a valid structure to eval in a given stream (this is important so any non launched structures don't accumulate invalids as results)
                    {
                        // Prepare Surface for Execution - Memsets - Polupation of Hsurface and HConnectivity - Run Upload
                        if (s == 0)
                        {
                            int actualindex = this.SurfToStreamIndexes[j][i];
                            PrepareSurfaceData(j, actualindex);
                            //Performing the Upload.
                            this.D_SurfaceDescription[j].AsyncCopyToDevice(this.H_SurfaceDescription[j], this.CudaStreams[j].Stream);
                            this.D_ConnectivityMatrix[j].AsyncCopyToDevice(this.H_ConnectivityMatrix[j], this.CudaStreams[j].Stream);
                            this.D_SurfaceResult[j].MemsetAsync(0, this.CudaStreams[j].Stream);
                            this.D_ListOfSources[j].MemsetAsync(0, this.CudaStreams[j].Stream);
                            this.D_ListOfSourcesSize[j].MemsetAsync(0, this.CudaStreams[j].Stream);
                            this.D_Scores[j].MemsetAsync(0, this.CudaStreams[j].Stream);
                        } // Launch Time Bounded Evaluation (concurrent use of GPU)
                        else if (s == MnesicSurface.MyInput.GetTotalSteps() - 1)
                        {
                            //Trigger the Collection - StreamSynchronized Collect Results for a given surface from shared memories
                            this.CalcScoreKernel.RunAsync(this.CudaStreams[j].Stream, new object[] { this.D_Globals.DevicePointer, this.D_SurfaceResult[j].DevicePointer, this.D_ListOfSources[j].DevicePointer, this.D_ListOfSourcesSize[j].DevicePointer, this.ScoreFunction, this.D_ScoreParams.DevicePointer, this.D_Scores[j].DevicePointer, this.D_DebugMemory.DevicePointer });
                            this.CudaStreams[j].Synchronize();
                            GetSurfaceResults(j, i);
                            GetDebugMemBack();
                        }
                        else
                        {
                            for (int k = 0; k < this.Granularity.Z; k++)
                            {
                                // Here the step index passed to the kernel is s itself.
                                this.DoOneStepKernel.RunAsync(this.CudaStreams[j].Stream, new object[] { this.D_Globals.DevicePointer, s, k, this.D_SurfaceDescription[j].DevicePointer, this.D_ConnectivityMatrix[j].DevicePointer, this.D_SurfaceResult[j].DevicePointer, this.D_ListOfSources[j].DevicePointer, this.D_ListOfSourcesSize[j].DevicePointer, this.D_DebugMemory.DevicePointer });
                            }
                            GetDebugMemBack();
                        }
                    }
                }
            }
        }

        //Disposes of the Resources - we should leave it to the caller to Invoke the running GPU instances
    }

    /// <summary>
    /// Sizes are element counts for each typed buffer. With a 4x4x2 grid and StepsCount 10: 512
    /// description bytes, 96 connectivity bytes, 960 source bytes and 350 result floats per stream.
    /// </summary>
    private void Mallocs()
    {
        int bytessurfacedesc = 16 * this.Granularity.X * this.Granularity.Y * this.Granularity.Z; // SurfaceDescription order is XYZ [ElementIndex (0..15)]
        int bytescoreparams = 5; // 0.  Score, 1.  Total energy, 2.  Consumption, 3 Average distance for the sources, 4 Source count
        // Three bytes per cell per step; this sizes D_ListOfSources.
        int bytessurfaceresults = this.StepsCount * 3 * this.Granularity.X * this.Granularity.Y * this.Granularity.Z;
        int bytesoflist = this.StepsCount * (3 + this.Granularity.X * this.Granularity.Y * this.Granularity.Z); //First 3 blocks describes Energy Consumed , Full EE , Full ME 'so total Energy' then a X*Y*Z Blocks with the activations
        // One byte per cell for each of the X, Y and Z planes.
        int bytesconnectivity = 3 * this.Granularity.X * this.Granularity.Y * this.Granularity.Z;
        int globalparams =10;
        // This value is not used in the rest of this method.
        int myinputcount = MnesicSurface.MyInput.GetFramesCount();

        byte[] Cudableinputs =  MnesicSurface.MyInput.ToByteStream();

        this.D_SurfaceDescription   = new List<CudaDeviceVariable<byte>>();
        this.D_ConnectivityMatrix   = new List<CudaDeviceVariable<byte>>();
       

        this.H_SurfaceDescription   = new List<byte[]>();
        this.H_ConnectivityMatrix   = new List<byte[]>();

        this.D_SurfaceResult        = new List<CudaDeviceVariable<float>>();
        this.D_ListOfSources        = new List<CudaDeviceVariable<byte>>();
        this.D_ListOfSourcesSize    = new List<CudaDeviceVariable<int>>();

        this.D_Scores               = new List<CudaDeviceVariable<float>>();

        this.D_Globals              = new CudaDeviceVariable<int>(globalparams);
        // Four floats, copied once per evaluation and shared by every stream.
        this.D_ScoreParams          = new CudaDeviceVariable<float>(4);
        this.D_DebugMemory          = new CudaDeviceVariable<float>(this.DebugMemorySize);

        this.D_ScoreParams.CopyToDevice(this.ScoreParams);


        // One full buffer set per stream, matching the stream indexes in SurfToStreamIndexes.
        for (int i = 0; i < this.StreamsCount ; i++ )
        {
            this.D_SurfaceDescription.Add(new CudaDeviceVariable<byte>(bytessurfacedesc));
            this.D_ConnectivityMatrix.Add(new CudaDeviceVariable<byte>(bytesconnectivity));

            this.H_SurfaceDescription.Add(new byte[bytessurfacedesc]);
            this.H_ConnectivityMatrix.Add(new byte[bytesconnectivity]);

            this.D_SurfaceResult.Add( new CudaDeviceVariable<float>(bytesoflist));
            this.D_ListOfSources.Add(new CudaDeviceVariable<byte>(bytessurfaceresults));
            this.D_ListOfSourcesSize.Add(new CudaDeviceVariable<int>(this.StepsCount));

            this.D_Scores.Add(new CudaDeviceVariable<float>(bytescoreparams));
        }

        // Layout: [0] total input steps, [1] steps per frame, [2..4] grid X, Y and Z, [5..8] start
        // of the activation, consumption, electric and magnetic energy blocks. These are the GO_
        // offsets computed from total steps rather than StepsCount. For 5 steps and 32 cells that
        // gives 0, 160, 165 and 170.
        int[] GlobalParamsArgs = new int[9];
        GlobalParamsArgs[0] = MnesicSurface.MyInput.GetTotalSteps();
        GlobalParamsArgs[1] = MnesicSurface.MyInput.GetStepsPerFrame();
        GlobalParamsArgs[2] = this.Granularity.X;
        GlobalParamsArgs[3] = this.Granularity.Y;
        GlobalParamsArgs[4] = this.Granularity.Z;
        GlobalParamsArgs[5] = 0;
        GlobalParamsArgs[6] = GlobalParamsArgs[5] + GlobalParamsArgs[0] * GlobalParamsArgs[2] * GlobalParamsArgs[3] * GlobalParamsArgs[4];
        GlobalParamsArgs[7] = GlobalParamsArgs[6] + GlobalParamsArgs[0];
        GlobalParamsArgs[8] = GlobalParamsArgs[7] + GlobalParamsArgs[0];
        this.D_Globals.CopyToDevice(GlobalParamsArgs);
        // The input frames go into the constant memory named "MyInput". Each kernel was loaded as
        // its own module with its own copy of the constant, so every one of them gets the frames.
        this.DoOneStepKernel.SetConstantVariable<byte>("MyInput", Cudableinputs);
        this.DoOneHalfStepKernel.SetConstantVariable<byte>("MyInput", Cudableinputs);
        this.DoSecondHalfStepKernel.SetConstantVariable<byte>("MyInput", Cudableinputs);
        this.CalcScoreKernel.SetConstantVariable<byte>("MyInput", Cudableinputs);
        // Waits until the constants and globals are on the device before any launch.
        this.MyCudaContext.Synchronize();
    }
    /// <summary>
    /// Packs one surface into stream iStreamID's staging arrays. A cell's record starts at (z*X*Y +
    /// y*X + x)*16, and its connectivity bytes sit at the same cell index in each of three planes
    /// of X*Y*Z bytes. In a 4x4x2 grid, cell (1,2,1) has index 25: its record starts at 400, and
    /// its X, Y and Z connectivity bytes are at 25, 57 and 89.
    /// </summary>
    private void PrepareSurfaceData(int iStreamID, int IndexInPopulation)
    {
        int SurfaceCount = this.Granularity.X * this.Granularity.Y * this.Granularity.Z;
        int ElementIndex = 0;
        for (int i = 0; i < this.Granularity.X; i++)
        {
            for (int j = 0; j < this.Granularity.Y; j++)
            {
                for (int k = 0; k < this.Granularity.Z; k++)
                {
                    ElementIndex = (k * this.Granularity.X * this.Granularity.Y + j * this.Granularity.X + i) * 16;
                    H_SurfaceDescription[iStreamID][ElementIndex + 0] = (byte)this.Population[IndexInPopulation].MyDescription.Neurons[i, j, k].ActivationFunction;
                    H_SurfaceDescription[iStreamID][ElementIndex + 1] = this.Population[IndexInPopulation].MyDescription.Neurons[i, j, k].ActivationEndurance;
                    H_SurfaceDescription[iStreamID][ElementIndex + 2] = this.Population[IndexInPopulation].MyDescription.Neurons[i, j, k].RefractoryPeriod;
                    H_SurfaceDescription[iStreamID][ElementIndex + 3] = this.Population[IndexInPopulation].MyDescription.Neurons[i, j, k].ActivationThreshold;
                    H_SurfaceDescription[iStreamID][ElementIndex + 4] = this.Population[IndexInPopulation].MyDescription.Neurons[i, j, k].CurrentDensityMagnitude;
                    // Phi and Theta are each split low byte first; a Phi of 0x1234 gives byte 5 =
                    // 0x34 and byte 6 = 0x12.
                    H_SurfaceDescription[iStreamID][ElementIndex + 5] = (byte)(this.Population[IndexInPopulation].MyDescription.Neurons[i, j, k].CurrDensityDirection.Phi & 0xFF);
                    H_SurfaceDescription[iStreamID][ElementIndex + 6] = (byte)((this.Population[IndexInPopulation].MyDescription.Neurons[i, j, k].CurrDensityDirection.Phi & 0xFF00) >> 8);
                    H_SurfaceDescription[iStreamID][ElementIndex + 7] = (byte)(this.Population[IndexInPopulation].MyDescription.Neurons[i, j, k].CurrDensityDirection.Theta & 0xFF);
                    H_SurfaceDescription[iStreamID][ElementIndex + 8] = (byte)((this.Population[IndexInPopulation].MyDescription.Neurons[i, j, k].CurrDensityDirection.Theta & 0xFF00) >> 8);

                    H_ConnectivityMatrix[iStreamID][i + j * this.Granularity.X + k * this.Granularity.X * this.Granularity.Y] = this.Population[IndexInPopulation].MyDescription.XConnectivityMatrix[i, j, k];
                    H_ConnectivityMatrix[iStreamID][SurfaceCount + i + j * this.Granularity.X + k * this.Granularity.X * this.Granularity.Y] = this.Population[IndexInPopulation].MyDescription.YConnectivityMatrix[i, j, k];
                    H_ConnectivityMatrix[iStreamID][2 * SurfaceCount + i + j * this.Granularity.X + k * this.Granularity.X * this.Granularity.Y] = this.Population[IndexInPopulation].MyDescription.ZConnectivityMatrix[i, j, k];
                }
            }
        }
    }
    /// <summary>
    /// Dereferences every buffer list and the stream list, so it only makes sense after Mallocs and
    /// PrepareStreamsIndexes have run; GPUEvaluate calls it at the end.
    /// </summary>
    public void Dispose()
    {
        this.D_Globals.Dispose();
        this.D_ScoreParams.Dispose();
        this.D_DebugMemory.Dispose();

        for (int i = 0; i < this.StreamsCount; i++)
        {
            this.D_SurfaceDescription[i].Dispose();
            this.D_ConnectivityMatrix[i].Dispose();
            this.D_SurfaceResult[i].Dispose();
            this.D_ListOfSources[i].Dispose();
            this.D_ListOfSourcesSize[i].Dispose();
            this.D_Scores[i].Dispose();
        }
        foreach (CudaStream Stream in this.CudaStreams)
            Stream.Dispose();
        // The context is disposed last, after every buffer and stream that belongs to it.
        this.MyCudaContext.Dispose();
    }
    /// <summary>
    /// Deals population indexes to the streams in turn until the last index is queued. With 7
    /// surfaces and 3 streams, stream 0 gets {0,3,6}, stream 1 gets {1,4} and stream 2 gets {2,5},
    /// and MaxSurfacesInAStream is 3. With 2 surfaces and 3 streams, stream 2 stays empty.
    /// </summary>
    private void PrepareStreamsIndexes() //This function takes every structure out of the population and puts them in a rational queue to execute in the various streams
    {
        this.SurfToStreamIndexes = new List<int>[StreamsCount];
        this.CudaStreams = new List<CudaStream>();

        for (int i = 0; i < StreamsCount; i++)
        {
            this.SurfToStreamIndexes[i] = new List<int>();
            this.CudaStreams.Add(new CudaStream());
        }

        int Index = 0;
        bool repetitionflag = false;
        this.MaxSurfacesInAStream = 0;
        do
        {
            // Incremented before stream 0 receives an entry, so it equals stream 0's queue length.
            this.MaxSurfacesInAStream++;
            for (int i = 0; i < StreamsCount; i++)
            {
                this.SurfToStreamIndexes[i].Add(Index);
                //check if around
                if (Index == this.Population.Length - 1)
                {
                    repetitionflag = true;
                    break;
                }

                Index++;
            }
        } while (!repetitionflag) ;
    }
    /// <summary>
    /// Copies the five score floats of stream StreamID into the surface at that queue position,
    /// then zeroes the per-step source counts with a blocking memset before the next surface uses
    /// the stream.
    /// </summary>
    private void GetSurfaceResults(int StreamID,int SurfaceInStreamIndex)
    {
        //Retrieve EE - Consumption - ME - Score
        int ActualIndex = this.SurfToStreamIndexes[StreamID][SurfaceInStreamIndex];

        float[] results = new float[5];
        // A blocking copy, so results holds the device values once it returns.
        D_Scores[StreamID].CopyToHost(results);
        this.Population[ActualIndex].Score = results[0];
        this.Population[ActualIndex].TotalEnergy = results[1];
        this.Population[ActualIndex].TotalConsumption = results[2];
        this.Population[ActualIndex].AverageDistance = results[3];
        this.Population[ActualIndex].TotalSourceCount = results[4];

        D_ListOfSourcesSize[StreamID].Memset(0);

        //Flush the tick's count in devicevariable
    }
    /// <summary>
    /// The context-wide Synchronize waits for every stream, so the copy sees all finished kernel
    /// writes. Each call allocates a new host array and discards the previous one.
    /// </summary>
    private void GetDebugMemBack()
    {
        this.MyCudaContext.Synchronize();
        H_DebugMemory = new float[this.DebugMemorySize];
        D_DebugMemory.CopyToHost(H_DebugMemory);
    }
    /// <summary>
    /// Calls to this method are compiled in only when the calling code defines DEBUG. It reads the
    /// scores and the full result buffer of one stream and appends a text dump to a file named
    /// after that surface.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    public void DebugLogResults(int StreamID, int SurfaceInStreamIndex)
    {
        int ActualIndex = this.SurfToStreamIndexes[StreamID][SurfaceInStreamIndex];
        // Same element count as D_SurfaceResult's allocation, so the copy fills the whole array.
        int HostSurfaceResultsCount = this.StepsCount * (3 + this.Granularity.X * this.Granularity.Y * this.Granularity.Z);
        //Retrieve EE - Consumption - ME - Score
        float[] scoresresults = new float[5];
        D_Scores[StreamID].CopyToHost(scoresresults);
        H_SurfaceResult = new float[HostSurfaceResultsCount];
        D_SurfaceResult[StreamID].CopyToHost(H_SurfaceResult);

        int EvalCount = this.Granularity.X * this.Granularity.Y * this.Granularity.Z;

        // For 32 cells, score 0.5 and hash 0x1A2B, the file is named "32_0.5000_1A2BCPP.txt".
        string components = (this.Granularity.X * this.Granularity.Y * this.Granularity.Z).ToString() + "_" + scoresresults[0].ToString("0.0000") + "_" + this.Population[ActualIndex].MyDescription.GetLongHashCode().ToString("X");
        // Uses a DebugLogs folder one level above the assembly's directory; AppendText creates the
        // file but not the folder.
        StreamWriter LogPuller = File.AppendText(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"/../DebugLogs/" + components + "CPP.txt");

        string logstring = "";

        for (int i = 0; i < this.StepsCount; i++)
        {
            logstring += "Activation Step " + i + "\n";
            for (int z = 0; z < this.Granularity.Z; z++)
            {
                logstring += "Z = " + z + "\n";
                for (int y = 0; y < this.Granularity.Y; y++)
                {
                    for (int x = 0; x < this.Granularity.X; x++)
                    {
                        // Activation of cell (x,y,z) at step i: offset + i*cells + x + y*X +
                        // z*X*Y, the same cell order the kernels receive.
                        logstring += H_SurfaceResult[GO_NeurActivOffset + i * EvalCount + x + y * this.Granularity.X + z * this.Granularity.X * this.Granularity.Y] + ", ";
                    }
                    logstring += "\n";
                }
            }
        }
        logstring += "Consumption \n";
        for (int i = 0; i < this.StepsCount; i++)
        {
            logstring += this.H_SurfaceResult[this.GO_ConsumedOffset + i] + ", ";
        }
        logstring += "\n";
        logstring += "Electric Energy \n";
        for (int i = 0; i < this.StepsCount; i++)
        {
            logstring += this.H_SurfaceResult[this.GO_TotEEOffset + i] + ", ";
        }
        logstring += "\n";
        logstring += "Magnetic Energy \n";
        for (int i = 0; i < this.StepsCount; i++)
        {
            logstring += this.H_SurfaceResult[this.GO_TotMEOffset + i] + ", ";
        }

        logstring += "\n";

        logstring += "CPP - Net talking About : " + components + " \n";
        logstring += "FINAL SCORES: " + scoresresults[0] + ", " + scoresresults[1] + ", " + scoresresults[2] + ", " + scoresresults[3] + ", " + scoresresults[4] + "\n";
        
        LogPuller.WriteLine(logstring);

        LogPuller.Close();
        LogPuller.Dispose();
    }

    /// <summary>
    /// Prints 12 floats per cell per step from the last copied debug buffer, prefixing the eighth
    /// with a label. In a 4x4x2 grid, step 1 and cell (1,0,0) use record (32+1)*12 = 396, that is
    /// elements 396 to 407.
    /// </summary>
    private string DebugLogActications()
    {
        string health = "";

        for (int step = 0; step < this.StepsCount; step++)
        {
            for (int x = 0; x < this.Granularity.X; x++)
            {
                for (int y = 0; y < this.Granularity.Y; y++)
                {
                    for (int z = 0; z < this.Granularity.Z; z++)
                    {
                        for (int e = 0; e < 12; e++)
                        {
                            health += ((e == 7) ? "ThreshPassed " : "") + this.H_DebugMemory[GO_DetailedActivations + ((step * this.Granularity.X * this.Granularity.Y * this.Granularity.Z + x + y * this.Granularity.X + z * this.Granularity.X * this.Granularity.Y) * 12) + e] + ", ";
                        }
                        health += "\n";
                    }

                }
            }
        }
        return health;
    }

    /// <summary>
    /// Reads per-step counts stored downward from index 500 (step s at 500-s), and per-cell values
    /// stored upward from 500 at 500 + s*cells + cell index.
    /// </summary>
    private string DebugLogExtra()
    {
        string health = "";
        int EvalCount = this.Granularity.X * this.Granularity.Y * this.Granularity.Z;
        for (int step = 0; step < this.StepsCount; step++)
        {
            health += "Step " + step + " Count :" + this.H_DebugMemory[500 - step] + "\n";
            for (int z = 0; z < this.Granularity.Z; z++)
            {
                health += "Z = " + z + "\n";
                for (int y = 0; y < this.Granularity.Y; y++)
                {
                    for (int x = 0; x < this.Granularity.X; x++)
                    {
                        health += this.H_DebugMemory[500 +(step * EvalCount) + x + y * this.Granularity.X + z * this.Granularity.X * this.Granularity.Y] + ", ";
                    }
                    health += "\n";
                }
            }
        }
        return health;
    }
    /// <summary>
    /// Each (step, cell) record holds 1+19*cells floats: a count followed by that many 19-float
    /// source entries, printed in groups of 6, 3, 4, 3 and 3. The counts come from H_DebugMemory,
    /// but the entries are read through D_DebugMemory's indexer, which fetches one element from the
    /// device per access.
    /// </summary>
    private string DebugLogCamps()
    {
        string health = "";
        //Campos contents.
        for (int step = 0; step < this.StepsCount; step++)
        {
            for (int x = 0; x < this.Granularity.X; x++)
            {
                for (int y = 0; y < this.Granularity.Y; y++)
                {
                    for (int z = 0; z < this.Granularity.Z; z++)
                    {
                        int EvalCount = this.Granularity.X * this.Granularity.Y * this.Granularity.Z;
                        int ActualIndex = x+(this.Granularity.X * y) + (this.Granularity.X * this.Granularity.Y * z);
                        // With 32 cells a record is 609 floats, so step 0, cell 1 starts at 609.
                        health += "Camps : " + x + "," + y + "," + z + " Count=" + this.H_DebugMemory[(step*EvalCount + ActualIndex)*(1+19*EvalCount)] + " : \n";
                        for (int sources = 0; sources < this.H_DebugMemory[(step * EvalCount + ActualIndex)*(1 + 19 * EvalCount)]; sources++)
                        {
                            health += this.D_DebugMemory[((step * EvalCount + ActualIndex)*(1 + 19 * EvalCount) + 1 + (sources * 19))] + " " +
                                      this.D_DebugMemory[((step * EvalCount + ActualIndex) * (1 + 19 * EvalCount) + 1 + (sources * 19)) + 1] + " " + 
                                      this.D_DebugMemory[((step * EvalCount + ActualIndex) * (1 + 19 * EvalCount) + 1 + (sources * 19)) + 2] + " " +
                                      this.D_DebugMemory[((step * EvalCount + ActualIndex) * (1 + 19 * EvalCount) + 1 + (sources * 19)) + 3] + " " +
                                      this.D_DebugMemory[((step * EvalCount + ActualIndex) * (1 + 19 * EvalCount) + 1 + (sources * 19)) + 4] + " " +
                                      this.D_DebugMemory[((step * EvalCount + ActualIndex) * (1 + 19 * EvalCount) + 1 + (sources * 19)) + 5] + ", " +
                                      this.D_DebugMemory[((step * EvalCount + ActualIndex) * (1 + 19 * EvalCount) + 1 + (sources * 19)) + 6] + " " +
                                      this.D_DebugMemory[((step * EvalCount + ActualIndex) * (1 + 19 * EvalCount) + 1 + (sources * 19)) + 7] + " " +
                                      this.D_DebugMemory[((step * EvalCount + ActualIndex) * (1 + 19 * EvalCount) + 1 + (sources * 19)) + 8] + ", " +
                                      this.D_DebugMemory[((step * EvalCount + ActualIndex) * (1 + 19 * EvalCount) + 1 + (sources * 19)) + 9] + " " +
                                      this.D_DebugMemory[((step * EvalCount + ActualIndex) * (1 + 19 * EvalCount) + 1 + (sources * 19)) + 10] + " " +
                                      this.D_DebugMemory[((step * EvalCount + ActualIndex) * (1 + 19 * EvalCount) + 1 + (sources * 19)) + 11] + " " +
                                      this.D_DebugMemory[((step * EvalCount + ActualIndex) * (1 + 19 * EvalCount) + 1 + (sources * 19)) + 12] + ", " +
                                      this.D_DebugMemory[((step * EvalCount + ActualIndex) * (1 + 19 * EvalCount) + 1 + (sources * 19)) + 13] + " " +
                                      this.D_DebugMemory[((step * EvalCount + ActualIndex) * (1 + 19 * EvalCount) + 1 + (sources * 19)) + 14] + " " +
                                      this.D_DebugMemory[((step * EvalCount + ActualIndex) * (1 + 19 * EvalCount) + 1 + (sources * 19)) + 15] + ", " +
                                      this.D_DebugMemory[((step * EvalCount + ActualIndex) * (1 + 19 * EvalCount) + 1 + (sources * 19)) + 16] + " " +
                                      this.D_DebugMemory[((step * EvalCount + ActualIndex) * (1 + 19 * EvalCount) + 1 + (sources * 19)) + 17] + " " +
                                      this.D_DebugMemory[((step * EvalCount + ActualIndex) * (1 + 19 * EvalCount) + 1 + (sources * 19)) + 18] + "\n";

                        }
                        health += "\n";
                    }

                }
            }
        }
        return health;
    }


}


/// <summary>
/// Common parameters for every population operation. Each subclass passes its own OperationTypes
/// value to the base constructor, so MyOperationType always matches the subclass. MyRandom is a
/// public field, so unlike the get-only properties it can be replaced after construction.
/// </summary>
public class OperationData
{
    public OperationTypes MyOperationType { get; }
    public MnesicSurfaceResults MyResults { get; }
    public int MyScoreFunction { get; }
    public float[] ScoreParams { get; }
    public System.Random MyRandom;
    public bool CPU_N_GPU { get; }
    public int DebugLogVerbosity { get; }
    public OperationData(OperationTypes iMyOperationType, int iScoreFunction, float[] iScoreParams, bool iCPU_N_GPU, MnesicSurfaceResults iMyResults, System.Random iMyRandom,int iDebugLogVerbosity)
    {
        this.MyScoreFunction = iScoreFunction;
        this.ScoreParams = iScoreParams;
        this.MyOperationType = iMyOperationType;
        this.CPU_N_GPU = iCPU_N_GPU;
        this.MyResults = iMyResults;
        this.MyRandom = iMyRandom;
        this.DebugLogVerbosity = iDebugLogVerbosity;
    }
}
/// <summary>
/// A genesis operation needs nothing beyond the shared parameters.
/// </summary>
public class OperationGenesisData : OperationData //Just Constructor Values - no special actors 
{
    public OperationGenesisData(int iScoreFunction, float[] iScoreParams, bool iCPU_N_GPU, MnesicSurfaceResults iMyResults, System.Random iMyRandom, int iDebugLogVerbosity) :
        base(OperationTypes.Genesis, iScoreFunction, iScoreParams, iCPU_N_GPU, iMyResults, iMyRandom,iDebugLogVerbosity)
    {
    }
}
/// <summary>
/// Holds the single surface that a clone is made from.
/// </summary>
public class OperationCloneData : OperationData //A MnesicSurface Object as an altering entity - the child will bea replica of the parent
{
    public MnesicSurface Parent { get; }

    public OperationCloneData(int iScoreFunction, float[] iScoreParams, MnesicSurface iParent, bool iCPU_N_GPU, MnesicSurfaceResults iMyResults, System.Random iMyRandom, int iDebugLogVerbosity) :
        base(OperationTypes.Clone, iScoreFunction, iScoreParams, iCPU_N_GPU, iMyResults, iMyRandom, iDebugLogVerbosity)
    {
        this.Parent = iParent;
    }
}
/// <summary>
/// Holds the surface to mutate together with the Strength value supplied for the mutation.
/// </summary>
public class OperationMutateData : OperationData //A MnesicSurface Object as an altering entity and a mutative intensity
{
    public MnesicSurface Parent { get; }
    public float Strength { get; }
    public OperationMutateData(int iScoreFunction, float[] iScoreParams, MnesicSurface iParent,float iStrength, bool iCPU_N_GPU, MnesicSurfaceResults iMyResults, System.Random iMyRandom, int iDebugLogVerbosity) :
        base(OperationTypes.Mutate, iScoreFunction, iScoreParams, iCPU_N_GPU, iMyResults, iMyRandom, iDebugLogVerbosity)
    {
        this.Parent = iParent;
        this.Strength = iStrength;
    }
}
/// <summary>
/// Holds the two surfaces that a crossover combines.
/// </summary>
public class OperationCrossOverData : OperationData //Two Parents MnesicSurfaces
{
    public MnesicSurface Parent1 { get; }
    public MnesicSurface Parent2 { get; }
    public OperationCrossOverData(int iScoreFunction, float[] iScoreParams, MnesicSurface iParent1, MnesicSurface iParent2, bool iCPU_N_GPU, MnesicSurfaceResults iMyResults, System.Random iMyRandom, int iDebugLogVerbosity) :
        base(OperationTypes.CrossOver, iScoreFunction, iScoreParams, iCPU_N_GPU, iMyResults, iMyRandom, iDebugLogVerbosity)
    {
        this.Parent1 = iParent1;
        this.Parent2 = iParent2;
    }
}
}
