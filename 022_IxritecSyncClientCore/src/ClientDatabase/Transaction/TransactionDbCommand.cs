/*
 * Lets a transaction command set parameters and run a statement on a database command that may be
 * reused. If the command already has parameters, values are written into those parameters, matched
 * by name in order, instead of adding new ones.
 */
using System.Collections.Generic;
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.ClientDatabase.Transaction
{
	public class TransactionDbCommand : ITransactionDbCommand
	{
		private readonly IDatabaseCommand dbCommand;
		private readonly bool reuseParameters;
	    private int lastParameterIndex;

	    public TransactionDbCommand(IDatabaseCommand dbCommand)
		{
			this.dbCommand = dbCommand;
			reuseParameters = dbCommand.ParameterCount != 0;
		}

		public void AddParameter(string name, object value)
		{
			AddParameter(new DatabaseParameter(name, value, false));
		}

		public void AddParameter(DatabaseParameter databaseParameter)
		{
			if (reuseParameters)
			{
				IDatabaseCommandParameter existingParameter;
				// Scans forward from the last match and clears each skipped parameter. With @a,
				// @b, @c present, adding @a then @c sets @a, nulls @b and sets @c, so names must
				// arrive in the command's order.
				while ((existingParameter = dbCommand.GetParameter(lastParameterIndex)).Name != databaseParameter.Name)
				{
					existingParameter.Value = null;
				    lastParameterIndex++;
				}
				existingParameter.Value = databaseParameter.Value;
                lastParameterIndex++;
                return;
			}
			var parameter = dbCommand.CreateParameter(databaseParameter);
			dbCommand.AddParameter(parameter);
		}

		public void AddParameters(IEnumerable<DatabaseParameter> databaseParameters)
		{
			foreach (var databaseParameter in databaseParameters)
			{
				AddParameter(databaseParameter);
			}
		}

		public void ExecuteNonQuery(string statement)
		{
			// Skipped when the text already matches, as on a reused command running the same
			// statement.
			if (dbCommand.CommandText != statement)
			{
				dbCommand.CommandText = statement;
			}
			dbCommand.ExecuteNonQuery();
		}
	}
}
