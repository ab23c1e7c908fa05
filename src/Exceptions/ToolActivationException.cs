/*
 * Adds nothing to its base type except a caller-supplied message.
 */
namespace Welnevel.Ted.Editor.Exceptions
{
	public class ToolActivationException : TedEditorException
	{
		public ToolActivationException(string message) : base(message)
		{
		}
	}
}
