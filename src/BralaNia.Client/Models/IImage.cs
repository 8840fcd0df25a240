namespace BralaNia.Client.Models
{
	/// <summary>
	/// Implementers must expose a settable integer identifier for the image.
	/// </summary>
	public interface IImage
	{
		/// <summary>
		/// Уникальный идентификатор изображения
		/// </summary>
		public int Id { get; set; }
	}
}
