/*
 * Data holder for a postal address in the MedicalRecord XML schema: six strings, each backed by a
 * private field with no validation, so whatever XmlSerializer reads or a caller assigns is stored
 * as is, including null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace ZalsaTor.Services.EmisCommunications
{
	[ExcludeFromCodeCoverage]
	public class Address
	{
		private string houseNameFlatField;

		private string streetField;

		private string villageField;

		private string townField;

		private string countyField;

		private string postCodeField;

		/// <summary>
		/// Each element is bound in the MedicalRecord namespace, so the same element names in
		/// another namespace are not read into these properties.
		/// </summary>
		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public string HouseNameFlat
		{
			get
			{
				return houseNameFlatField;
			}
			set
			{
				houseNameFlatField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public string Street
		{
			get
			{
				return streetField;
			}
			set
			{
				streetField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public string Village
		{
			get
			{
				return villageField;
			}
			set
			{
				villageField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public string Town
		{
			get
			{
				return townField;
			}
			set
			{
				townField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public string County
		{
			get
			{
				return countyField;
			}
			set
			{
				countyField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public string PostCode
		{
			get
			{
				return postCodeField;
			}
			set
			{
				postCodeField = value;
			}
		}
	}
}
