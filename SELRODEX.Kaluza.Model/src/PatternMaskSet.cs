using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// A boolean function of a gate's terminals, held as a sum of terms. Bit i of an event's
    /// pattern is set when the event lies in terminal i; a term accepts an event when the bits
    /// selected by its mask equal its pattern.
    /// </summary>
    internal sealed class PatternMaskSet
    {
        private readonly List<PatternMaskPair> _Pairs;

        private PatternMaskSet(int width, IEnumerable<PatternMaskPair> pairs)
        {
            Width = width;
            _Pairs = pairs.Distinct().ToList();
        }

        /// <summary>
        /// Creates the set accepting the events in terminal <paramref name="index"/>.
        /// </summary>
        public PatternMaskSet(int width, int index)
            : this(width, new[] { new PatternMaskPair(1u << index, 1u << index) })
        {
        }

        public int Width { get; private set; }

        public int Count { get { return _Pairs.Count; } }

        public bool IsEmpty { get { return _Pairs.Count == 0; } }

        public PatternMaskPair this[int index] { get { return _Pairs[index]; } }

        /// <summary>
        /// Gets the terminals that no term tests.
        /// </summary>
        public IEnumerable<int> UnusedBits
        {
            get
            {
                uint used = _Pairs.Aggregate(0u, (all, pair) => all | pair.Mask);
                return Enumerable.Range(0, Width).Where(bit => (used & (1u << bit)) == 0);
            }
        }

        public static PatternMaskSet Create(int width, IEnumerable<PatternMaskPair> pairs)
        {
            return new PatternMaskSet(width, pairs);
        }

        public PatternMaskSet Not()
        {
            return FromTable(Width, m => !Accepts(m));
        }

        public PatternMaskSet And(PatternMaskSet other)
        {
            int width = Math.Max(Width, other.Width);
            return FromTable(width, m => Accepts(m) && other.Accepts(m));
        }

        public PatternMaskSet Or(PatternMaskSet other)
        {
            int width = Math.Max(Width, other.Width);
            return FromTable(width, m => Accepts(m) || other.Accepts(m));
        }

        public PatternMaskSet Xor(PatternMaskSet other)
        {
            int width = Math.Max(Width, other.Width);
            return FromTable(width, m => Accepts(m) != other.Accepts(m));
        }

        /// <summary>
        /// Combines the terms pairwise (Quine-McCluskey) until no two differ in one bit, and keeps
        /// the terms that could not be combined: the prime implicants.
        /// </summary>
        public PatternMaskSet ReduceToPrimeImplicants()
        {
            uint full = FullMask(Width);
            var current = new HashSet<PatternMaskPair>(Minterms().Select(m => new PatternMaskPair(m, full)));
            var primes = new HashSet<PatternMaskPair>();
            while (current.Count > 0)
            {
                var next = new HashSet<PatternMaskPair>();
                var combined = new HashSet<PatternMaskPair>();
                var list = current.ToList();
                for (int i = 0; i < list.Count; i++)
                {
                    for (int j = i + 1; j < list.Count; j++)
                    {
                        if (list[i].Mask != list[j].Mask)
                            continue;
                        uint difference = list[i].Pattern ^ list[j].Pattern;
                        if (difference != 0 && (difference & (difference - 1)) == 0)
                        {
                            next.Add(new PatternMaskPair(list[i].Pattern & ~difference, list[i].Mask & ~difference));
                            combined.Add(list[i]);
                            combined.Add(list[j]);
                        }
                    }
                }
                primes.UnionWith(list.Where(pair => !combined.Contains(pair)));
                current = next;
            }
            return new PatternMaskSet(Width, primes.OrderBy(pair => pair.Mask).ThenBy(pair => pair.Pattern));
        }

        /// <summary>
        /// Gets the table of which of these terms (rows) covers which minterm of the originals
        /// (columns).
        /// </summary>
        public bool[,] IdentifyPrimeImplicants(PatternMaskSet originals)
        {
            List<uint> minterms = originals.Minterms().ToList();
            var table = new bool[_Pairs.Count, minterms.Count];
            for (int row = 0; row < _Pairs.Count; row++)
            {
                for (int column = 0; column < minterms.Count; column++)
                {
                    table[row, column] = (minterms[column] & _Pairs[row].Mask) == _Pairs[row].Pattern;
                }
            }
            return table;
        }

        /// <summary>
        /// Removes terminal <paramref name="bit"/>, moving the higher terminals down by one.
        /// </summary>
        public PatternMaskSet RemoveBit(int bit)
        {
            uint low = (1u << bit) - 1;
            Func<uint, uint> remove = value => (value & low) | ((value >> 1) & ~low);
            return new PatternMaskSet(Width - 1, _Pairs.Select(pair => new PatternMaskPair(remove(pair.Pattern), remove(pair.Mask))));
        }

        /// <summary>
        /// Adds one row a term, one entry a terminal: the mask entry is 1 where the term tests the
        /// terminal, the pattern entry 1 where it wants the event inside it.
        /// </summary>
        public void CollectPatternsAndMasks(ref List<int> patterns, ref List<int> masks)
        {
            foreach (PatternMaskPair pair in _Pairs)
            {
                for (int bit = 0; bit < Width; bit++)
                {
                    patterns.Add((int)((pair.Pattern >> bit) & 1));
                    masks.Add((int)((pair.Mask >> bit) & 1));
                }
            }
        }

        /// <summary>
        /// Writes the terms with the names of the gates at their bits, e.g. "(A AND NOT B) OR C".
        /// </summary>
        public string GetExpression(IList<Gate> gates)
        {
            var terms = _Pairs.Select(pair =>
            {
                var literals = Enumerable.Range(0, Width)
                    .Where(bit => (pair.Mask & (1u << bit)) != 0)
                    .Select(bit => ((pair.Pattern & (1u << bit)) != 0 ? string.Empty : "NOT ") + gates[bit].Name)
                    .ToList();
                return literals.Count > 1 && _Pairs.Count > 1 ? "(" + string.Join(" AND ", literals) + ")" : string.Join(" AND ", literals);
            });
            return string.Join(" OR ", terms);
        }

        private bool Accepts(uint minterm)
        {
            return _Pairs.Any(pair => (minterm & pair.Mask) == pair.Pattern);
        }

        private IEnumerable<uint> Minterms()
        {
            for (uint m = 0; m <= FullMask(Width); m++)
            {
                if (Accepts(m))
                    yield return m;
                if (m == uint.MaxValue)
                    break;
            }
        }

        private static PatternMaskSet FromTable(int width, Func<uint, bool> accepts)
        {
            uint full = FullMask(width);
            var pairs = new List<PatternMaskPair>();
            for (uint m = 0; m <= full; m++)
            {
                if (accepts(m))
                    pairs.Add(new PatternMaskPair(m, full));
            }
            return new PatternMaskSet(width, pairs);
        }

        private static uint FullMask(int width)
        {
            return width >= 32 ? uint.MaxValue : (1u << width) - 1;
        }
    }
}
