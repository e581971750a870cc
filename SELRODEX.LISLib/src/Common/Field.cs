/*
 * Represents one HL7 field value with its 1-based position and a label, and turns the value into
 * bytes using an encoding that starts as the one from MessageConvert.GetUTF8Encoding and can be
 * replaced. Segments store Fields in their arrays by Index and read Bytes when they serialize.
 */
using System;
using System.Text;

namespace SELRODEX.LISLib.Common
{
    public class Field
    {
        public const string Delimiter = "|";
        private string _Value;
        private string _Descript;
        private int _Index;

        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
            }
        }

        public string Descript
        {
            get
            {
                return _Descript;
            }
            set
            {
                _Descript = value;
            }
        }

        public int Index
        {
            get
            {
                return _Index;
            }
            set
            {
                _Index = value;
            }
        }

        private Encoding _Codec = MessageConvert.GetUTF8Encoding();

        public Field(int index, string value, string descript)
        {
            _Value = value;
            _Descript = descript;
            _Index = index;

        }

        /// <summary>
        /// This property can only be set. Set it before reading Bytes if the value must be encoded
        /// with a different encoding.
        /// </summary>
        public System.Text.Encoding Codec
        {
            set
            {
                _Codec = value;
            }
        }

        /// <summary>
        /// Value must not be null when Bytes is read, because Encoding.GetBytes(string) throws
        /// ArgumentNullException for null.
        /// </summary>
        public byte[] Bytes
        {
            get
            {
                return _Codec.GetBytes(_Value);
            }
        }

    }
}
