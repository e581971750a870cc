namespace DravoTia
{
    /// <summary><para>Vector of fonts as input/output for some API calls.</para><para>For each font inside of the vector the funtion elementAt(i) has to be called. </para><para>An instance of font will be returned for each reference.</para></summary>
    public class NOFontVector : NOVector
    {
        /// <summary>Return an content reference to an NOFont  at a specific index.</summary>
        public NOFont elementAt(uint pIndex)
        {
            NOFont font = new NOFont();
            // The handle is built locally rather than from a native lookup. It takes the vector's
            // package, the ID at pIndex, and type 9, which matches Part.Type.Font.
            font.mHandler = NOHandler_empty();
            font.mHandler.mPackage = mHandler.mPackage;
            font.mHandler.mID = getPartIDAtIndex(pIndex);
            // The type must stay Part.Type.Font (9), or the native side will treat the part as a
            // different type.
            font.mHandler.mType = (uint)Part.Type.Font;
            return font;
        }
    }
}
