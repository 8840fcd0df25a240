/*
 * An uploaded file and the images the service split it into.
 */
using System.Collections.Generic;

namespace BralaNia.Client.Models;

public class UploadedFileModel
{
    public int Id { get; set; }

    public IEnumerable<UploadedImageModel> Images { get; set; }
}
