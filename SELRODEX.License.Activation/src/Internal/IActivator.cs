/*
 * Lets OnlineActivation run any activator that maps ActivationInformation to a string pair.
 */
namespace SELRODEX.License.Activation.Internal
{
    using System;

    public interface IActivator
    {
        Tuple<string, string> Activate(ActivationInformation info);        
    }
}
