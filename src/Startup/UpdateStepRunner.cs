using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Bootstrap;
using Bootstrap.Extensions.StartupTasks;
using Welnevel.Ted.Editor.Startup.UpdateSteps;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Wpf.Core.Helpers;

namespace Welnevel.Ted.Editor.Startup
{
    public class UpdateStepRunner : IStartupTask
    {
        public void Run()
        {
            var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;

            var lastAppliedStepsConfigPath = Path.Combine(ApplicationDataDirectoryProvider.GetUserAppDataPath(), "update-steps.config");


            var lastAppliedStepsVersion = new Version(0, 0, 0, 0);

            if (File.Exists(lastAppliedStepsConfigPath))
            {
                using (var sr = File.OpenText(lastAppliedStepsConfigPath))
                {
                    Version parsedVersion;
                    if (Version.TryParse(sr.ReadLine(), out parsedVersion))
                    {
                        lastAppliedStepsVersion = parsedVersion;
                    }
                }
            }

            var updateSteps =
                Assembly.GetEntryAssembly().GetTypes()
                    .Where(x => x.IsConcrete() && x.GetInterfaces().Contains(typeof (IUpdateStep)))
                    .Select(Activator.CreateInstance)
                    .Cast<IUpdateStep>()
                        .ToList()
                    .Where(x => x.TargetVersion <= currentVersion && x.TargetVersion > lastAppliedStepsVersion)
                    .OrderBy(x => x.TargetVersion);

            foreach (var updateStep in updateSteps)
            {
                updateStep.Apply();
            }

            // When an older or equal version is running, nothing is written, so the higher
            // recorded version is kept.
            if (currentVersion > lastAppliedStepsVersion)
            {
                if (File.Exists(lastAppliedStepsConfigPath))
                {
                    File.Delete(lastAppliedStepsConfigPath);
                }
                using (var sw = File.CreateText(lastAppliedStepsConfigPath))
                {
                    sw.Write(currentVersion);
                }
            }

        }

        public void Reset()
        {
        }
    }
}
