using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace CytaVex.Installer.Shared
{
    /// <summary>
    /// One running copy of a program per user session. The first copy holds a named mutex for as
    /// long as it runs and, when it asked for it, listens for later copies: a later copy finds the
    /// mutex taken, knocks on the first copy's pipe (which calls its callback, e.g. to bring its
    /// window forward) and is told it is not the first.
    /// </summary>
    public sealed class SingleInstance : IDisposable
    {
        private readonly Mutex _mutex;
        private readonly string _pipeName;
        private readonly Action _onAnotherLaunch;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();

        private SingleInstance(Mutex mutex, bool isFirst, string pipeName, Action onAnotherLaunch)
        {
            _mutex = mutex;
            IsFirst = isFirst;
            _pipeName = pipeName;
            _onAnotherLaunch = onAnotherLaunch;
        }

        /// <summary>True for the copy that holds the name; false when another copy already runs.</summary>
        public bool IsFirst { get; }

        /// <summary>
        /// Takes the name, or signals the copy that holds it. <paramref name="onAnotherLaunch"/>
        /// runs on a worker thread each time a later copy starts; null listens for nothing.
        /// </summary>
        public static SingleInstance Claim(string name, Action onAnotherLaunch)
        {
            var pipeName = "CytaVex.SingleInstance." + name;
            var mutex = new Mutex(true, "Local\\" + name, out var createdNew);
            var instance = new SingleInstance(createdNew ? mutex : null, createdNew, pipeName, onAnotherLaunch);
            if (!createdNew)
            {
                mutex.Dispose();
                instance.Knock();
            }
            else if (onAnotherLaunch != null)
            {
                instance.Listen();
            }
            return instance;
        }

        private void Listen()
        {
            Task.Run(async () =>
            {
                while (!_stop.IsCancellationRequested)
                {
                    try
                    {
                        using (var server = new NamedPipeServerStream(_pipeName, PipeDirection.In, 1,
                                   PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                        {
                            await server.WaitForConnectionAsync(_stop.Token).ConfigureAwait(false);
                        }
                        _onAnotherLaunch();
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                    catch (IOException)
                    {
                        // A broken knock is dropped; the next launch knocks again.
                    }
                }
            });
        }

        private void Knock()
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out))
                    client.Connect(1000);
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException)
            {
                // The first copy does not listen: there is no one to tell.
            }
        }

        public void Dispose()
        {
            _stop.Cancel();
            if (_mutex != null)
            {
                _mutex.ReleaseMutex();
                _mutex.Dispose();
            }
        }
    }
}
