/*
 * Declares the event handler signature used to report IO progress.
 */
namespace ValleVik{
	public delegate void IOProcessEventHandler(object sender, IOProgressEventArgs e);
}
