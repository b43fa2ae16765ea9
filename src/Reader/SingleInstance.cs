using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Windows;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Keeps one running instance of the application per user. The first process holds a named
    /// mutex and listens on a named pipe; a later process sends its command line down that pipe
    /// and exits, and the first hands it to SignalExternalCommandLineArgs on its UI thread.
    /// </summary>
    public static class SingleInstance<TApplication>
        where TApplication : Application, ISingleInstanceApp
    {
        private const int c_connectTimeout = 5000;

        private static readonly object s_lock = new object();
        private static Mutex s_mutex;
        private static string s_pipeName;
        private static NamedPipeServerStream s_server;
        private static bool s_isCleanedUp;

        /// <summary>
        /// True for the first instance, which then goes on to run the application. A later
        /// instance has sent its arguments when this returns false.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            string instanceName = uniqueName + "_" + Environment.UserName;
            s_pipeName = instanceName;

            bool isFirstInstance;
            s_mutex = new Mutex(true, instanceName, out isFirstInstance);
            if (isFirstInstance)
            {
                Listen();
            }
            else
            {
                SendArguments(Environment.GetCommandLineArgs());
            }
            return isFirstInstance;
        }

        /// <summary>
        /// Stops listening and lets the mutex go; called by the first instance when it ends.
        /// </summary>
        public static void Cleanup()
        {
            lock (s_lock)
            {
                s_isCleanedUp = true;
                if (s_server != null)
                {
                    s_server.Dispose();
                    s_server = null;
                }
            }
            if (s_mutex != null)
            {
                s_mutex.ReleaseMutex();
                s_mutex.Dispose();
                s_mutex = null;
            }
        }

        private static void Listen()
        {
            lock (s_lock)
            {
                if (s_isCleanedUp)
                {
                    return;
                }
                s_server = new NamedPipeServerStream(s_pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                s_server.BeginWaitForConnection(OnClientConnected, s_server);
            }
        }

        private static void OnClientConnected(IAsyncResult result)
        {
            NamedPipeServerStream server = (NamedPipeServerStream)result.AsyncState;
            List<string> args = null;
            try
            {
                server.EndWaitForConnection(result);
                args = ReadArguments(server);
            }
            catch (ObjectDisposedException)
            {
                // Cleanup closed the pipe: the application is ending.
                return;
            }
            catch (IOException)
            {
                // The later process went away before it had sent everything; wait for the next.
            }
            finally
            {
                server.Dispose();
            }

            Listen();

            if (args != null)
            {
                Application application = Application.Current;
                if (application != null)
                {
                    application.Dispatcher.BeginInvoke((Action)(() => ((TApplication)application).SignalExternalCommandLineArgs(args)));
                }
            }
        }

        private static void SendArguments(string[] args)
        {
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", s_pipeName, PipeDirection.Out))
                {
                    client.Connect(c_connectTimeout);
                    using (BinaryWriter writer = new BinaryWriter(client, Encoding.UTF8))
                    {
                        writer.Write(args.Length);
                        foreach (string arg in args)
                        {
                            writer.Write(arg);
                        }
                    }
                }
            }
            catch (TimeoutException)
            {
                // The first instance did not answer; this launch's arguments are dropped.
            }
            catch (IOException)
            {
                // Likewise when the first instance closed the pipe meanwhile.
            }
        }

        private static List<string> ReadArguments(Stream stream)
        {
            using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                int count = reader.ReadInt32();
                List<string> args = new List<string>(count);
                for (int i = 0; i < count; i++)
                {
                    args.Add(reader.ReadString());
                }
                return args;
            }
        }
    }
}
