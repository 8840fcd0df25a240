/*
 * Describes one input file: its name, raw bytes and location, plus settable lists of recognition
 * image ids and file ids.
 */
using System.Collections.Generic;
using System.IO;

namespace Correct.Medium.Domain.Handlers
{
    public class InputFile
    {
        public string Name { get; set; }
        public byte[] Content { get; }
        public string Location { get; set; }

        /// <summary>
        /// Recomputed from Location on each read, not from Name; for example "in/scan.pdf" gives
        /// "scan.pdf", and a null Location gives null.
        /// </summary>
        public string CurrentFileNameWithExtension => Path.GetFileName(Location);

        public IEnumerable<string> RecognitionImagesIds { get; set; }
        public IEnumerable<string> RecognitionFilesIds { get; set; }

        public InputFile(string name, byte[] content, string location)
        {
            Name = name;
            Content = content;
            Location = location;
        }
    }
}
