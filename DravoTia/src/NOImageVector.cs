namespace DravoTia
{
    /// <summary><para>Vector of images as input/output for some API calls.</para><para>For each image inside of the vector the funtion elementAt(i) has to be called. An instance of image will be returned for each reference.</para></summary>
    public class NOImageVector : NOVector
    {
        /// <summary>Return an NOImage  reference at a specific index.</summary>
        public NOImage elementAt(uint pIndex)
        {
            NOImage image = new NOImage();
            // Built like the font version, but with type 10, which matches Part.Type.Image.
            image.mHandler = NOHandler_empty();
            image.mHandler.mPackage = mHandler.mPackage;
            image.mHandler.mID = getPartIDAtIndex(pIndex);
            // The type must stay Part.Type.Image (10).
            image.mHandler.mType = (uint)Part.Type.Image;
            return image;
        }
    }
}
