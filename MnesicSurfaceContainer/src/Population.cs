/*
 * Runs a generational search over MnesicSurface objects, using two buffers of equal length:
 * CurrentPopulation, the generation callers read, and NextPopulation, the generation being built.
 * Each public Reset or Step method stores its parameters, sets the static Flags.Running and queues
 * one worker on the thread pool, then returns at once. The worker gets one job list per thread
 * from CutIntoThreads and runs each list in LaunchSetOfSurfaces. It then blocks in
 * WaitForAllThreadsToFinish, optionally scores NextPopulation on the GPU, swaps the buffers in
 * ShiftBuffers and usually sorts. Completion is signalled through static lockers in Flags, which
 * all Population instances share.
 */
using ManagedCuda;
using ManagedCuda.BasicTypes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace MnesicSurfaceContainer
{
    public class Population
    {
        /// <summary>
        /// After ResetPopulations and after every step, this array is sorted with
        /// MnesicSurface.ScoreIComparerClass. After ResetPopulationsFromExample it is left
        /// unsorted.
        /// </summary>
        public MnesicSurface[] CurrentPopulation;
        /// <summary>
        /// Slot i is written only by the job whose SurfaceIndex is i, so parallel jobs never touch
        /// the same slot.
        /// </summary>
        private MnesicSurface[] NextPopulation;
        /// <summary>
        /// Per-instance counters and messages; the static members of Flags are shared by every
        /// Population.
        /// </summary>
        public Flags MyFlags = new Flags();
        public Action<string> LogOut;
        private int DebugLogVerbosity;
        private Vector3Short MyGranularity;
        private int AngleDistributionBins;
        private ActivationFunctions ActivationFunction;
        private int MaxActivationEndurance;
        private int MinRefractoryPeriod;
        private int MaxRefractoryPeriod;
        private float ActivationThreshold;
        private float CurrentDensityMagnitude;
        /// <summary>
        /// The defaults satisfy the split rule that ResetPopulations enforces: 10 = 2 crossover + 3
        /// mutate + 3 copy + 2 new.
        /// </summary>
        public int TotThreads = 8;
        public int GPUStreams = 1;
        private int TotPopulation = 10;
        private int CrossOverPop = 2;
        private int MutatePop = 3;
        private int CopyPop = 3;
        private int NewPop = 2;
        private float MutateStrength = 0.1f;
        private int ScoreFunction;
        private float[] ScoreParams;
        /// <summary>
        /// When false, the CPU jobs are followed by one GPUEvaluate pass over NextPopulation. The
        /// flag is also passed into every operation data.
        /// </summary>
        private bool CPU_N_GPU;
        /// <summary>
        /// Used only by ResetBuffers, which sizes the results as StepsPerFrame times the input
        /// frame count.
        /// </summary>
        private int StepsPerFrame;
        private Stopwatch MyStopwatch = new Stopwatch();
        private CudaUtilities MyCudaUtilities;

        public Population(CudaUtilities iMyCudaUtilities)
        {
            this.MyCudaUtilities = iMyCudaUtilities;
        }

        public void SetGranularity(Vector3Short NewGranularity)
        {
            this.MyGranularity = NewGranularity;
        }

        public void SetNeuronDefaults(int iAngleDistributionBins, ActivationFunctions iActivationFunction, int iMaxActivationEndurance, int iMinRefractoryPeriod, int iMaxRefractoryPeriod, float iActivationThreshold, float iCurrentDensityMagnitude)
        {
            this.AngleDistributionBins = iAngleDistributionBins;
            this.ActivationFunction = iActivationFunction;
            this.MaxActivationEndurance = iMaxActivationEndurance;
            this.MinRefractoryPeriod = iMinRefractoryPeriod;
            this.MaxRefractoryPeriod = iMaxRefractoryPeriod;
            this.ActivationThreshold = iActivationThreshold;
            this.CurrentDensityMagnitude = iCurrentDensityMagnitude;
            // Before the first Reset the buffers are still null, so the values are only stored;
            // ResetBuffers applies them to the new surfaces.
            if (this.CurrentPopulation == null)
                return;
            // Pushes the new defaults into both buffers so that surfaces built later inherit them.
            for (int index = 0; index < this.TotPopulation; ++index)
            {
                this.CurrentPopulation[index].SetNeuronDefaults(this.AngleDistributionBins, this.ActivationFunction, this.MaxActivationEndurance, iMinRefractoryPeriod, this.MaxRefractoryPeriod, this.ActivationThreshold, this.CurrentDensityMagnitude);
                this.NextPopulation[index].SetNeuronDefaults(this.AngleDistributionBins, this.ActivationFunction, this.MaxActivationEndurance, iMinRefractoryPeriod, this.MaxRefractoryPeriod, this.ActivationThreshold, this.CurrentDensityMagnitude);
            }
        }

        public void SetStepsPerFrame(int NewStepsPerFrame)
        {
            this.StepsPerFrame = NewStepsPerFrame;
        }

        /// <summary>
        /// Scans the whole array rather than trusting the sort order. An empty array yields
        /// float.MinValue, and calling this before any Reset throws because the array is null.
        /// </summary>
        public float GetHighScore()
        {
            float highScore = float.MinValue;
            for (int index = 0; index < this.CurrentPopulation.Length; ++index)
            {
                if (highScore < this.CurrentPopulation[index].Score)
                    highScore = this.CurrentPopulation[index].Score;
            }
            return highScore;
        }

        /// <summary>
        /// Returns straight after queuing the work. Callers wait on WholeProcessLocker or
        /// OneGenLocker, or poll Flags.Running, to learn when the work is done. Running is cleared
        /// before the pulses, so a caller that waits on the locker only while Running is true
        /// misses no pulse.
        /// </summary>
        public void ResetPopulations(int iTotPopulation, int iCrossOverPop, int iMutatePop, int iCopyPop, int iNewPop, float iMutateStrength, int iThreads, int iStreams, int iScoreFunction, float[] iScoreParams, bool iCPU_N_GPU, int iDebugLogVerbosity = 0)
        {
            // The four counts must add up exactly. For example, 10 = 2 + 3 + 3 + 2 is accepted,
            // while 10 against 2 + 3 + 3 + 1 throws before any state changes. The other entry
            // points do not perform this check.
            if (iTotPopulation != iCrossOverPop + iMutatePop + iCopyPop + iNewPop)
                throw new Exception("Inconsistent passed populations.");
            Flags.Running = true;
            this.MyFlags.GenerationCount = 0;
            this.TotPopulation = iTotPopulation;
            this.CrossOverPop = iCrossOverPop;
            this.MutatePop = iMutatePop;
            this.CopyPop = iCopyPop;
            this.NewPop = iNewPop;
            this.MutateStrength = iMutateStrength;
            this.TotThreads = iThreads;
            this.GPUStreams = iStreams;
            this.ScoreFunction = iScoreFunction;
            this.ScoreParams = iScoreParams;
            this.CPU_N_GPU = iCPU_N_GPU;
            this.DebugLogVerbosity = iDebugLogVerbosity;
            // Runs on the caller's thread, so CurrentPopulation already holds fresh, unscored
            // surfaces when this method returns, before the worker starts.
            this.ResetBuffers();
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.GenesisEverything), null);
        }

        /// <summary>
        /// The crossover, mutate and copy counts are not read here, because CutIntoThreads turns
        /// every slot into a clone of Example.
        /// </summary>
        public void ResetPopulationsFromExample(MnesicSurface Example, int iTotPopulation, int iThreads, int iStreams, int iScoreFunction, float[] iScoreParams, bool iCPU_N_GPU, int iDebugLogVerbosity = 0)
        {
            if (Example == null)
                throw new Exception("Will not use null surface for the population.");
            Flags.Running = true;
            this.MyFlags.GenerationCount = 0;
            this.TotPopulation = iTotPopulation;
            this.TotThreads = iThreads;
            this.GPUStreams = iStreams;
            this.ScoreFunction = iScoreFunction;
            this.ScoreParams = iScoreParams;
            this.CPU_N_GPU = iCPU_N_GPU;
            this.DebugLogVerbosity = iDebugLogVerbosity;
            this.ResetBuffers();
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.GenesisEverythingFromExample), Example);
        }

        /// <summary>
        /// Neither Step method resizes the buffers; only ResetBuffers allocates them. The
        /// population size passed here must therefore match the last Reset.
        /// </summary>
        public void StepOnce(int iTotPopulation, int iCrossOverPop, int iMutatePop, int iCopyPop, int iNewPop, float iMutateStrength, int iThreads, int iStreams, int iScoreFunction, float[] iScoreParams, bool iCPU_N_GPU, int iDebugLogVerbosity = 0)
        {
            Flags.Running = true;
            this.TotPopulation = iTotPopulation;
            this.CrossOverPop = iCrossOverPop;
            this.MutatePop = iMutatePop;
            this.CopyPop = iCopyPop;
            this.NewPop = iNewPop;
            this.MutateStrength = iMutateStrength;
            this.TotThreads = iThreads;
            this.GPUStreams = iStreams;
            this.ScoreFunction = iScoreFunction;
            this.ScoreParams = iScoreParams;
            this.CPU_N_GPU = iCPU_N_GPU;
            this.DebugLogVerbosity = iDebugLogVerbosity;
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.MixedStepOnce), null);
        }

        public void StepMany(int iTotPopulation, int iCrossOverPop, int iMutatePop, int iCopyPop, int iNewPop, float iMutateStrength, int TotGenerations, int iThreads, int iStreams, int iScoreFunction, float[] iScoreParams, bool iCPU_N_GPU, int iDebugLogVerbosity = 0)
        {
            // Only the parameter setting and queuing are guarded here; errors inside the queued
            // generations are caught in MixedStepMany.
            try
            {
                Flags.Running = true;
                this.TotPopulation = iTotPopulation;
                this.CrossOverPop = iCrossOverPop;
                this.MutatePop = iMutatePop;
                this.CopyPop = iCopyPop;
                this.NewPop = iNewPop;
                this.MutateStrength = iMutateStrength;
                this.TotThreads = iThreads;
                this.GPUStreams = iStreams;
                this.ScoreFunction = iScoreFunction;
                this.ScoreParams = iScoreParams;
                this.CPU_N_GPU = iCPU_N_GPU;
                this.DebugLogVerbosity = iDebugLogVerbosity;
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.MixedStepMany), TotGenerations);
            }
            catch (Exception ex)
            {
                this.MyFlags.Messages.Add("Message: " + ex.Message + "\n Trace: " + this.GetTrace(ex) + "\nLine : " + this.GetLine(ex));
                throw;
            }
        }

        private void GenesisEverything(object Data)
        {
            try
            {
                this.MyStopwatch.Reset();
                this.MyStopwatch.Start();
                // Messages from the previous run are dropped at the start of each worker.
                this.MyFlags.Messages = new List<string>();
                // Genesis without ForceCopy makes every slot a new random surface, whatever the
                // split counts are.
                List<ThreadsData>[] threadSets = this.CutIntoThreads(true, false, null);
                for (int index = 0; index < threadSets.Length; ++index)
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.LaunchSetOfSurfaces), threadSets[index]);
                // Blocks until every job list has reported. Only then can GPU scoring or the
                // buffer swap safely read NextPopulation.
                this.WaitForAllThreadsToFinish();
                if (!this.CPU_N_GPU)
                    this.MyCudaUtilities.GPUEvaluate(this.NextPopulation, this.MyGranularity, MnesicSurface.MyInput.GetTotalSteps(), this.GPUStreams, this.ScoreFunction, this.ScoreParams, this.DebugLogVerbosity);
                // After the swap, the generation just built becomes CurrentPopulation, and the old
                // one is recycled into NextPopulation.
                this.ShiftBuffers();
                this.SortSurfaces();
                this.MyStopwatch.Stop();
                this.MyFlags.LastProcessTook = this.MyStopwatch.Elapsed;
                Flags.Running = false;
                lock (Flags.WholeProcessLocker)
                    Monitor.Pulse(Flags.WholeProcessLocker);
                lock (Flags.OneGenLocker)
                    Monitor.Pulse(Flags.OneGenLocker);
            }
            catch (Exception ex)
            {
                this.MyFlags.Messages.Add("Message: " + ex.Message + "\n Trace: " + this.GetTrace(ex) + "\nLine : " + this.GetLine(ex));
                throw;
            }
        }

        private void GenesisEverythingFromExample(object Data)
        {
            try
            {
                this.MyStopwatch.Reset();
                this.MyStopwatch.Start();
                this.MyFlags.Messages = new List<string>();
                MnesicSurface example = (MnesicSurface)Data;
                List<ThreadsData>[] threadSets = this.CutIntoThreads(true, true, example);
                // Spins without sleeping until the example has been evaluated at least as recently
                // as the input was last modified. This keeps clones from being made of a stale
                // example.
                while (example.LastEvaluated < MnesicSurface.MyInput.LastModified)
                {
                }
                for (int index = 0; index < threadSets.Length; ++index)
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.LaunchSetOfSurfaces), threadSets[index]);
                this.WaitForAllThreadsToFinish();
                if (!this.CPU_N_GPU)
                    this.MyCudaUtilities.GPUEvaluate(this.NextPopulation, this.MyGranularity, MnesicSurface.MyInput.GetTotalSteps(), this.GPUStreams, this.ScoreFunction, this.ScoreParams, this.DebugLogVerbosity);
                // No sort is done here, and GenerationCount is not advanced by a genesis.
                this.ShiftBuffers();
                this.MyStopwatch.Stop();
                this.MyFlags.LastProcessTook = this.MyStopwatch.Elapsed;
                Flags.Running = false;
                lock (Flags.WholeProcessLocker)
                    Monitor.Pulse(Flags.WholeProcessLocker);
                lock (Flags.OneGenLocker)
                    Monitor.Pulse(Flags.OneGenLocker);
            }
            catch (Exception ex)
            {
                this.MyFlags.Messages.Add("Message: " + ex.Message + "\n Trace: " + this.GetTrace(ex) + "\nLine : " + this.GetLine(ex));
                throw;
            }
        }

        private void MixedStepOnce(object Data)
        {
            try
            {
                this.MyStopwatch.Reset();
                this.MyStopwatch.Start();
                this.MyFlags.Messages = new List<string>();
                List<ThreadsData>[] threadSets = this.CutIntoThreads(false, false, null);
                for (int index = 0; index < threadSets.Length; ++index)
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.LaunchSetOfSurfaces), threadSets[index]);
                this.WaitForAllThreadsToFinish();
                if (!this.CPU_N_GPU)
                    this.MyCudaUtilities.GPUEvaluate(this.NextPopulation, this.MyGranularity, MnesicSurface.MyInput.GetTotalSteps(), this.GPUStreams, this.ScoreFunction, this.ScoreParams, this.DebugLogVerbosity);
                this.ShiftBuffers();
                this.SortSurfaces();
                // Only the step workers count generations; both genesis workers leave the counter
                // at the zero set on reset.
                ++this.MyFlags.GenerationCount;
                this.MyStopwatch.Stop();
                this.MyFlags.LastProcessTook = this.MyStopwatch.Elapsed;
                Flags.Running = false;
                lock (Flags.WholeProcessLocker)
                    Monitor.Pulse(Flags.WholeProcessLocker);
                lock (Flags.OneGenLocker)
                    Monitor.Pulse(Flags.OneGenLocker);
            }
            catch (Exception ex)
            {
                this.MyFlags.Messages.Add("Message: " + ex.Message + "\n Trace: " + this.GetTrace(ex) + "\nLine : " + this.GetLine(ex));
                throw;
            }
        }

        private void MixedStepMany(object Data)
        {
            try
            {
                this.MyStopwatch.Reset();
                this.MyStopwatch.Start();
                this.MyFlags.Messages = new List<string>();
                int totGenerations = (int)Data;
                // Every pass builds from the CurrentPopulation that the previous pass swapped in
                // and sorted.
                for (int i = 0; i < totGenerations; ++i)
                {
                    List<ThreadsData>[] threadSets = this.CutIntoThreads(false, false, null);
                    for (int index = 0; index < threadSets.Length; ++index)
                        ThreadPool.QueueUserWorkItem(new WaitCallback(this.LaunchSetOfSurfaces), threadSets[index]);
                    this.WaitForAllThreadsToFinish();
                    if (!this.CPU_N_GPU)
                        this.MyCudaUtilities.GPUEvaluate(this.NextPopulation, this.MyGranularity, MnesicSurface.MyInput.GetTotalSteps(), this.GPUStreams, this.ScoreFunction, this.ScoreParams, this.DebugLogVerbosity);
                    this.ShiftBuffers();
                    this.SortSurfaces();
                    // Logs the name of the surface that sorted to index 0.
                    this.LogOut?.Invoke("Best surface : " + this.CurrentPopulation[0].GetName());
                    ++this.MyFlags.GenerationCount;
                    // OneGenLocker is pulsed after every generation, while WholeProcessLocker is
                    // pulsed only once, after the loop ends.
                    lock (Flags.OneGenLocker)
                        Monitor.Pulse(Flags.OneGenLocker);
                    // StopGeneration is checked after the pulse, so the generation that sees it is
                    // still complete and counted. The break skips setting TakeMultiStepResults for
                    // that generation. This class only reads StopGeneration and only sets
                    // TakeMultiStepResults.
                    if (Flags.StopGeneration)
                        break;
                    Flags.TakeMultiStepResults = true;
                }
                this.MyStopwatch.Stop();
                this.MyFlags.LastProcessTook = this.MyStopwatch.Elapsed;
                Flags.Running = false;
                lock (Flags.WholeProcessLocker)
                    Monitor.Pulse(Flags.WholeProcessLocker);
            }
            catch (Exception ex)
            {
                this.MyFlags.Messages.Add("Message: " + ex.Message + "\n Trace: " + this.GetTrace(ex) + "\nLine : " + this.GetLine(ex));
                throw;
            }
        }

        /// <summary>
        /// Assigns slots round-robin across the job lists. With 3 lists and 10 surfaces, list 0
        /// gets 0, 3, 6, 9; list 1 gets 1, 4, 7; list 2 gets 2, 5, 8. The first pass gives list i
        /// the slot i, which LaunchSetOfSurfaces relies on.
        /// </summary>
        private List<ThreadsData>[] CutIntoThreads(bool Genesis, bool ForceCopy, MnesicSurface Example = null)
        {
            // No more lists than surfaces, so every list receives at least one job. A population
            // of 0 gives no lists at all.
            int length = Math.Min(this.TotThreads, this.TotPopulation);
            List<ThreadsData>[] threadsDataListArray = new List<ThreadsData>[length];
            this.MyFlags.ThreadsFinished = new bool[length];
            for (int index = 0; index < length; ++index)
                threadsDataListArray[index] = new List<ThreadsData>();
            // Each list gets its own Random, seeded from one shared generator, so no Random
            // instance is used from two threads. Jobs in the same list run one after another on
            // one thread and share that list's Random.
            Random random = new Random();
            Random[] randomArray = new Random[length];
            MnesicSurfaceResults[] surfaceResultsArray = new MnesicSurfaceResults[length];
            for (int index = 0; index < length; ++index)
            {
                randomArray[index] = new Random(random.Next());
            }
            int surfaceIndex = 0;
            // The smallest n with n(n-1)/2 >= CrossOverPop. For CrossOverPop = 3, sqrt(6.25) = 2.5
            // and ceil(3.0) = 3, giving pairs (0,1), (0,2), (1,2) from the top three. For
            // CrossOverPop = 2, the limit is ceil(2.56) = 3, giving (0,1), (0,2).
            int parentLimit = (int)Math.Ceiling(0.5 + Math.Sqrt(0.25f + 2 * this.CrossOverPop));
            int firstParent = 0;
            int secondParent = 1;
            int mutateIndex = 0;
            int copyIndex = 0;
            while (surfaceIndex < this.TotPopulation)
            {
                for (int index = 0; index < length; ++index)
                {
                    // Every surface gets its own results, which it keeps as MyResults after Execute.
                    surfaceResultsArray[index] = new MnesicSurfaceResults();
                    surfaceResultsArray[index].ResetDimentions(this.MyGranularity.X, this.MyGranularity.Y, this.MyGranularity.Z, MnesicSurface.MyInput.GetTotalSteps());
                    ThreadsData threadsData = new ThreadsData();
                    threadsData.SurfaceIndex = surfaceIndex;
                    // Branch order matters: a forced copy overrides everything, and genesis
                    // overrides the split. Otherwise slots are ranked crossover first, then
                    // mutate, then copy, then new.
                    if (Genesis & ForceCopy)
                    {
                        threadsData.MyData = new OperationCloneData(this.ScoreFunction, this.ScoreParams, Example, this.CPU_N_GPU, surfaceResultsArray[index], randomArray[index], this.DebugLogVerbosity);
                        ++copyIndex;
                    }
                    else if (Genesis && !ForceCopy || surfaceIndex >= this.CrossOverPop + this.MutatePop + this.CopyPop)
                    {
                        threadsData.MyData = new OperationGenesisData(this.ScoreFunction, this.ScoreParams, this.CPU_N_GPU, surfaceResultsArray[index], randomArray[index], this.DebugLogVerbosity);
                    }
                    else if (surfaceIndex < this.CrossOverPop)
                    {
                        threadsData.MyData = new OperationCrossOverData(this.ScoreFunction, this.ScoreParams, this.CurrentPopulation[firstParent], this.CurrentPopulation[secondParent], this.CPU_N_GPU, surfaceResultsArray[index], randomArray[index], this.DebugLogVerbosity);
                        // Walks the parent pairs in order: the second parent advances until it
                        // hits parentLimit, then the first parent moves up and the second restarts
                        // just above it.
                        ++secondParent;
                        if (secondParent == parentLimit)
                        {
                            ++firstParent;
                            secondParent = firstParent + 1;
                        }
                    }
                    else if (surfaceIndex < this.CrossOverPop + this.MutatePop)
                    {
                        // Mutates CurrentPopulation[0], [1], and so on in array order, one source
                        // per mutate slot.
                        threadsData.MyData = new OperationMutateData(this.ScoreFunction, this.ScoreParams, this.CurrentPopulation[mutateIndex], this.MutateStrength, this.CPU_N_GPU, surfaceResultsArray[index], randomArray[index], this.DebugLogVerbosity);
                        ++mutateIndex;
                    }
                    else
                    {
                        // Copies come from the first CopyPop entries of CurrentPopulation, again
                        // in array order.
                        threadsData.MyData = new OperationCloneData(this.ScoreFunction, this.ScoreParams, this.CurrentPopulation[copyIndex], this.CPU_N_GPU, surfaceResultsArray[index], randomArray[index], this.DebugLogVerbosity);
                        ++copyIndex;
                    }
                    threadsDataListArray[index].Add(threadsData);
                    ++surfaceIndex;
                    // Stops mid-pass once the last slot is assigned, so later lists in that pass
                    // get nothing more.
                    if (surfaceIndex == this.TotPopulation)
                        break;
                }
            }
            return threadsDataListArray;
        }

        private void LaunchSetOfSurfaces(object Data)
        {
            try
            {
                List<ThreadsData> threadsDataList = (List<ThreadsData>)Data;
                for (int index = 0; index < threadsDataList.Count; ++index)
                    this.NextPopulation[threadsDataList[index].SurfaceIndex].Execute(threadsDataList[index].MyData);
                lock (Flags.ThreadLocker)
                {
                    // threadsDataList[0].SurfaceIndex equals this list's position, because the
                    // first round-robin pass gives list i the slot i. That keeps the index inside
                    // ThreadsFinished. Setting the flag and pulsing under ThreadLocker pairs with
                    // the locked check in WaitForAllThreadsToFinish, so no completion is missed.
                    this.MyFlags.ThreadsFinished[threadsDataList[0].SurfaceIndex] = true;
                    Monitor.Pulse(Flags.ThreadLocker);
                }
            }
            catch (Exception ex)
            {
                this.MyFlags.Messages.Add("Message: " + ex.Message + "\n Trace: " + this.GetTrace(ex) + "\nLine : " + this.GetLine(ex));
                throw;
            }
        }

        private void WaitForAllThreadsToFinish()
        {
            lock (Flags.ThreadLocker)
            {
                // The check is repeated after every wake-up, because each finishing list pulses
                // and only the last one makes the check pass.
                while (!this.AllThreadsFinished())
                    Monitor.Wait(Flags.ThreadLocker);
            }
        }

        private void ResetBuffers()
        {
            // Replaces both arrays with new surfaces, so any scores from earlier runs are gone.
            this.CurrentPopulation = new MnesicSurface[this.TotPopulation];
            this.NextPopulation = new MnesicSurface[this.TotPopulation];
            for (int index = 0; index < this.CurrentPopulation.Length; ++index)
            {
                this.CurrentPopulation[index] = new MnesicSurface(this.MyGranularity);
                this.CurrentPopulation[index].SetNeuronDefaults(this.AngleDistributionBins, this.ActivationFunction, this.MaxActivationEndurance, this.MinRefractoryPeriod, this.MaxRefractoryPeriod, this.ActivationThreshold, this.CurrentDensityMagnitude);
                // Results are sized by StepsPerFrame times the frame count. Jobs later receive
                // results sized by GetTotalSteps in CutIntoThreads.
                this.CurrentPopulation[index].MyResults.ResetDimentions(this.MyGranularity.X, this.MyGranularity.Y, this.MyGranularity.Z, this.StepsPerFrame * MnesicSurface.MyInput.GetFramesCount());
                this.NextPopulation[index] = new MnesicSurface(this.MyGranularity);
                this.NextPopulation[index].SetNeuronDefaults(this.AngleDistributionBins, this.ActivationFunction, this.MaxActivationEndurance, this.MinRefractoryPeriod, this.MaxRefractoryPeriod, this.ActivationThreshold, this.CurrentDensityMagnitude);
                this.NextPopulation[index].MyResults.ResetDimentions(this.MyGranularity.X, this.MyGranularity.Y, this.MyGranularity.Z, this.StepsPerFrame * MnesicSurface.MyInput.GetFramesCount());
            }
        }

        private void ShiftBuffers()
        {
            // One time-seeded generator supplies a distinct seed to each CloneMe call.
            Random random = new Random();
            for (int index = 0; index < this.CurrentPopulation.Length; ++index)
            {
                MnesicSurface mnesicSurface = this.CurrentPopulation[index];
                this.CurrentPopulation[index] = this.NextPopulation[index];
                // The outgoing surface's CloneMe result fills the NextPopulation slot. The next
                // generation's Execute then writes over it.
                this.NextPopulation[index] = mnesicSurface.CloneMe(new Random(random.Next()));
            }
        }

        private void SortSurfaces()
        {
            // Array.Sort is not stable, so surfaces with equal scores may end up in any order.
            Array.Sort(this.CurrentPopulation, new MnesicSurface.ScoreIComparerClass());
        }

        /// <summary>
        /// Clears every flag only once all are set. This readies the array for the next wait,
        /// although CutIntoThreads also allocates a fresh one per generation.
        /// </summary>
        private bool AllThreadsFinished()
        {
            for (int index = 0; index < this.MyFlags.ThreadsFinished.Length; ++index)
            {
                if (!this.MyFlags.ThreadsFinished[index])
                    return false;
            }
            for (int index = 0; index < this.MyFlags.ThreadsFinished.Length; ++index)
                this.MyFlags.ThreadsFinished[index] = false;
            return true;
        }

        private string GetTrace(Exception E)
        {
            return new StackTrace(E, true).ToString();
        }

        private int GetLine(Exception E)
        {
            // Takes the innermost frame of the exception's trace. GetFileLineNumber gives 0 when
            // no line information is available.
            return new StackTrace(E, true).GetFrame(0).GetFileLineNumber();
        }

        /// <summary>
        /// Instance fields describe one Population. The static flags and lockers are shared
        /// process-wide, so two populations running at once would signal each other's waiters.
        /// </summary>
        public class Flags
        {
            public int GenerationCount;
            public TimeSpan LastProcessTook;
            public List<string> Messages = new List<string>();
            public static bool Running = false;
            public static bool StopGeneration = false;
            public static bool TakeMultiStepResults = false;
            /// <summary>
            /// One entry per job list, allocated in CutIntoThreads and read and written only under
            /// ThreadLocker.
            /// </summary>
            internal bool[] ThreadsFinished;
            internal static readonly object ThreadLocker = new object();
            public static readonly object WholeProcessLocker = new object();
            public static readonly object OneGenLocker = new object();
        }

        /// <summary>
        /// One unit of work: the NextPopulation slot to fill and the operation to run there.
        /// </summary>
        private class ThreadsData
        {
            public int SurfaceIndex;
            public OperationData MyData;
            public MnesicSurfaceResults MyResults;
        }
    }
}
