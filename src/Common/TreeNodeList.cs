using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ValleVik.Common
{
	/// <summary>
	/// Delegate for a handler function that takes in a node stack as first value
	/// A node stack is a list of all nodes between the root and the node
	/// in question.
	/// </summary>
	public delegate void ChildListChangedHandler(Stack<string> nodeNames, ListChangedEventArgs e);
}
