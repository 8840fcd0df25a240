/*
 * Names a sheet and holds its conditions, null unless set.
 */
namespace Correct.Medium.Domain.Configuration.Sheets
{
    public class Sheet
    {
        public string Name { get; set; }
        public IEnumerable<Condition> Conditions { get; set; }
    }
}
