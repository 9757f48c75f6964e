/*
 * Tests Population on a two-frame input: reset, one step, many steps, stopping, and resetting from
 * an example. The work runs on another thread, so each call is started while holding
 * Population.Flags.WholeProcessLocker and the test waits for its pulse. After each run the
 * population must be sorted best first, each member must keep its own results, and the generation
 * count must match. Population.Flags is static and shared with later tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MnesicSurfaceContainer;
using Xunit;

public class L3_PopulationTests
{
    static readonly Vector3Short Size = new Vector3Short(3, 3, 2);
    /// <summary>
    /// Energy | Consumption, as in the surface tests.
    /// </summary>
    const int ScoreFunction = 0x1 | 0x2;

    /// <summary>A population set up as the Surface panel sets it up, on an input of two frames.</summary>
    static Population NewPopulation()
    {
        // StopGeneration is static, so it is cleared in case an earlier test left it set.
        Population.Flags.StopGeneration = false;
        // Two frames of gray 255 and 200, with 3 steps each.
        Images.UseInput(Size, 3, 255, 200);
        var MyPopulation = new Population(new CudaUtilities());
        MyPopulation.SetGranularity(Size);
        MyPopulation.SetStepsPerFrame(3);
        MyPopulation.SetNeuronDefaults(36, ActivationFunctions.Impulse, 20, 3, 10, 0.5f, 1);
        return MyPopulation;
    }

    /// <summary>Starts the work while holding the locker, so its pulse cannot be missed.</summary>
    static void RunAndWait(Action Start)
    {
        lock (Population.Flags.WholeProcessLocker)
        {
            Start();
            // Wait releases the lock so the worker can take it and pulse; after 60 s it returns
            // false and the assert fails.
            Assert.True(Monitor.Wait(Population.Flags.WholeProcessLocker, 60000));
        }
        // Running is already cleared when the pulse arrives.
        Assert.False(Population.Flags.Running);
    }

    static void AssertSortedBestFirst(Population MyPopulation)
    {
        var Scores = MyPopulation.CurrentPopulation.Select(S => S.Score).ToArray();
        // Scores must already be in descending order.
        Assert.Equal(Scores.OrderByDescending(S => S), Scores);
        Assert.Equal(Scores[0], MyPopulation.GetHighScore());
        // Every member keeps the results of its own evaluation.
        Assert.Equal(Scores.Length, MyPopulation.CurrentPopulation.Select(S => S.MyResults).Distinct().Count());
        // Each member's total consumption is the sum over its own results.
        Assert.All(MyPopulation.CurrentPopulation, S => Assert.Equal(S.TotalConsumption, S.MyResults.ConsumedEnergy.Sum(), 3));
    }

    [Fact]
    public void L3_ResetStepAndRunEvolveTheSortedPopulation()
    {
        var MyPopulation = NewPopulation();
        var Log = new List<string>();
        MyPopulation.LogOut = Log.Add;
        // The four counts after the size, 2 + 3 + 3 + 2, add up to the population of 10.
        RunAndWait(() => MyPopulation.ResetPopulations(10, 2, 3, 3, 2, 0.1f, 4, 1, ScoreFunction, new float[4], true));
        Assert.Equal(10, MyPopulation.CurrentPopulation.Length);
        Assert.All(MyPopulation.CurrentPopulation, S => Assert.True(S.Score > 0));
        Assert.Equal(0, MyPopulation.MyFlags.GenerationCount);
        AssertSortedBestFirst(MyPopulation);

        RunAndWait(() => MyPopulation.StepOnce(10, 2, 3, 3, 2, 0.1f, 4, 1, ScoreFunction, new float[4], true));
        Assert.Equal(1, MyPopulation.MyFlags.GenerationCount);
        AssertSortedBestFirst(MyPopulation);

        var HighScore = MyPopulation.GetHighScore();
        // Three more generations take the count from 1 to 4.
        RunAndWait(() => MyPopulation.StepMany(10, 2, 3, 3, 2, 0.1f, 3, 4, 1, ScoreFunction, new float[4], true));
        Assert.Equal(4, MyPopulation.MyFlags.GenerationCount);
        AssertSortedBestFirst(MyPopulation);
        // The best three are copied into every generation, so the high score never drops.
        Assert.True(MyPopulation.GetHighScore() >= HighScore);
        Assert.Equal(3, Log.Count);
        // The last log line names the best surface.
        Assert.Equal("Best surface : " + MyPopulation.CurrentPopulation[0].GetName(), Log.Last());
        Assert.Empty(MyPopulation.MyFlags.Messages);
        Assert.False(Population.Flags.Running);
    }

    [Fact]
    public void ResetPopulations_RefusesASplitThatDoesNotAddUp()
    {
        var MyPopulation = NewPopulation();
        // 2 + 3 + 3 + 1 = 9, not 10, so the reset throws.
        var Error = Assert.Throws<Exception>(() => MyPopulation.ResetPopulations(10, 2, 3, 3, 1, 0.1f, 4, 1, ScoreFunction, new float[4], true));
        Assert.Equal("Inconsistent passed populations.", Error.Message);
        // The throw comes before any population is built, so CurrentPopulation stays null.
        Assert.Null(MyPopulation.CurrentPopulation);
    }

    [Fact]
    public void StepMany_StopGenerationEndsAfterTheCurrentGeneration()
    {
        var MyPopulation = NewPopulation();
        RunAndWait(() => MyPopulation.ResetPopulations(6, 1, 2, 2, 1, 0.1f, 2, 1, ScoreFunction, new float[4], true));
        // Stopping is requested before a five-generation run, so only one generation finishes: 0
        // to 1.
        Population.Flags.StopGeneration = true;
        RunAndWait(() => MyPopulation.StepMany(6, 1, 2, 2, 1, 0.1f, 5, 2, 1, ScoreFunction, new float[4], true));
        // The flag is cleared at once because it is static.
        Population.Flags.StopGeneration = false;
        Assert.Equal(1, MyPopulation.MyFlags.GenerationCount);
        AssertSortedBestFirst(MyPopulation);
    }

    [Fact]
    public void ResetPopulationsFromExample_ClonesTheExampleIntoEverySlot()
    {
        var MyPopulation = NewPopulation();
        RunAndWait(() => MyPopulation.ResetPopulations(6, 1, 2, 2, 1, 0.1f, 2, 1, ScoreFunction, new float[4], true));
        var Example = MyPopulation.CurrentPopulation[2];
        RunAndWait(() => MyPopulation.ResetPopulationsFromExample(Example, 6, 2, 1, ScoreFunction, new float[4], true));
        Assert.Equal(0, MyPopulation.MyFlags.GenerationCount);
        Assert.All(MyPopulation.CurrentPopulation, S =>
        {
            // Each slot is a separate object with the example's description and score.
            Assert.NotSame(Example, S);
            Assert.True(S.MyDescription.Equals(Example.MyDescription));
            Assert.Equal(Example.Score, S.Score);
        });
        // A null example throws.
        Assert.Throws<Exception>(() => MyPopulation.ResetPopulationsFromExample(null, 6, 2, 1, ScoreFunction, new float[4], true));
    }
}
