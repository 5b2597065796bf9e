/*
 * JSON criterion records; the JsonDerivedType discriminators let a value declared as Uod serialize
 * and read back as either Uod or UodWithVal.
 */
using System.Text.Json.Serialization;

namespace Briraria.Delo.Srch
{
	[JsonDerivedType(typeof(Uod), "uod")]
	[JsonDerivedType(typeof(UodWithVal), "uodWithVal")]
	public class Uod
	{
		public string CRITERY_NAME { get; set; }
		public string UOD_PROP { get; set; }
		public string FORM_LABEL { get; set; }
		public string UOD { get; set; }
	}

	public class UodWithVal : Uod
	{
		public string VALUE { get; set; }
		public string DISP_VALUE { get; set; }
	}
}
