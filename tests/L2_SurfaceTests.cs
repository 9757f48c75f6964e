/*
 * Tests MnesicSurface on a 3x3x2 grid. Genesis results are checked against a dipole field computed
 * here, and clone, mutate and crossover are checked for how they change the description. The score
 * formula is checked for each flag and target, including a dark input that fires nothing. Each
 * test installs its input with Images.UseInput first, because Results sizes its arrays from the
 * total steps of the static input.
 */
using System;
using System.Linq;
using MnesicSurfaceContainer;
using Xunit;

public class L2_SurfaceTests
{
    static readonly Vector3Short Size = new Vector3Short(3, 3, 2);
    /// <summary>
    /// The flags combine with | to pick which terms enter the score; targets are passed in the
    /// order Energy, Consumption, Distance, Sources.
    /// </summary>
    const int Energy = 0x1, Consumption = 0x2, Distance = 0x4, Sources = 0x8;

    static MnesicSurface NewSurface()
    {
        var Surface = new MnesicSurface(Size);
        // Every surface gets the same defaults, so descriptions from different surfaces can be
        // compared.
        Surface.SetNeuronDefaults(36, ActivationFunctions.Impulse, 20, 3, 10, 0.5f, 1);
        return Surface;
    }

    static MnesicSurfaceResults Results()
    {
        var Results = new MnesicSurfaceResults();
        Results.ResetDimentions(Size.X, Size.Y, Size.Z, MnesicSurface.MyInput.GetTotalSteps());
        return Results;
    }

    static MnesicSurface Genesis(int Seed, int ScoreFunction = Energy | Consumption, bool CPU = true)
    {
        var Surface = NewSurface();
        // A fixed seed makes genesis repeatable; new float[4] sets every target to zero.
        Surface.Execute(new OperationGenesisData(ScoreFunction, new float[4], CPU, Results(), new Random(Seed), 0));
        return Surface;
    }

    static float Evaluate(MnesicSurface Surface, int ScoreFunction, params float[] Targets)
    {
        Surface.Execute(new OperationData(OperationTypes.Evaluate, ScoreFunction, Targets, true, Results(), new Random(0), 0));
        return Surface.Score;
    }

    [Fact]
    public void L2_GenesisEvaluatesActivationsFieldsEnergiesAndScore()
    {
        Images.UseInput(Size, 3, 255, 255);
        // A surface with defaults only, to show that genesis changes the description.
        var Blank = NewSurface().MyDescription;
        var Surface = Genesis(7);
        Assert.False(Blank.Equals(Surface.MyDescription));
        var R = Surface.MyResults;
        // 2 frames * 3 steps = 6 steps.
        Assert.Equal(6, R.NeuronActivation.Length);
        // A bright input fires the whole Z = 0 plane at step 0, and nothing above it yet.
        Assert.Equal(9, R.NeuronsSources[0].Count);
        Assert.All(R.NeuronsSources[0], Src => Assert.Equal(0, Src[2]));
        // Consumed energy at step 0 equals the 9 sources that fired.
        Assert.Equal(9f, R.ConsumedEnergy[0]);
        Assert.True(R.TotalElectricEnergy[0] > 0);
        Assert.True(R.TotalMagneticEnergy[0] > 0);
        Assert.True(R.ElectricCampDistribution[0][1, 1, 1].Mag() > 0);
        // The field at a cell sums the dipole terms (3(p·r̂)r̂ - p)/|r|³ of the step's sources.
        var Field = new Vector3Float(0, 0, 0);
        foreach (var Src in R.NeuronsSources[0])
        {
            var Neuron = Surface.MyDescription.Neurons[Src[0], Src[1], Src[2]];
            var P = Neuron.CurrDensityDirection.ToVector3().Mult(Neuron.GetCurrentDensityMagnitude() * R.NeuronActivation[0][Src[0], Src[1], Src[2]]);
            // The vector runs from the source to the cell (2,2,1) where the field is compared.
            var Distance = new Vector3Float(2 - Src[0], 2 - Src[1], 1 - Src[2]);
            var Unit = Distance.Normalized();
            Field = Field.Add(Unit.Mult(3 * P.Dot(Unit)).Subtract(P).Mult((float)(1 / Math.Pow(Distance.Mag(), 3))));
        }
        Assert.Equal(Field.X, R.ElectricCampDistribution[0][2, 2, 1].X, 4);
        Assert.Equal(Field.Y, R.ElectricCampDistribution[0][2, 2, 1].Y, 4);
        Assert.Equal(Field.Z, R.ElectricCampDistribution[0][2, 2, 1].Z, 4);
        // Directions are drawn from every angle bin, in degrees.
        Assert.Contains(Surface.MyDescription.Neurons.Cast<MnesicSurfaceDescription.NeuronDescription>(), N => N.CurrDensityDirection.Phi >= 90);
        Assert.Equal(R.TotalElectricEnergy.Sum(), Surface.TotalEnergy, 3);
        Assert.Equal(R.ConsumedEnergy.Sum(), Surface.TotalConsumption, 3);
        Assert.Equal(R.NeuronsSources.Sum(S => S.Count), Surface.TotalSourceCount);
        Assert.True(Surface.AverageDistance > 0);
        // With zero targets the score is mean energy per step over mean consumption per step, both
        // divided by the 6 steps.
        Assert.Equal(Surface.TotalEnergy / 6 / (Surface.TotalConsumption / 6), Surface.Score, 4);
        Assert.Equal(Surface.MyDescription.GetLongHashCode().ToString(), Surface.HashName);
    }

    [Fact]
    public void Activation_LinearAndQuadraticOfEnduranceOneFireAtFullStrength()
    {
        Images.UseInput(Size, 3, 255, 255);
        foreach (var Function in new[] { ActivationFunctions.Linear, ActivationFunctions.Quadratic })
        {
            var S = Genesis(7);
            // The third default is set to 1 (it was 20 in NewSurface) before evaluating again.
            S.SetNeuronDefaults(36, Function, 1, 3, 10, 0.5f, 1);
            Evaluate(S, Energy | Consumption, 0, 0, 0, 0);
            Assert.NotEmpty(S.MyResults.NeuronsSources[0]);
            // Every source fires with activation exactly 1.
            Assert.All(S.MyResults.NeuronsSources[0], Src => Assert.Equal(1f, S.MyResults.NeuronActivation[0][Src[0], Src[1], Src[2]]));
            Assert.False(float.IsNaN(S.Score));
        }
    }

    [Fact]
    public void Operations_ChangeTheDescriptionAsEachSays()
    {
        Images.UseInput(Size, 3, 255, 255);
        var P1 = Genesis(1);
        var P2 = Genesis(2);

        var Clone = NewSurface();
        // A clone copies the parent's description and ends with the same score.
        Clone.Execute(new OperationCloneData(Energy | Consumption, new float[4], P1, true, Results(), new Random(3), 0));
        Assert.True(Clone.MyDescription.Equals(P1.MyDescription));
        Assert.Equal(P1.Score, Clone.Score);

        var Same = NewSurface();
        // With 0 the mutant equals its parent; with 1 (next) it differs.
        Same.Execute(new OperationMutateData(Energy, new float[4], P1, 0, true, Results(), new Random(4), 0));
        Assert.True(Same.MyDescription.Equals(P1.MyDescription));
        var Mutant = NewSurface();
        Mutant.Execute(new OperationMutateData(Energy, new float[4], P1, 1, true, Results(), new Random(4), 0));
        Assert.False(Mutant.MyDescription.Equals(P1.MyDescription));

        var Child = NewSurface();
        Child.Execute(new OperationCrossOverData(Energy, new float[4], P1, P2, true, Results(), new Random(5), 0));
        var Neurons = Child.MyDescription.Neurons;
        for (var X = 0; X < Size.X; X++)
            for (var Y = 0; Y < Size.Y; Y++)
                for (var Z = 0; Z < Size.Z; Z++)
                    Assert.True(Neurons[X, Y, Z].Equals(P1.MyDescription.Neurons[X, Y, Z]) || Neurons[X, Y, Z].Equals(P2.MyDescription.Neurons[X, Y, Z]));

        // Evaluate leaves the description; without CPU_N_GPU nothing is scored here.
        var Before = P1.MyDescription.GetLongHashCode();
        var Score = Evaluate(P1, Consumption, 0, 0, 0, 0);
        Assert.Equal(Before, P1.MyDescription.GetLongHashCode());
        // With the flag false and another score function, Score still holds the Consumption
        // result.
        P1.Execute(new OperationData(OperationTypes.Evaluate, Energy, new float[4], false, Results(), new Random(0), 0));
        Assert.Equal(Score, P1.Score);
    }

    [Fact]
    public void Score_ZeroTargetUsesTheTermAndNonZeroTargetTheFlooredDistance()
    {
        Images.UseInput(Size, 3, 255, 255);
        var S = Genesis(11);
        // Each average is the total divided by the 6 steps.
        float Steps = 6, E = S.TotalEnergy / Steps, C = S.TotalConsumption / Steps, N = S.TotalSourceCount / Steps;
        var D = (float)S.AverageDistance;

        // A zero target scores the term itself, here E.
        Assert.Equal(E, Evaluate(S, Energy, 0, 0, 0, 0), 4);
        // A target 5 away gives 1 / max(1, 5) = 0.2.
        Assert.Equal(1 / Math.Max(1, Math.Abs(E - (E + 5))), Evaluate(S, Energy, E + 5, 0, 0, 0), 4);
        // A target 0.5 away is floored to 1, so the score is 1.
        Assert.Equal(1f, Evaluate(S, Energy, E + 0.5f, 0, 0, 0), 4);
        // A zero consumption target scores 1 / C.
        Assert.Equal(1 / C, Evaluate(S, Consumption, 0, 0, 0, 0), 4);
        Assert.Equal(1 / Math.Abs(C - (C + 4)), Evaluate(S, Consumption, 0, C + 4, 0, 0), 4);
        Assert.Equal(D, Evaluate(S, Distance, 0, 0, 0, 0), 4);
        // A distance 0.1 off is floored to 0.3, giving 1 / 0.3 ≈ 3.333.
        Assert.Equal(1 / 0.3f, Evaluate(S, Distance, 0, 0, D + 0.1f, 0), 3);
        Assert.Equal(1 / N, Evaluate(S, Sources, 0, 0, 0, 0), 4);
        // Sources 1 off are floored to 3, giving 1/3.
        Assert.Equal(1 / 3f, Evaluate(S, Sources, 0, 0, 0, N + 1), 4);
        // Sources 10 off are above the floor, so the score is 1/10.
        Assert.Equal(1 / Math.Abs(N - (N + 10)), Evaluate(S, Sources, 0, 0, 0, N + 10), 3);
        // Combined flags multiply the terms: E * D / C.
        Assert.Equal(E * D / C, Evaluate(S, Energy | Distance | Consumption, 0, 0, 0, 0), 3);
    }

    [Fact]
    public void Score_DarkInputFiresNothing_DistanceScoresZeroAndConsumptionCountsAsOne()
    {
        // Frames of gray 0 fire no neuron in any step.
        Images.UseInput(Size, 3, 0, 0);
        var S = Genesis(3, Distance);
        Assert.All(S.MyResults.NeuronsSources, Step => Assert.Empty(Step));
        // With no sources the average distance is NaN, and the Distance score is 0.
        Assert.True(double.IsNaN(S.AverageDistance));
        Assert.Equal(0, S.Score);
        Assert.Equal(0, Evaluate(S, Sources, 0, 0, 0, 0));
        // The consumption total is 1 although nothing fired.
        Assert.Equal(1, S.TotalConsumption);
        // Per step C = 1/6, so 1 / C = 6.
        Assert.Equal(6, Evaluate(S, Consumption, 0, 0, 0, 0), 4);
    }
}
