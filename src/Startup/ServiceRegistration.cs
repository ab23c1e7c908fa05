using Bootstrap.Extensions.StartupTasks;
using StructureMap;
using Welnevel.Ted.Editor.Services.API;
using Welnevel.Ted.Editor.Services.Impl;

namespace Welnevel.Ted.Editor.Startup
{
    /// <summary>
    /// Registers in the container the services that ViewModelFactory takes from it.
    /// </summary>
    public class ServiceRegistration : IStartupTask
    {
        public void Run()
        {
            ObjectFactory.Container.Configure(x => x.For<IGeometryService>().Singleton().Use<GeometryService>());
        }
    }
}
