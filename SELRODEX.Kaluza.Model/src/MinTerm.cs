using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SELRODEX.Kaluza.Model {
   /// <summary>
   /// Represent a boolean representation of a gate as minterms.
   /// <para>Minterms are used when applying boolean logic to gate acceptance.</para>
   /// </summary>
   public class MinTerms {
      /// <summary>
      /// Static and incremented without locking, so revisions are unique only if instances are
      /// created from one thread at a time.
      /// </summary>
      private static Int32 RevisionCounter = 0;

      /// <summary>
      /// Gets a read only collection of gates that owns this minterm.
      /// </summary>
      public ReadOnlyCollection<Gate> Gates { get; private set; }
      /// <summary>
      /// Gets a read only collection of patterns in this minterm.
      /// </summary>
      public ReadOnlyCollection<Int32> Patterns { get; private set; }
      /// <summary>
      /// Gets a read only collection of masks in this minterm.
      /// </summary>
      public ReadOnlyCollection<Int32> Masks { get; private set; }
      /// <summary>
      /// Gets the state of the minterm. Current options are Nothing, Everything, Partial and Invalid.
      /// </summary>
      public MinTermState State { get; private set; }
      /// <summary>
      /// Gets the current revision number of this minterm.
      /// </summary>
      public Int32 Revision { get; private set; }

      /// <summary>
      /// Initializes a new instance of the MinTerms class. Minimize and reduce the
      /// patterns and masks to minterms within a 'protocol'. 
      /// </summary>
      internal MinTerms(GateTerminalCollection terminals,
                        PatternMaskSet set,
                        Protocol protocol,
                        DataSetRef ds,
                        String forGate) {
         // Every instance, blank or not, takes a fresh revision, so consumers can detect any
         // rebuild by comparing revisions.
         Revision = RevisionCounter++;
         // Present gates involved in the attached expression for comparison later.
         List<Gate> original = terminals.GetGates(protocol, ds).ToList();

         // Create a minimized and optimized version of the set.
         PatternMaskSet optimized = Optimize(set);
         // If the terms are empty, then no IDs were set and we represent them here.
         if (optimized.IsEmpty) {
            // An empty optimized set means no event can be accepted. ExpressionText is set only on
            // the Nothing and Ungated paths and the Partial path; the inverse-gating path keeps
            // the text from before.
            InitializeBlank(MinTermState.Nothing);
            _ExpressionText = "<Empty>";
            return;
         }
         // The terms must not be empty at this point.  The code below henceforth
         // must not fail on this basis.

         // Reduce the set to gates that matter
         // This entails sorting the unused bits into descending order and
         // then deleting the terms that represent their by name.
         // When deleting we must also delete the original identity so that the 
         // masks line up propperly.
         List<Int32> unusedBits = optimized.UnusedBits.OrderByDescending(a => a).ToList();
         // Bits are removed highest first, because removing a bit shifts every higher index down
         // by one. For example, removing unused bits 1 and 3 ascending would then remove what was
         // bit 4.
         foreach (Int32 unused in unusedBits) {
            // original and optimized must lose the same index together so gate i stays aligned
            // with bit i.
            original.RemoveAt(unused);
            optimized = optimized.RemoveBit(unused);
         }
         // Check to see whether all of the bits were unused.  
         if (original.Count == 0) {
            // Not gated at all - accept everything
            InitializeBlank(MinTermState.Everything);
            _ExpressionText = "<Ungated>";
            return;
         }
         // Generate the expression at this point so that it is not influenced by
         // the exclusion of the forGate bit later.
         _ExpressionText = optimized.GetExpression(original);

         // Remove the designed gate
         Int32 designated = terminals.IndexOf(forGate);
         // The designated index comes from the terminal collection, but is applied after unused
         // bits were removed. It only lines up if no unused bit came before it.
         if (designated >= 0) {
            original.RemoveAt(designated);
            optimized = optimized.RemoveBit(designated);
         }
         // Check to see whether all of the terms had been set to 'gated by this gate'
         // If so, then accept everything
         if (original.Count == 0) {
            // Inverse gating
            InitializeBlank(MinTermState.Everything);
            return;
         }
         
         // Now, extract the patterns and masks and finish by populating the lists
         // available to ID Sets.
         List<Int32> patterns = new List<Int32>();
         List<Int32> masks = new List<Int32>();
         // Each term is a row of one entry per gate: Masks[t * Gates.Count + i] is 1 where term t
         // tests gate i, Patterns[t * Gates.Count + i] 1 where it wants the event inside it.
         optimized.CollectPatternsAndMasks(ref patterns, ref masks);
         State = MinTermState.Partial;
         // Gates stays parallel to the entries of each row, so gate i is entry i of every term.
         Gates = original.AsReadOnly();
         Patterns = patterns.AsReadOnly();
         Masks = masks.AsReadOnly();
      }

      /// <summary>
      /// Initializes a new instance of the MinTerms class.
      /// </summary>
      public MinTerms() {
         Revision = RevisionCounter++;
         // The public constructor always yields Invalid with empty lists and a null
         // ExpressionText.
         InitializeBlank(MinTermState.Invalid);
      }

      private void InitializeBlank(MinTermState state) {
         State = state;
         Gates = new List<Gate>().AsReadOnly();
         Patterns = new List<Int32>().AsReadOnly();
         Masks = new List<Int32>().AsReadOnly();
      }

      String _ExpressionText;
      /// <summary>
      /// ExpressionText is the string representation of the logical relationships in the set
      /// of terminals that parameterize these MinTerms.
      /// </summary>
      public String ExpressionText { get { return _ExpressionText; } }

      /// <summary>
      /// Get the minimized minterms representing the supplied set
      /// </summary>
      private static PatternMaskSet Optimize(PatternMaskSet set) {
         // The input set is returned unchanged when empty, otherwise a new reduced set.
         PatternMaskSet result = set;
         // Empty sets always reduce to empty, so those don't need to be optimized
         if (set.IsEmpty == false) {
            // First, get the implicant values
            PatternMaskSet primeImplicants = set.ReduceToPrimeImplicants();
            // Second reduce the set of prime implicants to subset which cover all combinations
            // covered by the starting set
            result = ReducePrimeImplicantsToSubset(primeImplicants, set);
         }
         return result;
      }

      /// <summary>
      /// Reduce PIs to subset of PIs covering all minterms
      /// </summary>
      private static PatternMaskSet ReducePrimeImplicantsToSubset(PatternMaskSet terms, PatternMaskSet originals) {
         // Generate false matrix of PIs x originals
         Boolean[,] piTable = terms.IdentifyPrimeImplicants(originals);
         // This new list will contain the final set of PIs
         List<PatternMaskPair> newPairs = new List<PatternMaskPair>();
         // Each pass removes one implicant, clearing the columns it covers, so the loop ends once
         // no true cell is left.
         Boolean done = false;
         while (done == false) {
            // Gather all essential PIs into the new PIs list, and eliminate the minterms that
            // they cover from consideration
            Int32 essential = ExtractEssentialImplicant(piTable);
            if (essential != -1) {
               // Essential implicants come first because they are the only cover for some minterm
               // and must be in any minimal result.
               newPairs.Add(terms[essential]);
            }
            else {
               // Now, gather all PI's that cover the most remaining minterms into the new PIs list, and again
               // eliminate the covered minterms
               Int32 largest = ExtractLargestImplicant(piTable);
               if (largest != -1) {
                  // With no essential one left, a greedy choice of the widest remaining implicant
                  // is used. This gives a small cover but not always a minimum one.
                  newPairs.Add(terms[largest]);
               }
               else {
                  done = true;
               }
            }
         }
         return PatternMaskSet.Create(terms.Width, newPairs);
      }

      private static Int32 ExtractEssentialImplicant(Boolean[,] table) {
         // Iterate the minterm columns looking for single true values in the table
         for (Int32 minterm = 0; minterm < table.GetLength(1); minterm++) {
            Int32 implicant = -1;
            for (Int32 subset = 0; subset < table.GetLength(0); subset++) {
               if (table[subset, minterm]) {
                  if (implicant == -1) {
                     implicant = subset;
                  }
                  else {
                     // There is already a match! bail here
                     implicant = -1;
                     // A column with two or more true cells is not essential; resetting to -1
                     // means it is skipped.
                     break;
                  }
               }
            }
            if (implicant != -1) {
               // We found one - this column only has a single true value
               // Prune the code so that that essential implicant stays in the
               // results, and mark its pi table row false so that the following
               // code will not process that line.
               ExtractImplicant(table, implicant);
               return implicant;
            }
         }
         return -1;
      }

      /// <summary>
      /// Clears every minterm column this implicant covers, including the implicant's own row
      /// cells, so later passes count only uncovered minterms.
      /// </summary>
      private static void ExtractImplicant(Boolean[,] table, Int32 implicant) {
         for (Int32 minterm = 0; minterm < table.GetLength(1); minterm++) {
            if (table[implicant, minterm]) {
               for (Int32 subset = 0; subset < table.GetLength(0); subset++) {
                  // Clear the column so that no other solutions will select on this subset
                  table[subset, minterm] = false;
               }
            }
         }
      }

      private static Int32 ExtractLargestImplicant(Boolean[,] table) {
         Int32 bestCount = 0;
         Int32 bestIndex = -1;
         for (Int32 subset = 0; subset < table.GetLength(0); subset++) {
            // How many minterms are represented in the pi?
            Int32 trueCount = 0;
            for (Int32 minterm = 0; minterm < table.GetLength(1); minterm++) {
               if (table[subset, minterm]) trueCount++;
            }
            // Is this more than any other?
            if (trueCount > bestCount) {
               bestCount = trueCount;
               bestIndex = subset;
            }
         }
         if (bestIndex != -1) {
            ExtractImplicant(table, bestIndex);
            return bestIndex;
         }
         return -1;
      }
   }

   internal struct PatternMaskPair : IEquatable<PatternMaskPair>
   {
      public PatternMaskPair(UInt32 pattern, UInt32 mask)
         : this()
      {
         Pattern = pattern;
         Mask = mask;
      }

      public override Boolean Equals(Object obj)
      {
         if (!(obj is PatternMaskPair)) return false;
         return Equals((PatternMaskPair)obj);
      }

      public Boolean Equals(PatternMaskPair other)
      {
         return Pattern == other.Pattern && Mask == other.Mask;
      }

      public override Int32 GetHashCode()
      {
         // Pairs with swapped pattern and mask share a hash; this is allowed because equality also
         // compares each field.
         return unchecked((Int32)(Pattern ^ Mask));
      }

      public static Boolean operator ==(PatternMaskPair pair1, PatternMaskPair pair2) {
         return pair1.Equals(pair2);
      }

      public static Boolean operator !=(PatternMaskPair pair1, PatternMaskPair pair2) {
         return !pair1.Equals(pair2);
      }

      public UInt32 Pattern { get; set; }

      public UInt32 Mask { get; set; }
   }
}
