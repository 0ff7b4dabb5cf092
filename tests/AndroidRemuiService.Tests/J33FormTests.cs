/*
 * Tests the form definitions the current user sees outside visits and their answers. The first
 * test inserts forms that differ in where they are available, whether they are hidden, and whether
 * the user gave a stop answer, and expects only one to be listed. It then saves an answer to that
 * form. The second test saves an answer, reverts it, and expects no questions. Saving needs a
 * TABID range for FA_ID, so each test inserts one before saving.
 */
using System.Linq;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J33FormTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J33FormTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async System.Threading.Tasks.Task UserListsItsOutsideVisitFormsAndSavesAnAnswer()
        {
            // Of the four forms, only 33001 is expected: 33002 is hidden, 33003 is available at
            // "Visit", and 33004 is stopped.
            InsertForm(33001, "J33 Survey", "OutsideVisit", 0);
            InsertForm(33002, "J33 Hidden", "OutsideVisit", 1);
            InsertForm(33003, "J33 Visit", "Visit", 0);
            // The user gave this form's stop answer: it is not offered again.
            InsertForm(33004, "J33 Stopped", "OutsideVisit", 0);
            // The stop answer of question 33004 is "No", and the user's last answer is also "No",
            // which stops the form.
            _fixture.Insert("FormRows", ("FRM_ID", 33004), ("FQ_ID", 33004), ("FR_StopAnswer", "No"));
            _fixture.Insert("FormLastAnswer", ("FRM_ID", 33004), ("FQ_ID", 33004), ("USR_ID", ApplicationLayerFixture.UserId), ("FLA_Answer", "No"));

            // Filtering on names that start with "J33" keeps out other forms in the shared
            // database, including "Reverted J33" from the other test.
            var forms = (await _fixture.Context.CurrentUser.GetFormDefinitionCollectionAsync()).Where(x => x.Name.StartsWith("J33")).ToList();

            var form = Assert.Single(forms);
            Assert.Equal("J33 Survey", form.Name);
            // Gives device 1 an FA_ID range of 33100–33999 so SaveAsync can allocate the answer's
            // id.
            _fixture.Insert("TABID", ("DEV_ID", 1), ("TB_ID", 33001), ("TB_NAME", "FA_ID"), ("TB_MINID", 33100), ("TB_ACTUALID", 33100), ("TB_MAXID", 33999));
            var answer = form.CreateAnswerForFill();
            await answer.SaveAsync();
            Assert.Single(await form.GetEditableFormAnswerCollectionAsync(true));
        }

        [Fact]
        public async System.Threading.Tasks.Task ASavedAnswerIsRevertedBeforeItsQuestionsAreOpened()
        {
            // The name does not start with "J33", so the first test's filter never picks up this
            // form.
            InsertForm(33005, "Reverted J33", "OutsideVisit", 0);
            // A separate FA_ID range, 33500–33599, from the first test's range.
            _fixture.Insert("TABID", ("DEV_ID", 1), ("TB_ID", 33005), ("TB_NAME", "FA_ID"), ("TB_MINID", 33500), ("TB_ACTUALID", 33500), ("TB_MAXID", 33599));
            var form = (await _fixture.Context.CurrentUser.GetFormDefinitionCollectionAsync()).Single(x => x.Name == "Reverted J33");
            await form.CreateAnswerForFill().SaveAsync();
            var answer = (await form.GetEditableFormAnswerCollectionAsync(true)).Single();

            await answer.RevertChangesAsync();

            // After reverting, the saved answer exposes no questions.
            Assert.Empty(await answer.GetQuestionCollectionAsync());
        }

        private void InsertForm(int id, string name, string availableAt, int hidden)
        {
            // Every inserted form is enabled, not mandatory, needs no signature, disallows
            // historical answers and is placed on 2026-01-01.
            _fixture.Insert("Form", ("FRM_ID", id), ("FRM_RealID", "F" + id), ("FRM_Name", name), ("FRM_AvailableAt", availableAt), ("FRM_HiddenInList", hidden),
                ("FRM_Enabled", 1), ("FRM_Mandatory", 0), ("FRM_SignatureRequired", 0), ("FRM_AllowUseHistoricalAnswer", 0), ("FRM_AllowCopyHistoricalAnswer", 0), ("FRM_Placed", "2026-01-01"));
        }
    }
}
