using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace SELRODEX.Kaluza.UI.Sheet.Output
{
    /// <summary>
    /// Writes frames into one animated GIF file: Start opens the file, AddFrame appends an image
    /// with the delay and repeat set before the first frame, Finish closes the file. Each frame is
    /// encoded by System.Drawing's GIF encoder and keeps its own colour table.
    /// </summary>
    internal class AnimatedGifEncoder
    {
        private Stream _Output;
        private int _Delay;
        private int _Repeat = -1;
        private bool _FirstFrame = true;

        /// <summary>
        /// Opens the file that the frames are written to.
        /// </summary>
        public void Start(string file)
        {
            _Output = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None);
            _FirstFrame = true;
        }

        /// <summary>
        /// The time each following frame is shown, in milliseconds; the file holds hundredths of a
        /// second.
        /// </summary>
        public void SetDelay(int milliseconds)
        {
            _Delay = (int)Math.Round(milliseconds / 10.0);
        }

        /// <summary>
        /// 0 plays the animation endlessly, a positive count repeats it that many times and -1
        /// plays it once.
        /// </summary>
        public void SetRepeat(int repeat)
        {
            _Repeat = repeat;
        }

        public void AddFrame(Image image)
        {
            byte[] gif;
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Gif);
                gif = stream.ToArray();
            }

            // Logical screen descriptor after the 6-byte signature: the frame's global colour
            // table, if any, becomes its local table.
            int packed = gif[10];
            int tableLength = (packed & 0x80) != 0 ? 3 << ((packed & 7) + 1) : 0;
            int tableBits = packed & 7;
            int globalTable = 13;
            int position = globalTable + tableLength;

            if (_FirstFrame)
            {
                _Output.Write(new[] { (byte)'G', (byte)'I', (byte)'F', (byte)'8', (byte)'9', (byte)'a' }, 0, 6);
                // Same screen size, no global colour table.
                _Output.Write(gif, 6, 4);
                _Output.Write(new byte[] { 0, 0, 0 }, 0, 3);
                if (_Repeat >= 0)
                {
                    _Output.Write(new byte[] { 0x21, 0xFF, 11 }, 0, 3);
                    _Output.Write(System.Text.Encoding.ASCII.GetBytes("NETSCAPE2.0"), 0, 11);
                    _Output.Write(new byte[] { 3, 1, (byte)(_Repeat & 0xFF), (byte)(_Repeat >> 8), 0 }, 0, 5);
                }
                _FirstFrame = false;
            }

            // Graphic control extension: the delay, no transparency, no disposal.
            _Output.Write(new byte[] { 0x21, 0xF9, 4, 0, (byte)(_Delay & 0xFF), (byte)(_Delay >> 8), 0, 0 }, 0, 8);

            while (position < gif.Length && gif[position] != 0x2C)
            {
                if (gif[position] != 0x21)
                {
                    throw new InvalidDataException("The frame holds no image.");
                }
                // The encoder's own extensions are left out.
                position += 2;
                position = SkipSubBlocks(gif, position);
            }

            int imagePacked = gif[position + 9];
            _Output.WriteByte(0x2C);
            _Output.Write(gif, position + 1, 8);
            if ((imagePacked & 0x80) != 0)
            {
                int localLength = 3 << ((imagePacked & 7) + 1);
                _Output.WriteByte((byte)imagePacked);
                _Output.Write(gif, position + 10, localLength);
                position += 10 + localLength;
            }
            else
            {
                _Output.WriteByte((byte)(0x80 | (imagePacked & 0x40) | tableBits));
                _Output.Write(gif, globalTable, tableLength);
                position += 10;
            }

            // LZW minimum code size, then the data sub-blocks up to their terminator.
            int dataEnd = SkipSubBlocks(gif, position + 1);
            _Output.Write(gif, position, dataEnd - position);
        }

        /// <summary>
        /// Writes the trailer and closes the file.
        /// </summary>
        public void Finish()
        {
            if (_Output == null)
            {
                return;
            }
            _Output.WriteByte(0x3B);
            _Output.Dispose();
            _Output = null;
        }

        private static int SkipSubBlocks(byte[] gif, int position)
        {
            while (gif[position] != 0)
            {
                position += gif[position] + 1;
            }
            return position + 1;
        }
    }
}
