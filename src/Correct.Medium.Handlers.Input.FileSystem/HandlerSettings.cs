/*
 * Holds the folders and search options for the file-system input handler, plus the limit on files
 * per package.
 */
namespace Correct.Medium.Handlers.Input.FileSystem
{
    [Domain.HandlerSettings]
    public class HandlerSettings
    {
        public string SearchPattern { get; set; }
        public string InputDirectory { get; set; }
        public string ProcessingDirectory { get; set; }
        public string SuccessDirectory { get; set; }
        public string ErrorDirectory { get; set; }
        public bool UseDirectoryForDocumentsWithoutRequiredFields { get; set; }

        public string DocumentsWithoutRequiredFieldsDirectory { get; set; }
        public bool RecursiveSearch { get; set; }

        /// <summary>
        /// True when MaxFilesInPackage is zero or negative, in which case every found file is
        /// taken.
        /// </summary>
        public bool SendAllFoundFilesToProcessingAtTheSameTime { get => MaxFilesInPackage <= 0; }
        public int MaxFilesInPackage { get; set; } = 5;

    }
}
