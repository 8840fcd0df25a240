namespace BralaNia.Client.Models.Enums
{
	/// <summary>
	/// Форматы кода
	/// </summary>
	public enum CodeFormats
	{
		/// <summary>
		/// Code39
		/// </summary>
		CODE_39,

		/// <summary>
		/// Code128
		/// </summary>
		CODE_128,

		/// <summary>
		/// Code93
		/// </summary>
		CODE_93,

		/// <summary>
		/// Codabar
		/// </summary>
		CODABAR,

		/// <summary>
		/// ITF
		/// </summary>
		ITF,

		/// <summary>
		/// EAN-13
		/// </summary>
		EAN_13,

		/// <summary>
		/// EAN-8
		/// </summary>
		EAN_8,

		/// <summary>
		/// UPC-A
		/// </summary>
		UPC_A,

		/// <summary>
		/// UPC-E
		/// </summary>
		UPC_E,

		/// <summary>
		/// Industrial 2 of 5
		/// </summary>
		INDUSTRIAL_25
	}
}
