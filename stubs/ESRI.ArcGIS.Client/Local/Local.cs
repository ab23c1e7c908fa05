// Stand-in for the ArcGIS Runtime SDK for WPF 10.x (ESRI.ArcGIS.Client.Local), written from this program's calls.
using System;
using System.IO;
using System.Threading.Tasks;

namespace ESRI.ArcGIS.Client.Local
{
	public enum LocalServiceStatus { Stopped, Started, Ready }

	public class LocalServerException : Exception
	{
		public LocalServerException(string message) : base(message) { }
	}

	/// <summary>A feature service over a map package. The package is not read: the service starts at once, empty.</summary>
	public class LocalFeatureService
	{
		private LocalFeatureService(string path) { Path = path; }

		internal string Path { get; }
		public LocalServiceStatus Status { get; private set; }
		public Exception Error { get; private set; }
		internal string Url => "local/" + System.IO.Path.GetFileNameWithoutExtension(Path) + "/FeatureServer";

		public static Task<LocalFeatureService> GetServiceAsync(string path, int maxRecords)
		{
			if (!File.Exists(path)) throw new LocalServerException($"Map package '{path}' was not found.");
			return Task.FromResult(new LocalFeatureService(path) { Status = LocalServiceStatus.Started });
		}

		public void Stop() => Status = LocalServiceStatus.Stopped;
	}

	/// <summary>One feature class of a local feature service; it starts with no features.</summary>
	public class ArcGISLocalFeatureLayer : FeatureLayer
	{
		public ArcGISLocalFeatureLayer() { }

		public ArcGISLocalFeatureLayer(LocalFeatureService service, string layerName)
		{
			Service = service;
			Url = service.Url + "/" + layerName;
		}

		public LocalFeatureService Service { get; set; }

		protected override Exception GetInitializationFailure() =>
			Service == null ? new LocalServerException($"Layer '{DisplayName}' has no local feature service.")
			: Service.Status != LocalServiceStatus.Started ? new LocalServerException($"Service '{Service.Path}' is {Service.Status}.")
			: null;

		protected override Exception GetSaveFailure() =>
			base.GetSaveFailure() ?? (Service.Status != LocalServiceStatus.Started ? new LocalServerException($"Service '{Service.Path}' is {Service.Status}.") : null);
	}
}
