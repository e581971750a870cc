/*
 * Adds no members and only inserts one more level in the loader inheritance chain.
 */
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    internal class Load169 : Load170
    {
    }
}
