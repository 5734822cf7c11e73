// Replacement for the Microsoft.Shell single-instance helper, which no package serves: a named
// mutex decides the first instance, and a named pipe carries each later launch's arguments to it.
namespace Microsoft.Shell
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Pipes;
    using System.Threading;
    using System.Windows;

    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex singleInstanceMutex;

        /// <summary>
        /// Returns true for the first instance, which then listens for later launches; a later
        /// launch sends its arguments (executable path first) to the first and gets false.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            string applicationIdentifier = uniqueName + Environment.UserName;
            string pipeName = applicationIdentifier + "-args";
            bool firstInstance;
            singleInstanceMutex = new Mutex(true, applicationIdentifier, out firstInstance);

            if (firstInstance)
            {
                Thread listener = new Thread(() => Listen(pipeName));
                listener.IsBackground = true;
                listener.Start();
            }
            else
            {
                SendArguments(pipeName, Environment.GetCommandLineArgs());
            }

            return firstInstance;
        }

        /// <summary>
        /// Only the mutex is released here; the pipe listener is a background thread and keeps
        /// running until the process ends.
        /// </summary>
        public static void Cleanup()
        {
            if (singleInstanceMutex != null)
            {
                singleInstanceMutex.Close();
                singleInstanceMutex = null;
            }
        }

        private static void SendArguments(string pipeName, string[] args)
        {
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    pipe.Connect(5000);
                    using (StreamWriter writer = new StreamWriter(pipe))
                    {
                        foreach (string arg in args) writer.WriteLine(arg);
                    }
                }
            }
            catch (Exception) { }
        }

        private static void Listen(string pipeName)
        {
            while (true)
            {
                List<string> args = new List<string>();
                try
                {
                    using (NamedPipeServerStream pipe = new NamedPipeServerStream(pipeName, PipeDirection.In))
                    {
                        pipe.WaitForConnection();
                        using (StreamReader reader = new StreamReader(pipe))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null) args.Add(line);
                        }
                    }
                }
                catch (IOException)
                {
                    continue;
                }

                Application application = Application.Current;
                if (application != null)
                {
                    application.Dispatcher.BeginInvoke(new Action(() => ((TApplication)application).SignalExternalCommandLineArgs(args)));
                }
            }
        }
    }
}
