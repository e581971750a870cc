using System;
using SELRODEX.Kaluza.Core;



namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Provides a mechanism for storing simple state flags.
    /// </summary>
    public sealed class BitField : IEquatable<BitField>
    {
        #region Private Fields

        private int _Value;

        #endregion

         #region Public Properties

        /// <summary>
        /// Gets the underlying value represented by this instance.
        /// </summary>
        internal int Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        #endregion







        #region IEquatable<BitField> Members

        /// <summary>
        /// Implements value-based equality semantics for IEquatable (generic) interface.
        /// </summary>
        /// <param name="other">The object to compare with the current object.</param>
        /// <returns><c>True</c> is the specified object is equal to the current object; othwerwise, <c>false</c>.</returns>
        public bool Equals(BitField other)
        {
            return (other != null) &&
                ( _Value == other._Value)
                ; 
        }

        #endregion



        #region Object Virtual Functions Overrides
 
        /// <summary>
        /// Implements value-based equality semantics for <see cref="Object.Equals"/>.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns><c>True</c> is the specified object is equal to the current object; othwerwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
           
            return Equals(obj as BitField);
        }


        /// <summary>
        /// Serves as a hash function for a particular type, suitable for use in hashing algorithms and data structures 
        /// like a hash table.
        /// </summary>
        /// <returns>A hash code for the current <see cref="Object"/>.</returns>
        public override int GetHashCode()
        {
            return _Value;
        }

        #endregion



        #region Constructor & Cleanup

        
          /// <summary>
          /// Starts with the given masks ORed together. With no masks, all bits are off.
          /// </summary>
          internal BitField(params int [] masks)
        {
            this.Reset(masks);
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Resets a value that indicates if all bitfields are OFF.
        /// </summary>
        internal void Clear()
        {
            _Value = 0;
        }


        /// <summary>
        /// Copy the Bitfield to another bitfield
        /// </summary>
        /// <param name="other"></param>
        internal void CopyTo(BitField other)
        {
            other._Value = this._Value; 
        }

        /// <summary>
        /// Returns a value indicating if the specified bitmask is set or not.
        /// </summary>
        /// <param name="mask">The bit mask to check.</param>
        /// <returns><c>True</c> if the specified bitmask is ON; otherwse, <c>False</c>.</returns>
        internal bool Get(int mask)
        {
            // True if any bit of the mask is set. A mask of 0 always gives false.
            return ((_Value & mask) != 0) ? true : false;
        }


        /// <summary>
        /// Sets specified bit masks into their default states.
        /// </summary>
        /// <param name="masks">The masks that will be reset.</param>
        internal void Reset(params int[] masks)
        {
            // Clears the value before ORing, so earlier bits do not carry over. For example,
            // Reset(1, 4) gives 5.
            _Value = 0;

            for (int i = 0; i < masks.Length; i++)
            {
                _Value |= masks[i];
            }
        }

        /// <summary>
        /// Sets or resets a specified bit mask.
        /// </summary>
        /// <param name="mask">The mask that will be mofified.</param>
        /// <param name="value">The new value of the bit.</param>
        internal void Set(int mask, bool value)
        {
            // Only the bits in the mask change. For example, with a value of 5, Set(1, false)
            // gives 4.
            _Value = (value) ? (_Value | mask) : (_Value & ~mask);
        }

        #endregion
    }
}
