/*
 * Maps selection types to menu leaves. A page can be registered under a single type or under every
 * non-empty OR-combination of several types. All keys of one registration share one RadialMenuLeaf
 * built with the stored base.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu
{
    class LeafDictionary : Dictionary<SelectionType, RadialMenuLeaf>
    {
        RadialMenuBase _Base;
        public LeafDictionary(RadialMenuBase _base)
        {
            _Base = _base;
        }

        /// <summary>
        /// One key goes through Dictionary.Add, which throws if that key already exists. Several
        /// keys go through SetCombination, which skips keys already taken, so earlier registrations
        /// win. For {A, B} the keys A, B and A|B are filled.
        /// </summary>
        public void Add(SelectionType[] keys, IRadialPage value)
        {
            if (keys.Length == 1)
            {
                this.Add(keys[0], new RadialMenuLeaf(_Base, value));
            }
            else
            {
                SetCombination(new RadialMenuLeaf(_Base, value), keys);
            }
        }

        private void SetCombination(RadialMenuLeaf leaf, params SelectionType[] types)
        {
            SetCombination(leaf, 0, SelectionType.None, types);
        }

        private void SetCombination(RadialMenuLeaf leaf, int index, SelectionType accumulator, SelectionType[] types)
        {
            if (index >= types.Length)
            {
                if (accumulator != SelectionType.None)
                {
                    if (!this.ContainsKey(accumulator))
                    {
                        this[accumulator] = leaf;
                    }
                }

                return;
            }

            SetCombination(leaf, index + 1, accumulator, types);
            SetCombination(leaf, index + 1, accumulator | types[index], types);
        }
    }
}
