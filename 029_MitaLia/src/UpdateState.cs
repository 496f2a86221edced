/*
 * Holds one update's name, mode and two result fields as a value compared field by field.
 */
namespace MitaLia
{
    public class UpdateState
    {
        public string SPName { get; set; }
        public string Mode { get; set; }
        public int Result { get; set; }
        public string Result2 { get; set; }

        /// <summary>
        /// Two states are equal only when all four properties match. String == compares by value,
        /// so two nulls count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            UpdateState other = obj as UpdateState;
            if (other != null && other.SPName == SPName && other.Mode == Mode && other.Result == Result && other.Result2 == Result2)
                return true;

            return false;
        }

        /// <summary>
        /// Formats the same four properties that Equals compares into one string, so equal states
        /// give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return string.Format("{0}•{1}•{2}•{3}", SPName, Mode, Result, Result2).GetHashCode();
        }
    }
}
