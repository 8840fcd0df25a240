/*
 * The id of one image the service created from an upload.
 */
namespace BralaNia.Client.Models;

public class UploadedImageModel
{
    public int Id { get; set; }
}
