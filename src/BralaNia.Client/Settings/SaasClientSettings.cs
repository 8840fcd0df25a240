/*
 * Connection settings: the base URL and either an AuthToken or an ApiKey.
 */
namespace BralaNia.Client.Settings;

public class SaasClientSettings
{
    public string BaseUrl { get; set; }

    public string AuthToken { get; set; }

    public string ApiKey { get; set; }
}
