/*
 * Tests the contract list of a customer. It checks that only signed contracts count as final and
 * that only contract types of the customer's sales team are offered. It then checks that a new
 * draft with no language and a reversed validity range fails validation and cannot be saved. The
 * inserted draft contract stays the only draft after the failed save.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Contracts;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J27ContractTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J27ContractTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task TheCustomerListsItsFinalContractsAndItsTeamsContractTypes()
        {
            J46DraftAndPermissionTests.AllowAll(_fixture);
            var customer = await J46DraftAndPermissionTests.InsertCustomerAsync(_fixture, 27000, 27000);
            // Type 27001 belongs to the customer's team 27000. Type 27002 belongs to team 27999,
            // so only 27001 should be available.
            _fixture.Insert("ContractType", ("CT_ID", 27001), ("CT_RealID", "CT27"), ("CT_Description", "J27 supply"), ("ST_ID", 27000),
                ("CT_ValidityRequired", 1), ("CT_AllowUploadContractDocumentOnFE", 0), ("CT_AllowUploadAttachmentOnFE", 0));
            _fixture.Insert("ContractType", ("CT_ID", 27002), ("CT_Description", "J27 other team"), ("ST_ID", 27999),
                ("CT_ValidityRequired", 0), ("CT_AllowUploadContractDocumentOnFE", 0), ("CT_AllowUploadAttachmentOnFE", 0));
            // Two contracts of type 27001: one signed, which is final, and one left in Draft
            // status.
            _fixture.Insert("Contract", ("CNT_ID", 27010), ("CNT_MainCustomer", 27000), ("CNT_Creator", 7), ("CT_ID", 27001),
                ("CNT_RealID", "K-27010"), ("CNT_Description", "J27 signed"), ("CNT_Status", "Signed"));
            _fixture.Insert("Contract", ("CNT_ID", 27011), ("CNT_MainCustomer", 27000), ("CNT_Creator", 7), ("CT_ID", 27001),
                ("CNT_Description", "J27 draft"), ("CNT_Status", "Draft"));

            var presenter = await customer.GetContractsPresenterAsync();

            var final = Assert.Single(await presenter.GetFinalContractAsync());
            Assert.Equal("J27 signed", final.Description);
            Assert.Equal(ContractStatus.Signed, final.Status);
            var type = Assert.Single(await presenter.GetAvailableContractTypesAsync());
            Assert.Equal("J27 supply", type.Description);

            var draft = await presenter.CreateNewContractAsync(type);
            // ValidFrom is five days after ValidTill, which gives the range failure asserted
            // below. No language is set, which gives MissingLanguage.
            draft.ValidFrom = DateTime.Today.AddDays(5);
            draft.ValidTill = DateTime.Today;
            var validation = await draft.ValidateForDraftAsync();
            Assert.Contains(ValidationResult.MissingLanguage, validation.FailedValidations);
            Assert.Contains(ValidationResult.ValidFromAndTillAreNotValid, validation.FailedValidations);
            // Saving with these validation failures is expected to throw
            // InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => draft.SaveAsDraftAsync());
            // Still only the inserted "J27 draft" is listed, so the failed save added no draft.
            Assert.Equal("J27 draft", Assert.Single(await presenter.GetContractDraftsAsync()).Description);
        }
    }
}
