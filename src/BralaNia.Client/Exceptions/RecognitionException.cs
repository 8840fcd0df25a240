namespace BralaNia.Client.Exceptions
{
	/// <summary>
	/// Исключение, которое возникает при ошибке распознавания пакета
	/// </summary>
	/// <param name="message">Описание ошибки</param>
	public class RecognitionException : Exception
	{
		/// <summary>
		/// Thrown when recognition of a package fails; the message is used unchanged.
		/// </summary>
		public RecognitionException(string message) : base(message) { }
	}
}
