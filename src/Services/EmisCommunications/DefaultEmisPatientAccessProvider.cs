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
        private Exception? _startError;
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
            }
            catch (Exception ex)
            {
                // Thrown here it would end the process; each queued call fails with it instead.
                _startError = new InvalidOperationException(l.ls(599737756), ex);
            }

            foreach (var work in _queue.GetConsumingEnumerable())
            {
                work().GetAwaiter().GetResult();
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
                    var result = _startError == null ? call() : throw _startError;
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

        // Each tuple holds the out values of the matching call on the COM object, in order; the
        // last two are always its error and its outcome code.
        public Task<(dynamic? Cdb, dynamic? ProductName, dynamic? Version, dynamic? LoginID, dynamic? Error, dynamic? Outcome, string SessionID)> InitializeWithIDAsync(int applicationType, string environmentEndpoint, string uci, string volumeGroup, string databaseName, string supplierID)
        {
            return Invoke<(dynamic?, dynamic?, dynamic?, dynamic?, dynamic?, dynamic?, string)>(() =>
            {
                _pac!.InitializeWithID(applicationType, environmentEndpoint, uci, volumeGroup, databaseName, supplierID,
                    out var cdb, out var productName, out var version, out var loginID, out var error, out var outcome, out var sessionID);
                return (cdb, productName, version, loginID, error, outcome, sessionID?.ToString() ?? string.Empty);
            });
        }

        public Task<(int PatientID, dynamic? Error, dynamic? Outcome)> GetCurrentPatientIdAsync(string sessionID)
        {
            return Invoke<(int, dynamic?, dynamic?)>(() =>
            {
                _pac!.GetCurrentPatientID(sessionID, out var patientId, out var error, out var outcome);
                return (patientId, error, outcome);
            });
        }

        public Task<(dynamic? DemographicRecord, dynamic? Error, dynamic? Outcome)> GetPatientDemographicsAsync(string sessionID, int patientId)
        {
            return Invoke<(dynamic?, dynamic?, dynamic?)>(() =>
            {
                _pac!.GetPatientDemographics(sessionID, patientId, out var demographicRecord, out var error, out var outcome);
                return (demographicRecord, error, outcome);
            });
        }

        public Task<(dynamic? Matches, dynamic? Error, dynamic? Outcome)> GetMatchedPatientAsync(string sessionID, string searchString)
        {
            return Invoke<(dynamic?, dynamic?, dynamic?)>(() =>
            {
                _pac!.GetMatchedPatient(sessionID, searchString, out var matches, out var error, out var outcome);
                return (matches, error, outcome);
            });
        }

        public Task<(dynamic? Error, dynamic? Outcome)> SwapPatientAsync(string sessionID, int patientID)
        {
            return Invoke<(dynamic?, dynamic?)>(() =>
            {
                _pac!.SwapPatient(sessionID, patientID, out var error, out var outcome);
                return (error, outcome);
            });
        }

        public Task<(dynamic? Appointments, dynamic? Error, dynamic? Outcome)> GetPatientAppointmentsAsync(string sessionId, string patientId, string startDate, string endDate)
        {
            return Invoke<(dynamic?, dynamic?, dynamic?)>(() =>
            {
                _pac!.GetPatientAppointments(sessionId, patientId, startDate, endDate, out var appointments, out var error, out var outcome);
                return (appointments, error, outcome);
            });
        }

        public Task<(dynamic? MedicalRecord, dynamic? Error, dynamic? Outcome)> GetPatientCodedRecordAsync(string sessionID, int patientId)
        {
            return Invoke<(dynamic?, dynamic?, dynamic?)>(() =>
            {
                _pac!.GetMedicalRecord(sessionID, patientId, out var medicalRecord, out var error, out var outcome);
                return (medicalRecord, error, outcome);
            });
        }

        public Task<(dynamic? ReleaseSessionData, dynamic? LogoutData)> LogoutAsync()
        {
            return Invoke(PerformLogout);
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
