/*
 * Collects the pieces of a SQL query (a select clause, joins, where conditions, group-by items and
 * having conditions) and renders them as one text. Callers add pieces in any order, then call
 * Build, which always writes them in clause order: select, joins, where, group by, having. Every
 * "{{prefix}}" placeholder is then stripped from the result.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
namespace Ixritec.ApplicationLayer.Gamification.Components
{
    internal class KpiSqlWrapper
    {
        private const char Separator = '\n';
        private const string PlaceholderPrefix = "{{prefix}}";

        private readonly List<IWherePart> _whereParts;
        private readonly List<string> _joins;
        private readonly List<string> _groupBy;
        private readonly List<string> _having;

        private string _select;

        internal KpiSqlWrapper()
        {
            _select = null;
            _whereParts = new List<IWherePart>();
            _joins = new List<string>();
            _groupBy = new List<string>();
            _having = new List<string>();
        }

        /// <summary>
        /// Once a non-null select is stored, any later call throws InvalidDataException.
        /// </summary>
        internal void SetSelect(string select)
        {
            if (_select != null)
            {
                throw new InvalidDataException("Select already set");
            }
            _select = select;
        }

        internal void AddJoinPart(string joinPart)
        {
            _joins.Add(joinPart); 
        }

        /// <summary>
        /// A null parentGroup puts the part at top level, where BuildInternal ANDs it with the
        /// other top-level parts; otherwise the group takes the part.
        /// </summary>
        internal void AddWherePart(IWherePart wherePart, WherePartGroup parentGroup)
        {
            if (parentGroup == null)
            {
                _whereParts.Add(wherePart);
            }
            else
            {
                parentGroup.AddWherePart(wherePart);
            }
        }

        internal void AddGroupByPart(string groupByPart)
        {
            _groupBy.Add(groupByPart);
        }

        internal void AddHavingPart(string havingPart)
        {
            _having.Add(havingPart);
        }

        internal string Build()
        {
            StringBuilder sb = new StringBuilder(1024);
            BuildInternal(sb);
            return sb.ToString();
        }

        /// <summary>
        /// Joins, group-by and having parts are not counted, so a wrapper holding only those still
        /// reports empty.
        /// </summary>
        internal bool IsEmpty()
        {
            return _select == null && _whereParts.Count == 0;
        }

        internal void BuildInternal(StringBuilder sb)
        {
            if (_select != null)
            {
                sb.Append(_select); sb.Append(Separator);
            }

            foreach (string joinPart in _joins)
            {
                sb.Append(joinPart); sb.Append(Separator);
            }

            bool first = true;
            foreach (IWherePart wherePart in _whereParts)
            {
                // Two top-level parts A and B render as " where (A)\n and (B)\n".
                sb.Append(first ? " where " : " and ");
                sb.Append("(");
                wherePart.AppendToStringBuilder(sb);
                sb.Append(")"); sb.Append(Separator);
                first = false;
            }

            first = true;
            foreach (string groupByPart in _groupBy)
            {
                // Group-by items get no trailing newline: items x and y give " group by x , y".
                sb.Append(first ? " group by " : " , ");
                sb.Append(groupByPart);
                first = false;
            }

            first = true;
            foreach (string havingPart in _having)
            {
                sb.Append(first ? " having " : " and ");
                sb.Append("(").Append(havingPart).Append(")"); sb.Append(Separator);
                first = false;
            }

            // Replace covers the whole builder, so placeholders in text already there before this
            // call are removed too.
            sb.Replace(PlaceholderPrefix, "");
        }

    }
}
