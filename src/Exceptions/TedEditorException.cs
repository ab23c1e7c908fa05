/*
 * Abstract base for the editor's exceptions; it carries only a message.
 */
using System;

namespace Welnevel.Ted.Editor.Exceptions
{
	public abstract class TedEditorException : Exception
	{
		protected TedEditorException(string message) : base (message)
		{}
	}
}
