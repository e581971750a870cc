using System.Windows;

namespace SELRODEX.Kaluza.Plot {
	/// <summary>
	/// Argumentos de evento roteado para ser usado no thumb que tem o angulo do widget.
	/// </summary>
	public class AngledThumbRoutedEventArgs : RoutedEventArgs {
		/// <summary>
		/// Construtor do evento.
		/// </summary>
		/// <param name="offsetX">offset horizontal</param>
		/// <param name="offsetY">offset vertical</param>
		/// <param name="startsNewInteraction">Indica se um nova iteranção com thumb começou, começa em true e fica false nas interações seguintes.</param>
		public AngledThumbRoutedEventArgs(double offsetX, double offsetY, bool startsNewInteraction) {
			OffsetX = offsetX;
			OffsetY = offsetY;
			// Only the first event of a drag carries true, so handlers can capture the starting
			// state once and apply later offsets to it.
			StartsNewInteraction = startsNewInteraction;
		}

		/// <summary>
		/// Offset horizontal
		/// </summary>
		public double OffsetX { get; private set; }

		/// <summary>
		/// Offset vertical
		/// </summary>
		public double OffsetY { get; private set; }

		/// <summary>
		/// Indica se um nova iteranção com thumb começou, começa em true e fica false nas interações seguintes.
		/// </summary>
		public bool StartsNewInteraction { get; private set; }
	}
}
