/*
 * XML-serialization holder for a category entry in the MedicalRecord schema: five string
 * properties with plain backing fields, filled by XmlSerializer from elements in that namespace.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace ZalsaTor.Services.EmisCommunications
{
	[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
	[ExcludeFromCodeCoverage]
	public class Category
	{
		/// <summary>
		/// The identifiers are strings, so they keep the exact text of the XML, including leading
		/// zeros.
		/// </summary>
		private string dBIDField;

		private string refIDField;

		private string gUIDField;

		private string mnemonicField;

		private string descriptionField;

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public string DBID
		{
			get
			{
				return dBIDField;
			}
			set
			{
				dBIDField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public string RefID
		{
			get
			{
				return refIDField;
			}
			set
			{
				refIDField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public string GUID
		{
			get
			{
				return gUIDField;
			}
			set
			{
				gUIDField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public string Mnemonic
		{
			get
			{
				return mnemonicField;
			}
			set
			{
				mnemonicField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public string Description
		{
			get
			{
				return descriptionField;
			}
			set
			{
				descriptionField = value;
			}
		}
	}
}
