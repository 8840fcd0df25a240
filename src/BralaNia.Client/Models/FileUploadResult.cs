/*
 * Holds the files the service reports after one upload, each with its image ids.
 */
using System.Collections.Generic;

namespace BralaNia.Client.Models;

public class FileUploadResult
{
    public IEnumerable<UploadedFileModel> Files { get; set; }
}
