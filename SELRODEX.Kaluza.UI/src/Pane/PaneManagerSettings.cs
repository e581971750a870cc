/*
 * Holds a snapshot of a PaneManager layout: its width and height, per-element row sizes and
 * visibilities in two lists matched by index, whether the display pane is shown, and the width to
 * restore when it opens. The list lengths are fixed at construction. Setters only replace entries
 * at existing indices and throw ArgumentOutOfRangeException outside them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.UI.Pane
{
	public class PaneManagerSettings
	{
		private readonly List<double> ElementSizes;
		private readonly List<bool> ElementVisibility;

		/// <summary>
		/// Both sequences are copied into new lists, so later changes to the caller's collections
		/// aren't seen, and unequal lengths throw. If no element is visible, including when there
		/// are no elements at all, the display pane flag is forced to false regardless of the
		/// argument.
		/// </summary>
		public PaneManagerSettings(double paneManagerWidth, double paneManagerHeight, IEnumerable<double> elementSizes, IEnumerable<bool> elementVisibility, bool displayPaneVisibility, double displayPaneExtendedSize)
		{
			if (elementSizes == null) { throw new ArgumentNullException("elementSizes"); }
			if (elementVisibility == null) { throw new ArgumentNullException("elementVisibility"); }

			if (elementSizes.Count() != elementVisibility.Count())
			{
				throw new InvalidOperationException("sizes and visibilities must be same length");
			}

			PaneManagerWidth = paneManagerWidth;
			PaneManagerHeight = paneManagerHeight;

			ElementSizes = new List<double>(elementSizes);
			ElementVisibility = new List<bool>(elementVisibility);

			DisplayPaneVisibility = displayPaneVisibility;
			DisplayPaneExtendedSize = displayPaneExtendedSize;

			if (!ElementVisibility.Any(V => V))
			{
				DisplayPaneVisibility = false;
			}
		}

		public double PaneManagerWidth { get; private set; }
		public double PaneManagerHeight { get; private set; }

		public int ElementCount
		{
			get
			{
				return ElementSizes.Count;
			}
		}

		public double GetElementSize(int index)
		{
			if (index < 0 || index >= ElementSizes.Count) { throw new ArgumentOutOfRangeException("index"); }
			return ElementSizes[index];
		}

		internal void SetElementSize(int index, double size)
		{
			//To clients of this class, this will look readonly. However,
			//a PaneManager is allowed to set the sizes.
			if (index < 0 || index >= ElementSizes.Count) { throw new ArgumentOutOfRangeException("index"); }
			ElementSizes[index] = size;
		}

		public bool GetElementVisibility(int index)
		{
			if (index < 0 || index >= ElementVisibility.Count) { throw new ArgumentOutOfRangeException("index"); }
			return ElementVisibility[index];
		}

		/// <summary>
		/// Unlike SetElementSize, this is public, so any holder of the settings can change a
		/// visibility entry.
		/// </summary>
		public void SetElementVisibility(int index, bool visibility)
		{
			if (index < 0 || index >= ElementVisibility.Count) { throw new ArgumentOutOfRangeException("index"); }
			ElementVisibility[index] = visibility;
		}

		public bool DisplayPaneVisibility { get; private set; }

		public double DisplayPaneExtendedSize { get; private set; }
	}
}
