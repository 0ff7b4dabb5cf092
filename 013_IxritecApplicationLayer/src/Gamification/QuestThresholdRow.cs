/*
 * Base for threshold rows: holds the points each row carries, and subclasses add the value being
 * compared.
 */
namespace Ixritec.ApplicationLayer.Gamification
{
    public abstract class QuestThresholdRow
    {
        private readonly decimal _points;

        protected QuestThresholdRow(decimal points)
        {
            _points = points;
        }

        public decimal GetPoints()
        {
            return _points;
        }
    }
}
