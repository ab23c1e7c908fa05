/*
 * Reports a failure to load the legend with a fixed localized message and keeps the cause in
 * LegendException rather than InnerException.
 */
using System;
using Welnevel.Ted.Editor.Assets;

namespace Welnevel.Ted.Editor.Exceptions
{
	public class LegendLoadingException : TedEditorException
	{
		public Exception LegendException { get; private set; }

		public LegendLoadingException() : base(Messages.LegendLoadingFailed)
		{
		}
		
		public LegendLoadingException(Exception innerException) : this()
		{
			this.LegendException = innerException;
		}
	}
}
