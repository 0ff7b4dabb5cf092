/*
 * Threshold row pairing points with a yes/no answer; QuestThresholds sets the value to true only
 * for the threshold value "1".
 */
namespace Ixritec.ApplicationLayer.Gamification
{
    public class QuestThresholdLogicalRow : QuestThresholdRow
    {
        private readonly bool _value;

        public QuestThresholdLogicalRow(decimal points, bool value) : base(points)
        {
            _value = value;
        }

        public bool GetValue()
        {
            return _value;
        }
    }
}
