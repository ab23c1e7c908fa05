/*
 * Reports a local server failure for a changeset. Whether the message carries details depends on a
 * setting that is read once, when the type is first used.
 */
using ESRI.ArcGIS.Client.Local;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;

namespace Welnevel.Ted.Editor.Exceptions
{
    public class LocalArcGisServerException : TedEditorException
    {
		private static readonly bool ShowExceptionFullDetail;

		static LocalArcGisServerException()
		{
			// The setting is read only once, so changing it takes effect for this type only in a
			// new process.
			ShowExceptionFullDetail = ConfigurationHelper.GetBool("ShowExceptionFullDetail");
		}
	    
	    public LocalArcGisServerException(int changesetId, LocalServerException exception) : base(CreateErrorMessage(changesetId, exception, ShowExceptionFullDetail))
	    {
	    }

	    private static string CreateErrorMessage(int changesetId, LocalServerException exception, bool showExceptionFullDetail)
	    {
		    // When the setting is true, M100 receives the changeset id and the exception, which
		    // string.Format renders through ToString. Otherwise the generic M101 is used without
		    // details.
		    if (showExceptionFullDetail)
		    {
			    return string.Format(Messages.M100, changesetId, exception);
		    }
		    else
		    {
			    return Messages.M101;
		    }
	    }
    }
}
