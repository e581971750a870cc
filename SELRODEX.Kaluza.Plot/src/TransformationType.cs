/*
 * Transformation choices Log, Linear and Logicle, with Undefined first so it is zero and the
 * default.
 */
namespace SELRODEX.Kaluza.Plot
{
	public enum TransformationType
	{
		Undefined,
		Log,
		Linear,
		Logicle
	}
}
