/*
 * Names the two temporary form answer tables, answers and answer items, for ModuleWithTemporary.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
    internal class TemporaryForm : ModuleWithTemporary
    {
        internal override string[] TableNames => new string[] { "TemporaryFormAnswer", "TemporaryFormAnswerItem" };
    }
}
