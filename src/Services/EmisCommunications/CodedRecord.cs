/*
 * Root object for reading or writing a whole medical record document with XmlSerializer. The
 * patient ID is taken from an attribute on the root element, and registration, originator and the
 * event, consultation, diary, people, location and location-type lists come from child elements in
 * the MedicalRecord namespace. Each property only stores its nested object, so any section absent
 * from the XML stays null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using ZalsaTor.Services.GARRADEXCommunicationsBase;

namespace ZalsaTor.Services.EmisCommunications
{
	/// <summary>
	/// The root element name is MedicalRecord, not CodedRecord, so deserializing expects that name
	/// in this namespace and serializing writes it.
	/// </summary>
	[XmlRoot("MedicalRecord", Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
	[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
	[ExcludeFromCodeCoverage]
	public class CodedRecord
	{
		private string patientIDField;

		private Registration registrationField;

		private EventList eventListField;

		private ConsultationList consultationListField;

		private DiaryList diaryListField;

		private PeopleList peopleListField;

		private LocationList locationListField;

		private LocationTypeList locationTypeListField;

		private Originator originatorField;

		/// <summary>
		/// PatientID is read from an attribute on the root element, not from a child element, and
		/// the attribute carries no namespace of its own.
		/// </summary>
		[XmlAttribute("PatientID")]
		public string PatientID
		{
			get
			{
				return patientIDField;
			}
			set
			{
				patientIDField = value;
			}
		}

		/// <summary>
		/// Left null when the document has no Registration element, as with every other section
		/// below.
		/// </summary>
		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public Registration Registration
		{
			get
			{
				return registrationField;
			}
			set
			{
				registrationField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public EventList EventList
		{
			get
			{
				return eventListField;
			}
			set
			{
				eventListField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public ConsultationList ConsultationList
		{
			get
			{
				return consultationListField;
			}
			set
			{
				consultationListField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public DiaryList DiaryList
		{
			get
			{
				return diaryListField;
			}
			set
			{
				diaryListField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public PeopleList PeopleList
		{
			get
			{
				return peopleListField;
			}
			set
			{
				peopleListField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public LocationList LocationList
		{
			get
			{
				return locationListField;
			}
			set
			{
				locationListField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public LocationTypeList LocationTypeList
		{
			get
			{
				return locationTypeListField;
			}
			set
			{
				locationTypeListField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public Originator Originator
		{
			get
			{
				return originatorField;
			}
			set
			{
				originatorField = value;
			}
		}
	}
}
