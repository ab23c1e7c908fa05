using System;
using Welnevel.Ted.Editor.Assets;

namespace Welnevel.Ted.Editor.Exceptions
{
	/// <summary>
	/// Tato výjimka existuje proto, abychom uživateli dali vědět, že nenainstaloval spustitelný file ArcGIS Runtime.
	/// </summary>
    public class ArcGisRuntimeInitializationException : TedEditorException
	{
		/// <param name="arcGisRuntimeException">Výjimka, kterou hodil ArcGIS Runtime</param>
		public ArcGisRuntimeInitializationException(Exception arcGisRuntimeException) : base(string.Format(Messages.M018, arcGisRuntimeException.Message))
		{
		}
	}
}
