/*
 * Appends a raw SQL condition wrapped in parentheses, so it groups as one unit next to other where
 * parts.
 */
using System.Text;

namespace Ixritec.ApplicationLayer.Gamification.Components
{
	internal class ChildWherePart : IWherePart
	{
		private readonly string _whereConditionSql;

		internal ChildWherePart(string whereConditionSql)
		{
			_whereConditionSql = whereConditionSql;
		}

		public void AppendToStringBuilder(StringBuilder stringBuilder)
		{
			stringBuilder.Append("(")
				.Append(_whereConditionSql)
				.Append(")");
		}
	}
}
