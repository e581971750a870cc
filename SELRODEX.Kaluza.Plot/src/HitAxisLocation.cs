/*
 * Reports which part of an axis a hit test landed on: None, Label or Thumb.
 */
namespace SELRODEX.Kaluza.Plot
{
	public enum HitAxisLocation
	{
		None,
		Label,
		Thumb
	}
}
