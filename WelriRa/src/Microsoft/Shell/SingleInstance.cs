using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace Microsoft.Shell
{
    /// <summary>
    /// Lets only one copy of the application run. The first copy holds a named mutex and listens
    /// on a named pipe; a later copy sends its command line down the pipe and should then exit.
    /// The first copy hands the arguments to the application's SignalExternalCommandLineArgs on
    /// its UI thread.
    /// </summary>
    public static class SingleInstance<TApplication>
        where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex singleInstanceMutex;

        /// <summary>
        /// This copy's own command line, element 0 being the executable path.
        /// </summary>
        public static IList<string> CommandLineArgs { get; private set; }

        /// <summary>
        /// Returns true in the first copy. In a later copy the arguments are passed on to the
        /// first copy and false is returned.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            CommandLineArgs = Environment.GetCommandLineArgs();

            // The user name keeps copies run by different users on one machine apart.
            string applicationIdentifier = uniqueName + Environment.UserName;

            bool firstInstance;
            singleInstanceMutex = new Mutex(true, applicationIdentifier, out firstInstance);
            if (firstInstance)
            {
                SingleInstanceChannel.Listen(applicationIdentifier, ActivateFirstInstance);
            }
            else
            {
                SingleInstanceChannel.Send(applicationIdentifier, CommandLineArgs);
            }

            return firstInstance;
        }

        /// <summary>
        /// Runs on the listener thread; the arguments are handed over on the UI thread.
        /// </summary>
        private static void ActivateFirstInstance(IList<string> args)
        {
            Application app = Application.Current;
            if (app == null)
                return;

            app.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (((TApplication)app).SignalExternalCommandLineArgs(args) && app.MainWindow != null)
                {
                    if (app.MainWindow.WindowState == WindowState.Minimized)
                        app.MainWindow.WindowState = WindowState.Normal;
                    app.MainWindow.Activate();
                }
            }));
        }
    }

    /// <summary>
    /// The pipe between copies: the listener reads one argument list per connection (a count and
    /// then the strings) and passes it to its callback on a background thread.
    /// </summary>
    internal static class SingleInstanceChannel
    {
        private const int CONNECT_TIMEOUT = 3000; // ms

        public static void Listen(string channelName, Action<IList<string>> argumentsReceived)
        {
            Thread listener = new Thread(() =>
            {
                NamedPipeServerStream next = null;
                while (true)
                {
                    try
                    {
                        using (NamedPipeServerStream pipe = next ?? NewServer(channelName))
                        {
                            next = null;
                            pipe.WaitForConnection();
                            // The next instance is open before this one closes: a copy connecting
                            // meanwhile would otherwise be dropped (Mono's pipes lose it).
                            next = NewServer(channelName);
                            BinaryReader reader = new BinaryReader(pipe);
                            int count = reader.ReadInt32();
                            List<string> args = new List<string>(count);
                            for (int i = 0; i < count; i++)
                                args.Add(reader.ReadString());
                            argumentsReceived(args);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Error receiving arguments from another instance: " + ex.Message);
                    }
                }
            });
            // A background thread does not keep the process alive once the application ends.
            listener.IsBackground = true;
            listener.Start();
        }

        private static NamedPipeServerStream NewServer(string channelName)
        {
            return new NamedPipeServerStream(channelName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances);
        }

        public static bool Send(string channelName, IList<string> args)
        {
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", channelName, PipeDirection.Out))
                {
                    pipe.Connect(CONNECT_TIMEOUT);
                    BinaryWriter writer = new BinaryWriter(pipe);
                    writer.Write(args.Count);
                    foreach (string arg in args)
                        writer.Write(arg);
                    writer.Flush();
                }
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error passing arguments to the first instance: " + ex.Message);
                return false;
            }
        }
    }
}
