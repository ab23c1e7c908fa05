// Stand-in for the ArcGIS Runtime SDK for WPF 10.x (ESRI.ArcGIS.Client.Tasks), written from this program's calls.
using System;
using System.Collections.Generic;

namespace ESRI.ArcGIS.Client.Tasks
{
	public enum GeometryType { Point, MultiPoint, Polyline, Polygon }

	public class TaskFailedEventArgs : EventArgs
	{
		public TaskFailedEventArgs(Exception error) { Error = error; }
		public Exception Error { get; }
	}

	public class OutFields : List<string> { }
}
