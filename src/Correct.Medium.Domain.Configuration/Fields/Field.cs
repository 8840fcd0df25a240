namespace Correct.Medium.Domain.Configuration.Fields
{
    /// <summary>
    /// Only holds a column index; nothing here checks that it is in range.
    /// </summary>
    public class Field
    {
        /// <summary>
        /// Index of the column to be generated.
        /// </summary>
        public int ColumnIndex { get; set; }
    }
}
