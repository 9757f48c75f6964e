namespace MnesicSurfaceContainer
{
    /// <summary>
    /// The activation shape passed to each surface through SetNeuronDefaults.
    /// </summary>
    public enum ActivationFunctions
    {
        Impulse,
        Linear,
        Quadratic,
    }
}

namespace MnesicSurfaceContainer
{
    /// <summary>
    /// Lists the kinds of work a surface can be asked to perform.
    /// </summary>
    public enum OperationTypes
    {
        Genesis,
        Mutate,
        CrossOver,
        Clone,
        Evaluate,
    }
}

namespace MnesicSurfaceContainer
{
    /// <summary>
    /// Options carried by the operation data; ScoreFunctionTerms are the bits of the score
    /// function that pick which terms enter the score.
    /// </summary>
    public static class OperationOptions
    {
        public enum ScoreFunctionTerms : byte
        {
            TotalEnergy = 0x1,
            TotalConsumption = 0x2,
            AverageDistance = 0x4,
            TotalSourceCount = 0x8,
        }
    }
}
