using System;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// The detector addresses of the Gallios platform. No address table came with the program,
    /// so no address maps to a detector, and addresses are equal when their numbers are.
    /// </summary>
    public static class GalliosAddresses
    {
        public static readonly IEqualityComparer<int> AddressComparer = EqualityComparer<int>.Default;

        /// <exception cref="InvalidOperationException">The address maps to no detector.</exception>
        public static int ToDetectorID(int address)
        {
            throw new InvalidOperationException(Invariant.Format("Address {0} maps to no detector.", address));
        }
    }
}
