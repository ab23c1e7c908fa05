/*
 * The failure reason is both the exception message and OpeningFailureReason.
 */
using Welnevel.Ted.Editor.Assets;

namespace Welnevel.Ted.Editor.Exceptions
{
	public class ProjectOpeningException : TedEditorException
	{
		public string OpeningFailureReason { get; private set; }

		public ProjectOpeningException(string failureReason) : base(failureReason)
		{
			OpeningFailureReason = failureReason;
		}
	}
}
