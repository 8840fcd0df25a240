/*
 * Stamp checks for the contractor and customer sides of a document. JsonProperty pins the
 * camelCase JSON names. The mapper copies each side that is present into a domain Stamp.
 */
using Newtonsoft.Json;

namespace BralaNia.Client.Models;

public class RecognizedStamp
{
    [JsonProperty("corresponds")]
    public bool Corresponds { get; set; }

    [JsonProperty("confidence")]
    public float Confidence { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }
}

public class RecognizedStampsCorresponding
{
    [JsonProperty("contractorStamp")]
    public RecognizedStamp ContractorStamp { get; set; }
    [JsonProperty("customerStamp")]
    public RecognizedStamp CustomerStamp { get; set; }
}
