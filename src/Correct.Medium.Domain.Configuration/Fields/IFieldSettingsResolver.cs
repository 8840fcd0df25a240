/*
 * Declares listing field names and resolving one name to its FieldSettings.
 */
using System.Collections.Generic;

namespace Correct.Medium.Domain.Configuration.Fields
{
    public interface IFieldSettingsResolver
    {
        List<string> GetFieldNames();
        FieldSettings Resolve(string field);
    }
}
