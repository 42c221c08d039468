/*
 * Immutable value holding one tone of a tune alert, with its level, frequency and duration set
 * once in the constructor.
 */
namespace TorreVik.Eulear.EulearApi
{
    internal class TuneAlertNote
    {
        public TuneAlertNote(decimal level, decimal frequency, decimal duration)
        {
            Level = level;
            Frequency = frequency;
            Duration = duration;
        }

        public decimal Level { get; private set; }

        public decimal Frequency { get; private set; }

        public decimal Duration { get; private set; }
    }
}
