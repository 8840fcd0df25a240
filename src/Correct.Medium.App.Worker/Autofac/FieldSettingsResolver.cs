/*
 * Maps field names to their configured FieldSettings from a dictionary supplied at construction,
 * exposing both the name list and a lookup that ignores letter case.
 */
using Correct.Medium.Domain.Configuration.Fields;

namespace Correct.Medium.App.Worker.Autofac
{
    public class FieldSettingsResolver : IFieldSettingsResolver
    {
        private readonly IDictionary<string, FieldSettings> _settings;

        public FieldSettingsResolver(IDictionary<string, FieldSettings> settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public List<string> GetFieldNames()
        {
            return _settings.Keys.ToList();
        }

        public FieldSettings Resolve(string field)
        {
            // The lookup compares keys ordinal case-insensitively, so "Amount" finds "amount". A
            // missing name yields the default Value, and two keys differing only by case make
            // SingleOrDefault throw.
            return _settings.SingleOrDefault(f => f.Key.Equals(field, StringComparison.OrdinalIgnoreCase)).Value;
        }
    }
}
