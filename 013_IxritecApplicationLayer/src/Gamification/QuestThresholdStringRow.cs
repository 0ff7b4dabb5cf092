/*
 * Threshold row pairing points with the text of an answer option, which QuestThresholds resolves
 * from form or monitoring options.
 */
namespace Ixritec.ApplicationLayer.Gamification
{
    public class QuestThresholdStringRow : QuestThresholdRow
    {
        private readonly string _value;

        public QuestThresholdStringRow(decimal points, string value) : base(points)
        {
            _value = value;
        }

        public string GetValue()
        {
            return _value;
        }
    }
}
