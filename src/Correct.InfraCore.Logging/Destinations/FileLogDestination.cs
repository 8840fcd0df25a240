namespace Correct.InfraCore.Logging.Destinations
{
    /// <summary>
    /// The size limit defaults to 5 * 1024 * 1024 = 5,242,880 bytes; null leaves it unset.
    /// </summary>
    public class FileLogDestination : LogDestination
	{
		public string BaseDirectory { get; set; }

		/// <summary>
		/// Gets or sets the max allowed file size in bytes, default is 5mb.
		/// </summary>
		public long? MaxFileSizeInBytes { get; set; } = 5 * 1024 * 1024;

		public string FileNameTemplate { get; set; }
		public string MessageTemplate { get; set; }
	}
}
