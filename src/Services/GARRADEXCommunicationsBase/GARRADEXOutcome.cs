namespace ZalsaTor.Services.GARRADEXCommunicationsBase;
using ZalsaTor.Interfaces;

/// <summary>
/// The result of every request. Check success before reading garradexData; on failure the two error
/// strings carry the detail.
/// </summary>
public class GARRADEXOutcome
{
    public GARRADEXData garradexData;
    public GARRADEXRequest GARRADEXRequest;
	public bool success;
    public string errorDescriptionFromGARRADEX;
    public string extraExplanationForUser;

	public GARRADEXOutcome()
	{
        garradexData = new GARRADEXData();
        garradexData.patientRecord = new PatientRecord();
        // Unlike GARRADEXData's own constructor, the search list here ends up empty with no blank
        // Patient, so Count is 0 when nothing was added.
        garradexData.patientSearch = new List<Patient>();
    }
}
