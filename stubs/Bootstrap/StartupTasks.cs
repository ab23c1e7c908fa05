// Stand-in for the Bootstrapper start-up task extension (Bootstrap.Extensions.StartupTasks),
// written from this program's calls: IStartupTask.Run, StartupTasks() and Start().
using System;
using System.Linq;
using System.Reflection;

namespace Bootstrap.Extensions.StartupTasks
{
    public interface IStartupTask
    {
        void Run();
    }

    public static class StartupTasksExtension
    {
        public static StartupTasksRunner StartupTasks(this BootstrapperExtensions extensions)
        {
            return new StartupTasksRunner();
        }
    }

    public class StartupTasksRunner
    {
        /// <summary>
        /// Creates each concrete start-up task of the entry assembly with its parameterless
        /// constructor and runs it; the first exception stops the rest.
        /// </summary>
        public void Start()
        {
            var taskTypes = Assembly.GetEntryAssembly().GetTypes()
                .Where(x => x.IsClass && !x.IsAbstract && typeof(IStartupTask).IsAssignableFrom(x));

            foreach (var taskType in taskTypes)
            {
                ((IStartupTask)Activator.CreateInstance(taskType)).Run();
            }
        }
    }
}
