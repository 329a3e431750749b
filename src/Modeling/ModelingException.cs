/*
 * Base for modeling errors, with a fixed default message when none is given.
 */
using ValleVik.Common;

namespace ValleVik.Modeling {
	abstract class ModelingException : JALTETORException {
		public ModelingException() : base("No messsage") { }
		public ModelingException(string msg) : base(msg) { }
	}
}
