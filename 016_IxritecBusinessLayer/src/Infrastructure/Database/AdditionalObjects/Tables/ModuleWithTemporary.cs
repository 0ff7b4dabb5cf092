/*
 * Clears every table named by a subclass's TableNames by wrapping each name in a DbTable and
 * calling Clear.
 */
using System.Linq;
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables {
	internal abstract class ModuleWithTemporary {
		internal abstract string[] TableNames { get; }

		internal void ClearTemporaryTables() {
			foreach (DbTable currentDbTable in (from x in TableNames
											   select new DbTable( x ) ).ToArray()) {
				currentDbTable.Clear();
			}
		}
	}
}
