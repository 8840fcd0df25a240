using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace BralaNia.Client.Models.Enums
{
	/// <summary>
	/// Типы доступных подписей
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum SignTypes
	{
		/// <summary>
		/// Бухгалтер
		/// </summary>
		Accountant,

		/// <summary>
		/// Директор
		/// </summary>
		Director,

		/// <summary>
		/// Отпустил груз
		/// </summary>
		Shipper,

		/// <summary>
		/// Получил груз
		/// </summary>
		Consignee
	}
}
