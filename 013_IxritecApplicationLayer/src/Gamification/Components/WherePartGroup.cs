using System.Collections.Generic;
using System.Text;

namespace Ixritec.ApplicationLayer.Gamification.Components
{
    /// <summary>
    /// Creates group from where parts.
    /// </summary>
    class WherePartGroup : IWherePart
    {
        /// <summary>
        /// Composite logic ("OR", "AND").
        /// </summary>
        private readonly string _logic;

        /// <summary>
        /// Where parts within.
        /// </summary>
        private readonly List<IWherePart> _whereParts;

        internal WherePartGroup(string logic)
        {
            _logic = logic;
            _whereParts = new List<IWherePart>();
        }

        /// <summary>
        /// Writes the parts joined by the logic text, which is appended as given, so it must carry
        /// any spaces it needs. An empty group writes nothing.
        /// </summary>
        public void AppendToStringBuilder(StringBuilder stringBuilder)
        {
            // Set parenthesis when there are more than one filter condition in the group...
            if (_whereParts.Count > 1) stringBuilder.Append("(");

            bool firstPart = true;
            foreach (var wherePart in _whereParts)
            {
                if (!firstPart)
                {
                    stringBuilder.Append(_logic);
                }
                else
                {
                    firstPart = false;
                }

                wherePart.AppendToStringBuilder(stringBuilder);
            }

            // and close parenthesis as well.
            if (_whereParts.Count > 1) stringBuilder.Append(")");
        }

        internal void AddWherePart(IWherePart wherePart)
        {
            _whereParts.Add(wherePart);
        }

        internal int GetSize()
        {
            return _whereParts.Count;
        }
    }
}
