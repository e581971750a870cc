/*
 * Creates a container item with its id, binding its error and update-required actions to its own
 * handlers.
 */
namespace SELRODEX.Kaluza.Compute
{
    internal abstract partial class ComputeEngineContainerItem
    {
        internal ComputeEngineContainerItem(int id)
        {
            _Id = id;
            _UnhandledErrorAction = OnUnhandledError;
            _UpdateRequiredAction = UpdateRequiredCore;
        }
    }
}
