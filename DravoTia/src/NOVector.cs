namespace DravoTia
{
    /// <summary>Vector of subpart handles as input/output for some API calls.</summary>
    public class NOVector : DLLAPI
    {
        /// <summary>Subpart vector handle.</summary>
        public NOVectorHandler mHandler;

        /// <summary>Add a new Part to the Vector.</summary>
        /// <param name="mPart">New element to be added.</param>
        public void addPart(NOHandler mPart)
        {
            // The part handle is sent by value; only the vector handle is updated by reference.
            NOVector_addPart(ref mHandler, mPart);
        }

        /// <summary>Add a new Part to the Vector using its ID (and not its reference).</summary>
        /// <param name="mPartID">The ID of the Part to be added.</param>
        public void addPartID(ushort mPartID)
        {
            // Part IDs are 16-bit, matching what getPartIDAtIndex returns.
            NOVector_addPartID(ref mHandler, mPartID);
        }

        /// <summary>Get the specific ID of the Vector element at the given `index` position inside the vector.</summary>
        public ushort getPartIDAtIndex(uint pIndex)
        {
            // pIndex is zero-based up to size() - 1. No range check is done here.
            return NOVector_getPartIDAtIndex(ref mHandler, pIndex);
        }

        /// <summary>Return the handle to the vector.</summary>
        public NOVectorHandler getHandler()
        {
            return mHandler;
        }

        /// <summary>Return the number of vector entries of a vector.</summary>
        public uint size()
        {
            // The count is read fresh from the native side on every call.
            return NOVector_size(ref mHandler);
        }
    }
}
