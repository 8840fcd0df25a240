namespace BralaNia.Client.Models.Enums
{
	/// <summary>
	/// Возможные состояния распознавания
	/// </summary>
	public enum PackageRecognitionStates
	{
		/// <summary>
		/// Информация о распознавании отсутсвует
		/// </summary>
		NotExists,

		/// <summary>
		/// Произошла ошибка при распознавании
		/// </summary>
		Error,

		/// <summary>
		/// Распознается в данный момент
		/// </summary>
		Recognizing,

		/// <summary>
		/// Распознан пакет
		/// </summary>
		Recognized,

		/// <summary>
		/// Ожидает распознавания
		/// </summary>
		ReadyForRecognizing,

		/// <summary>
		/// Создан пакет
		/// </summary>
		Created,

		/// <summary>
		/// Просрочен
		/// </summary>
		Expired
	}
}
