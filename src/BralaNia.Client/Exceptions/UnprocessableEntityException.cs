namespace BralaNia.Client.Exceptions
{
	/// <summary>
	/// Исключение "Обработать объект не возможно"
	/// </summary>
	/// <param name="action">Действие, которое пытались выполнить</param>
	/// <param name="packageId">Идентификатор пакета</param>
	/// <param name="reason">Причина</param>
	public class UnprocessableEntityException : Exception
	{
		/// <summary>
		/// Example: action "Send", package 7, reason "empty" gives "…действие Send для пакета 7:
		/// empty".
		/// </summary>
		public UnprocessableEntityException(string action, int packageId, string reason) : base($"Невозможно выполнить действие {action} для пакета {packageId}: {reason}") { }
	}
}
