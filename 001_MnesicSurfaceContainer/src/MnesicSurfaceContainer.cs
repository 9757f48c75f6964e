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
