using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace ZalsaTor.Services.EmisCommunications
{
	/// <summary>
	/// XML mapping for a patient's registration details, as EMIS returns them for demographics and
	/// inside a medical record.
	/// </summary>
	[XmlRoot("RegistrationDetails", Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
	[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
	[ExcludeFromCodeCoverage]
	public class Registration
	{
		public string DBID { get; set; }

		public string Title { get; set; }

		public string FirstNames { get; set; }

		public string FamilyName { get; set; }

		public string DateOfBirth { get; set; }

		public string HomeTelephone { get; set; }

		public string Mobile { get; set; }

		public Address Address { get; set; }
	}

	/// <summary>
	/// One patient of a match list, with the status that tells whether the patient is deceased.
	/// </summary>
	[XmlRoot("RegistrationDetails", Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
	[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
	[ExcludeFromCodeCoverage]
	public class Patient : Registration
	{
		public CurrentStatus CurrentStatus { get; set; }
	}

	/// <summary>
	/// XML mapping for a patient's appointments in a date window.
	/// </summary>
	[XmlRoot("RegistrationAppointmentRecord", Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
	[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
	[ExcludeFromCodeCoverage]
	public class PatientAppointments
	{
		[XmlElement("Appointment")]
		public List<Appointment> Appointments { get; set; }
	}

	/// <summary>
	/// XML mapping for the locations of a medical record; it carries the EMIS IdentificationCode
	/// and Address, whose XML type names the shared DTOs would clash with.
	/// </summary>
	[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
	[ExcludeFromCodeCoverage]
	public class LocationList
	{
		[XmlElement("Location")]
		public List<Location> Locations { get; set; }
	}

	[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
	[ExcludeFromCodeCoverage]
	public class Location
	{
		public string DBID { get; set; }

		public string RefID { get; set; }

		public string GUID { get; set; }

		public int FileStatus { get; set; }

		public string LocationName { get; set; }

		public IdentificationCode LocationTypeID { get; set; }

		public Address Address { get; set; }

		public string Telephone2 { get; set; }

		public string Email { get; set; }
	}

	/// <summary>
	/// The system that produced a medical record; nothing of it is read.
	/// </summary>
	[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
	[ExcludeFromCodeCoverage]
	public class Originator
	{
	}
}
