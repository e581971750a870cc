/*
 * Creates a colour band container bound to one colour algorithm, starting with no bands and
 * routing its band-count action to that algorithm's core setter.
 */
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Compute
{
    internal partial class ComputeEngineColorBandContainer
    {
        internal ComputeEngineColorBandContainer(ComputeEngineColorAlgorithm algorithm)
        {
            _Algorithm = algorithm;
            _ColorBands = new List<ComputeEngineColorBand>();
            _SetColorBandCountAction = algorithm.SetColorBandCountCore;
        }
    }
}
