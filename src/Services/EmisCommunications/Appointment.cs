/*
 * XML-serialization holder for one appointment slot in the MedicalRecord schema. Each property
 * simply reads or writes its backing field, and XmlSerializer fills them from child elements in
 * the MedicalRecord namespace. Most values stay strings, Duration is an int, and HolderList and
 * SlotType are nested serializable types.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using ZalsaTor.Services.GARRADEXCommunicationsBase;

namespace ZalsaTor.Services.EmisCommunications
{
	/// <summary>
	/// Sets the namespace for this type when it appears as an element of another serialized type.
	/// </summary>
	[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
	[ExcludeFromCodeCoverage]
	public class Appointment
	{
		private string slotIDField;

		private string siteIDField;

		private string dateField;

		private string startTimeField;

		/// <summary>
		/// A missing Duration element leaves 0; element text that is not an integer makes
		/// XmlSerializer throw while reading.
		/// </summary>
		private int durationField;

		private string notesField;

		private string reasonField;

		private string sessionNameField;

		private string sessionDBIDField;

		private HolderList holderListField;

		private string statusField;

		private SlotType slotTypeField;

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public string SlotID
		{
			get
			{
				return slotIDField;
			}
			set
			{
				slotIDField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public string SiteID
		{
			get
			{
				return siteIDField;
			}
			set
			{
				siteIDField = value;
			}
		}

		/// <summary>
		/// Date and StartTime are kept as raw strings, so no date or time parsing or format
		/// checking happens on read.
		/// </summary>
		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public string Date
		{
			get
			{
				return dateField;
			}
			set
			{
				dateField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public string StartTime
		{
			get
			{
				return startTimeField;
			}
			set
			{
				startTimeField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public int Duration
		{
			get
			{
				return durationField;
			}
			set
			{
				durationField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public string Notes
		{
			get
			{
				return notesField;
			}
			set
			{
				notesField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public string Reason
		{
			get
			{
				return reasonField;
			}
			set
			{
				reasonField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public string SessionName
		{
			get
			{
				return sessionNameField;
			}
			set
			{
				sessionNameField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public string SessionDBID
		{
			get
			{
				return sessionDBIDField;
			}
			set
			{
				sessionDBIDField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public HolderList HolderList
		{
			get
			{
				return holderListField;
			}
			set
			{
				holderListField = value;
			}
		}

		/// <summary>
		/// Status is free text, not an enum, so any value in the XML is accepted.
		/// </summary>
		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public string Status
		{
			get
			{
				return statusField;
			}
			set
			{
				statusField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public SlotType SlotType
		{
			get
			{
				return slotTypeField;
			}
			set
			{
				slotTypeField = value;
			}
		}
	}
}
