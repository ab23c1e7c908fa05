using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Microsoft.Shell
{
    /// <summary>
    /// Keeps one running instance per user. The first launch owns a named mutex and listens on a
    /// named pipe; a later launch sends its command line there and ends, and the first instance
    /// passes it to SignalExternalCommandLineArgs on its dispatcher.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex _singleInstanceMutex;
        private static CancellationTokenSource _listening;

        /// <summary>
        /// True for the first launch. A later launch hands its arguments to the first one (it gives
        /// up when that one does not answer within five seconds) and gets false.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            var applicationIdentifier = uniqueName + "_" + Environment.UserName;

            bool firstInstance;
            _singleInstanceMutex = new Mutex(true, applicationIdentifier, out firstInstance);
            if (firstInstance)
            {
                _listening = new CancellationTokenSource();
                Task.Run(() => ListenForArgumentsAsync(applicationIdentifier, _listening.Token));
            }
            else
            {
                SignalFirstInstance(applicationIdentifier, NativeMethods.CommandLineToArgvW(Environment.CommandLine));
            }

            return firstInstance;
        }

        /// <summary>
        /// Stops listening and releases the mutex; called by the first instance when it ends.
        /// </summary>
        public static void Cleanup()
        {
            _listening.Cancel();
            _singleInstanceMutex.ReleaseMutex();
            _singleInstanceMutex.Dispose();
        }

        private static async Task ListenForArgumentsAsync(string pipeName, CancellationToken cancellationToken)
        {
            while (true)
            {
                var args = new List<string>();
                using (var pipe = new NamedPipeServerStream(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte,
                                                             PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly))
                {
                    try
                    {
                        await pipe.WaitForConnectionAsync(cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }

                    using (var reader = new BinaryReader(pipe))
                    {
                        for (var count = reader.ReadInt32(); count > 0; count--)
                        {
                            args.Add(reader.ReadString());
                        }
                    }
                }

                var application = Application.Current;
                application?.Dispatcher.BeginInvoke(new Action(() => ((TApplication)application).SignalExternalCommandLineArgs(args)));
            }
        }

        private static void SignalFirstInstance(string pipeName, IList<string> args)
        {
            using (var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out, PipeOptions.CurrentUserOnly))
            {
                try
                {
                    pipe.Connect(5000);
                }
                catch (TimeoutException)
                {
                    return;
                }

                using (var writer = new BinaryWriter(pipe))
                {
                    writer.Write(args.Count);
                    foreach (var arg in args)
                    {
                        writer.Write(arg);
                    }
                }
            }
        }
    }
}
