/*
 * XML-serialization holder for a coded term: an integer value plus scheme and term strings, bound
 * to MedicalRecord elements.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace ZalsaTor.Services.EmisCommunications
{
	[ExcludeFromCodeCoverage]
	public class Code
	{
		/// <summary>
		/// A missing Value element leaves 0, and non-integer text makes deserialization throw.
		/// </summary>
		private int valueField;

		private string schemeField;

		private string termField;

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public int Value
		{
			get
			{
				return valueField;
			}
			set
			{
				valueField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public string Scheme
		{
			get
			{
				return schemeField;
			}
			set
			{
				schemeField = value;
			}
		}

		[XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
		public string Term
		{
			get
			{
				return termField;
			}
			set
			{
				termField = value;
			}
		}
	}
}
