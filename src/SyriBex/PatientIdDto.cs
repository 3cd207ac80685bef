/*
 * Tracks the current patient id, keeps the first non-empty value as the original, raises an event
 * on each change and appends each non-empty new value to a history list.
 */
using DentalConfig.Extensions;

namespace EvreNor.SyriBex;

[Serializable]
public class PatientIdDto
{
    public String? OriginalPatientId { get; internal set; }

    private String? _currentPatientId;
    public String? CurrentPatientId
    {
        get => _currentPatientId;
        set
        {
            // Setting the same value again returns early, so no event fires and history gets no
            // duplicate entry.
            if (_currentPatientId == value) return;
            _currentPatientId = value;
            // Handlers run before OriginalPatientId and the history are updated, so during the
            // event they still see the old values.
            OnPatientIdModified?.Invoke(this, _currentPatientId);
            if (OriginalPatientId.IsNullOrEmpty())
            {
                OriginalPatientId = _currentPatientId;
            }
            if(_currentPatientId.IsNotNullNorEmpty()) PatientIdHistory.Add(_currentPatientId);
        }
    }

    [field: NonSerialized]
    public event EventHandler<String?>? OnPatientIdModified;

    public List<String> PatientIdHistory { get; set; } = new List<string>();
}
