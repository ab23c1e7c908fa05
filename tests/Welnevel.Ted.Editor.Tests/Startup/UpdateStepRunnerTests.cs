/*
 * Makes this test assembly the entry assembly, so the Bootstrapper's start-up tasks find
 * RunnerOfThisAssembly, and the runner finds the Step subclasses below. Each applied step appends
 * its TargetVersion to the shared Applied list. Each case first writes or removes the
 * recorded-version file, then starts the tasks. It checks which steps ran, in what order, and what
 * version was recorded. The file is deleted and the entry assembly restored in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Bootstrap.Extensions.StartupTasks;
using Welnevel.Ted.Editor.Startup;
using Welnevel.Ted.Editor.Startup.UpdateSteps;
using Welnevel.Wpf.Core.Helpers;
using Xunit;

namespace Welnevel.Ted.Editor.Tests.Startup
{
    /// <summary>
    /// The program starts the Bootstrapper's tasks of the entry assembly, and UpdateStepRunner
    /// applies the update steps of the entry assembly. The program's own assembly cannot be
    /// scanned without WPF, so this test assembly stands as the entry assembly, with the runner as
    /// its start-up task and steps of its own.
    /// </summary>
    [Collection(UserAppDataCollection.Name)]
    public class UpdateStepRunnerTests
    {
        /// <summary>
        /// The expected values are built from the version of the assembly that declares
        /// UpdateStepRunner.
        /// </summary>
        private static readonly Version Running = typeof(UpdateStepRunner).Assembly.GetName().Version;
        /// <summary>
        /// Static because the steps are created by the runner, not by the test. It is cleared at
        /// the start of each case.
        /// </summary>
        private static readonly List<Version> Applied = new List<Version>();

        /// <summary>
        /// An empty subclass declared in this assembly, so the start-up task scan of the entry
        /// assembly finds a runner.
        /// </summary>
        public class RunnerOfThisAssembly : UpdateStepRunner
        {
        }

        public abstract class Step : IUpdateStep
        {
            public abstract Version TargetVersion { get; }
            public void Apply() => Applied.Add(TargetVersion);
            /// <summary>
            /// A Revert call during Start throws, so it fails the test instead of passing
            /// unnoticed.
            /// </summary>
            public void Revert() => throw new InvalidOperationException();
        }

        public class StepTo09 : Step { public override Version TargetVersion => new Version(0, 9); }
        /// <summary>
        /// Targets a version above the running one. No case expects it, so steps beyond the running
        /// version are never applied.
        /// </summary>
        public class StepToNext : Step { public override Version TargetVersion => new Version(Running.Major + 1, 0); }
        public class StepToRunning : Step { public override Version TargetVersion => Running; }
        /// <summary>
        /// Declared last but expected first, so steps run in version order, not in declaration
        /// order.
        /// </summary>
        public class StepTo05 : Step { public override Version TargetVersion => new Version(0, 5); }

        /// <summary>
        /// A missing or unreadable record runs every step up to the running version. "0.9" runs
        /// only the steps above 0.9. A record above the running version runs nothing and is kept,
        /// not lowered.
        /// </summary>
        [Theory]
        [InlineData(null, "0.5 0.9 running", "running")]
        [InlineData("not a version", "0.5 0.9 running", "running")]
        [InlineData("0.9", "running", "running")]
        [InlineData("99.0", "", "99.0")]
        public void StartAppliesPendingStepsInVersionOrderAndRecordsTheRunningVersion(string recorded, string expectedSteps, string expectedRecord)
        {
            var entryAssembly = Assembly.GetEntryAssembly();
            Assembly.SetEntryAssembly(typeof(UpdateStepRunnerTests).Assembly);
            var file = Path.Combine(ApplicationDataDirectoryProvider.GetUserAppDataPath(), "update-steps.config");
            try
            {
                // A file left over from another run would otherwise act as the recorded version.
                File.Delete(file);
                if (recorded != null)
                {
                    File.WriteAllText(file, recorded);
                }
                Applied.Clear();

                Bootstrap.Bootstrapper.With.StartupTasks().Start();

                // The "running" placeholder becomes the running version. The applied versions are
                // joined with spaces, in the order they ran.
                Assert.Equal(expectedSteps.Replace("running", Running.ToString()), string.Join(" ", Applied));
                Assert.Equal(expectedRecord.Replace("running", Running.ToString()), File.ReadAllText(file));
            }
            finally
            {
                File.Delete(file);
                Assembly.SetEntryAssembly(entryAssembly);
            }
        }
    }
}
