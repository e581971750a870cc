/*
 * Creates a colour band bound to one colour algorithm, whose colour and threshold actions are
 * bound to that algorithm's core setters.
 */
namespace SELRODEX.Kaluza.Compute
{
    internal partial class ComputeEngineColorBand
    {
        internal ComputeEngineColorBand(ComputeEngineColorAlgorithm algorithm)
        {
            _Algorithm = algorithm;
            _SetColorBandColorAction = algorithm.SetColorBandColorCore;
            _SetColorBandThresholdAction = algorithm.SetColorBandThresholdCore;
        }
    }
}
