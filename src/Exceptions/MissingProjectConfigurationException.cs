/*
 * Names the missing project setting, both in the message and in MissingFieldName.
 */
using Welnevel.Ted.Editor.Assets;

namespace Welnevel.Ted.Editor.Exceptions
{
	public class MissingProjectConfigurationException : TedEditorException
	{
		public string MissingFieldName { get; private set; }
		
		public MissingProjectConfigurationException(string missingFieldName) : this(missingFieldName, string.Format(Messages.M045, missingFieldName))
		{}

		/// <summary>
		/// The message is a format template whose {0} receives the field name. The one-argument
		/// constructor first builds that message from M045.
		/// </summary>
		public MissingProjectConfigurationException(string missingFieldName, string message) : base(string.Format(message, missingFieldName))
		{
			MissingFieldName = missingFieldName;
		}
	}
}
