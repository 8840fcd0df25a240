/*
 * Enum for the two handler roles, input or output, that handler metadata records.
 */
namespace Correct.Medium.Domain;

public enum HandlerTypes
{
    Input,
    Output
}
