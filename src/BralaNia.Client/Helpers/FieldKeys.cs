/*
 * Defines six read-only string keys, and each key's value is the same as its member name.
 */
namespace BralaNia.Client.Helpers
{
	public static class FieldKeys
	{
		public static readonly string Name = "Name";
		public static readonly string Mark = "Mark";
		public static readonly string Code = "Code";
		public static readonly string ManufacturingPlant = "ManufacturingPlant";
		public static readonly string Unit = "Unit";
		public static readonly string Qty = "Qty";
	}
}
