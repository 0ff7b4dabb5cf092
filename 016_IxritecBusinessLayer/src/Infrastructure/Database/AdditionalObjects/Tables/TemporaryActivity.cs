/*
 * Supplies TemporaryPreviousStatusActivity as the only table name that ClearTemporaryTables
 * clears.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables {
	internal class TemporaryActivity : ModuleWithTemporary {
		internal override string[] TableNames { get { return new[] { "TemporaryPreviousStatusActivity" }; } }
	}
}
