/*
 * Holds one confidence level: an integer threshold paired with a color string.
 */
namespace Correct.Medium.Domain.Configuration.Fields
{
    public class ConfidenceLevel
    {
        public int Threshold
        {
            get;
            set;
        }

        public string Color
        {
            get;
            set;
        }
    }
}
