using ZalsaTor.Interfaces;
using System.Collections.Concurrent;
using System.Xml.Serialization;

#if WINDOWS
namespace ZalsaTor.Services.EmisCommunications
{
    using EM_PACC;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Provides patient access operations for the application.
    /// </summary>
    public class DefaultEmisPatientAccessProvider : IEmisPatientAccessProvider, IDisposable
    {
        private PatientAccessEMISWebV4_3Class? _pac;
        private readonly Thread _comThread;
        private readonly BlockingCollection<Func<Task>> _queue
            = new BlockingCollection<Func<Task>>();

        public DefaultEmisPatientAccessProvider()
        {
            _comThread = new Thread(ComThreadProc)
            {
                IsBackground = true
            };
            _comThread.SetApartmentState(ApartmentState.STA);
            _comThread.Start();
        }

        private void ComThreadProc()
        {
            try
            {
                _pac = new PatientAccessEMISWebV4_3Class();

                foreach (var work in _queue.GetConsumingEnumerable())
                {
                    work().GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(l.ls(599737756), ex);
            }
        }

        // Queue helper
        private Task<T> Invoke<T>(Func<T> call)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            _queue.Add(() =>
            {
                try
                {
                    var result = call();
                    tcs.SetResult(result);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
                return Task.CompletedTask;
            });
            return tcs.Task;
        }

        public void Dispose()
        {
            _queue.CompleteAdding();
        }

        private (object? EndReason, object? Result) PerformLogout()
        {
            _pac!.Logout();
            return (null, null);
        }
    }
}
#endif
