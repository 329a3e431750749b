/*
 * Declares a delegate type taking one integer argument.
 */
namespace ValleVik.Common
{
	internal delegate void Changed(int i);
}
