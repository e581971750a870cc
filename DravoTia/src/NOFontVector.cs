namespace DravoTia
{
    /// <summary><para>Vector of fonts as input/output for some API calls.</para><para>For each font inside of the vector the funtion elementAt(i) has to be called. </para><para>An instance of font will be returned for each reference.</para></summary>
    public class NOFontVector : NOVector
    {
        /// <summary>Return an content reference to an NOFont  at a specific index.</summary>
        public NOFont elementAt(uint pIndex)
        {
            NOFont vector = new NOFont();
            // The handle is built locally rather than from a native lookup. It takes the vector's
            // package, the ID at pIndex, and type 9, which matches Part.Type.Font.
            vector.mHandler = NOHandler_empty();
            vector.mHandler.mPackage = mHandler.mPackage;
            vector.mHandler.mID = getPartIDAtIndex(pIndex);
            // 9 must stay equal to Part.Type.Font, or the native side will treat the part as a
            // different type.
            vector.mHandler.mType = (uint)9;
            return vector;
        }
    }
}
