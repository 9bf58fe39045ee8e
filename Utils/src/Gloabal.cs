/*
 * Two delegate types for parameterless callbacks, one returning bool and one returning nothing.
 */
namespace Utils {
	public delegate bool BoolDelegate();

	public delegate void ProcDelegate();
}
