namespace ZalsaTor.Interfaces;

/// <summary>
/// Whether the clinical record marks the patient as living or deceased.
/// </summary>
public enum PatientState
{
    Alive,
    Deceased,
    /// <summary>
    /// Registered and not deceased, as EMIS reports a living patient.
    /// </summary>
    Current
}
