namespace Ixritec.BusinessLayer.GeneralInfo
{
    /// <summary>
    /// One option of a choice question, parsed from the answer format. Index is its position in
    /// the option list, which is also its character position in the stored bit string.
    /// </summary>
    public class GenInfoAnswerOption
    {
        internal GenInfoAnswerOption(string value, int index)
        {
            Value = value;
            Index = index;
        }

        public string Value { get; private set; }

        internal int Index { get; private set; }
    }
}
