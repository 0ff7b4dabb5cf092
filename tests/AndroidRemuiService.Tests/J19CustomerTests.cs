/*
 * Exercises the customer and contact presenters over rows inserted straight into the shared
 * database. InsertCustomer adds a type 1 customer and, unless told otherwise, links it to sales
 * team 19000; the first test relies on that link to decide which customers are listed. Counts are
 * compared against a count taken before inserting, because other tests may already have added
 * rows. Stored filter configurations, contact lists and customer relationships each get a full
 * round trip: create, list, apply or change, revert, and remove.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.Android.SQLiteDatabase;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J19CustomerTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J19CustomerTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        private void InsertCustomer(int id, string name, bool withSalesTeam = true)
        {
            _fixture.Insert("Customer", ("CUS_ID", id), ("CUS_INTTYPE", 1), ("CUS_Name", name), ("CUS_RealID", "J19-" + id), ("CUS_Distrib", 0), ("CUS_Flags", 0));
            if (withSalesTeam)
            {
                _fixture.Insert("CustomerST", ("CUS_ID", id), ("ST_ID", 19000));
            }
        }

        [Fact]
        public async Task CustomerListHoldsOnlyCustomersOfASalesTeam()
        {
            // Taking the count first makes the assertion hold whatever rows other tests left
            // behind.
            var before = (await new CustomerPresenter().GetAvailableCustomersAsync()).Count;
            InsertCustomer(19001, "J19 Zeta Market");
            InsertCustomer(19002, "J19 Alpha Market");
            // This customer gets no CustomerST row, so it is expected to be missing both from the
            // count and from GetCustomerAsync.
            InsertCustomer(19003, "J19 No Sales Team", false);

            var list = await new CustomerPresenter().GetAvailableCustomersAsync();

            // Only the two customers with a sales-team link raise the count: before + 2, not
            // before + 3.
            Assert.Equal(before + 2, list.Count);
            Assert.Equal("J19 Alpha Market", (await list.GetCustomerAsync(19002)).Name);
            Assert.Null(await list.GetCustomerAsync(19003));
        }

        [Fact]
        public async Task CustomerFiltersAreStoredListedAppliedAndDiscardedPerScreenUsage()
        {
            _fixture.Insert("SalesTeam", ("ST_ID", 19050), ("ST_Name", "Team 19050"), ("ST_RealID", "ST19050"));
            _fixture.Insert("User_TabST", ("USR_ID", ApplicationLayerFixture.UserId), ("ST_ID", 19050));
            // Reserves CFG_ID values 19500 to 19599 for device 1, ahead of saving the filter
            // configuration below.
            _fixture.Insert("TABID", ("DEV_ID", 1), ("TB_ID", 19050), ("TB_NAME", "CFG_ID"), ("TB_MINID", 19500), ("TB_ACTUALID", 19500), ("TB_MAXID", 19599));
            _fixture.Insert("Customer", ("CUS_ID", 19051), ("CUS_INTTYPE", 1), ("CUS_Name", "J19 Blocked Market"), ("CUS_RealID", "J19-19051"), ("CUS_Distrib", 0), ("CUS_Flags", 0));
            // Customer 19051's link carries CST_FLAGS 2, while 19052 gets the default link. With
            // the order-block filter on and the fulltext J19 matching both, only 19051 is expected
            // in the list.
            _fixture.Insert("CustomerST", ("CUS_ID", 19051), ("ST_ID", 19000), ("CST_FLAGS", 2));
            InsertCustomer(19052, "J19 Open Market");
            var presenter = new CustomerPresenter();
            var filters = await presenter.GetFiltersAsync();
            // Single expects exactly one order-block filter among the presenter's filters and
            // throws otherwise.
            filters.OfType<Ixritec.ApplicationLayer.Customers.Filters.CustomerOrderBlockFilter>().Single().Value = true;
            presenter.SetCustomerFilters(filters);
            presenter.SetCustomerFulltext("J19");
            await presenter.SetSortingAsync(CustomerSorting.CustomerNameDescending);
            // The filters, fulltext and sorting set above are saved together under one name for
            // the AddToRoute screen usage.
            await presenter.CreateFilterConfigurationAsync("J19 blocked", StoredFilterScreenUsage.AddToRoute);

            // A fresh presenter shows that the configuration is read back from storage and not
            // taken from the first presenter's state.
            var screen = new CustomerPresenter();
            var stored = (await screen.GetAvailableFilterConfigurationsAsync(StoredFilterScreenUsage.AddToRoute)).Single(x => x.Name == "J19 blocked");
            // LastUsed is kept per screen usage: the same configuration is last used for
            // AddToRoute but not for Customers.
            Assert.True(stored.LastUsed);
            Assert.False((await screen.GetAvailableFilterConfigurationsAsync(StoredFilterScreenUsage.Customers)).Single(x => x.Name == "J19 blocked").LastUsed);
            // Applying the stored filters and fulltext on the fresh presenter reproduces the saved
            // query, so the list shrinks to the single blocked customer.
            screen.SetCustomerFilters(await screen.GetFilterConfigurationAsync(stored));
            screen.SetCustomerFulltext(await screen.GetFilterConfigurationFulltextAsync(stored));
            Assert.Equal(CustomerSorting.CustomerNameDescending, await screen.GetFilterConfigurationSortingAsync(stored));
            var list = await screen.GetAvailableCustomersAsync();
            Assert.Equal(1, list.Count);
            Assert.NotNull(await list.GetCustomerAsync(19051));

            // Discarding deletes the configuration, so yet another presenter no longer lists it
            // for AddToRoute.
            await screen.DiscardFilterAsync(stored);
            Assert.DoesNotContain(await new CustomerPresenter().GetAvailableFilterConfigurationsAsync(StoredFilterScreenUsage.AddToRoute), x => x.Name == "J19 blocked");
        }

        [Fact]
        public async Task ContactListHoldsThePersonsOfTheUsersSalesTeam()
        {
            _fixture.Insert("SalesTeam", ("ST_ID", 19010), ("ST_Name", "Team 19010"), ("ST_RealID", "ST19010"));
            _fixture.Insert("User_TabST", ("USR_ID", ApplicationLayerFixture.UserId), ("ST_ID", 19010));
            // The baseline is counted after the user joins team 19010, so contacts already visible
            // through that team are included in it.
            var before = (await new CustomerContactPresenter().GetCustomerContactsAsync(true)).Count;
            // CUS_INTTYPE 2 rows act as contacts here; CUS_Name is read back as the surname and
            // CUS_Name2 as the first name.
            _fixture.Insert("Customer", ("CUS_ID", 19011), ("CUS_INTTYPE", 2), ("CUS_Name", "Zeman"), ("CUS_Name2", "Jan"), ("CUS_Distrib", 0), ("CUS_Flags", 0));
            _fixture.Insert("Customer", ("CUS_ID", 19012), ("CUS_INTTYPE", 2), ("CUS_Name", "Dvorak"), ("CUS_Name2", "Ivo"), ("CUS_Distrib", 0), ("CUS_Flags", 0));
            using (var database = new Database(new SQLiteConnection(_fixture.DatabasePath), ApplicationLayerFixture.Key))
            {
                // Selecting from User_TabST links contact 19011 to every sales team of the user,
                // so it is visible whichever of them the list uses.
                database.ExecuteNonQuery("insert into CustomerST (CUS_ID, ST_ID) select 19011, ST_ID from User_TabST where USR_ID = " + ApplicationLayerFixture.UserId);
            }
            // Contact 19012 is linked only to team 19999, which the user never joins here, so it
            // must stay out of the list.
            _fixture.Insert("CustomerST", ("CUS_ID", 19012), ("ST_ID", 19999));

            var list = await new CustomerContactPresenter().GetCustomerContactsAsync(true);

            Assert.Equal(before + 1, list.Count);
            var contact = await list.GetContactAsync(19011);
            Assert.Equal(("Zeman", "Jan"), (contact.Surname, contact.Name));
            Assert.Null(await list.GetContactAsync(19012));
        }

        [Fact]
        public async Task RelationsToContactsAndCustomersAreAddedListedRevertedAndRemoved()
        {
            _fixture.Insert("SalesTeam", ("ST_ID", 19020), ("ST_Name", "Team 19020"), ("ST_RealID", "ST19020"));
            _fixture.Insert("User_TabST", ("USR_ID", ApplicationLayerFixture.UserId), ("ST_ID", 19020));
            // Reserves CUSR_ID values 19100 to 19199 for the relationship rows saved below.
            _fixture.Insert("TABID", ("DEV_ID", 1), ("TB_ID", 19020), ("TB_NAME", "CUSR_ID"), ("TB_MINID", 19100), ("TB_ACTUALID", 19100), ("TB_MAXID", 19199));
            _fixture.Insert("Customer", ("CUS_ID", 19021), ("CUS_INTTYPE", 1), ("CUS_Name", "J19 Relation Market"), ("CUS_RealID", "J19-19021"), ("CUS_Distrib", 0), ("CUS_Flags", 0));
            _fixture.Insert("Customer", ("CUS_ID", 19022), ("CUS_INTTYPE", 2), ("CUS_Name", "Horak"), ("CUS_Name2", "Petr"), ("CUS_Distrib", 0), ("CUS_Flags", 0));
            _fixture.Insert("Customer", ("CUS_ID", 19023), ("CUS_INTTYPE", 2), ("CUS_Name", "Kral"), ("CUS_Name2", "Eva"), ("CUS_Distrib", 0), ("CUS_Flags", 0));
            _fixture.Insert("Customer", ("CUS_ID", 19024), ("CUS_INTTYPE", 1), ("CUS_Name", "J19 Related Market"), ("CUS_RealID", "J19-19024"), ("CUS_Distrib", 0), ("CUS_Flags", 0));
            using (var database = new Database(new SQLiteConnection(_fixture.DatabasePath), ApplicationLayerFixture.Key))
            {
                // Joining Customer with User_TabST links all four rows, 19021 to 19024, to each of
                // the user's teams in one statement.
                database.ExecuteNonQuery("insert into CustomerST (CUS_ID, ST_ID) select Customer.CUS_ID, ST_ID from Customer, User_TabST where Customer.CUS_ID between 19021 and 19024 and USR_ID = " + ApplicationLayerFixture.UserId);
            }
            var customer = await (await new CustomerPresenter().GetAvailableCustomersAsync()).GetCustomerAsync(19021);
            var contacts = await new CustomerContactPresenter().GetCustomerContactsAsync(true);

            // A new relation starts without a contact: validation reports exactly the missing
            // contact, and SaveAsync throws InvalidOperationException until one is set.
            var relation = await customer.CustomerRelationshipsPresenter.AddRelationToContactAsync();
            Assert.Equal(new[] { CustomerRelationShipValidationError.ContactIsMandatory }, (await relation.ValidateAsync()).FailedValidations);
            await Assert.ThrowsAsync<InvalidOperationException>(() => relation.SaveAsync());
            relation.Contact = await contacts.GetContactAsync(19022);
            await relation.SaveAsync();
            // A second relation, from contact 19022 to contact 19023, backs the contact-side
            // assertion and the removal at the end.
            var contactRelation = await (await contacts.GetContactAsync(19022)).CustomerRelationshipsPresenter.AddRelationToContactAsync();
            contactRelation.Contact = await contacts.GetContactAsync(19023);
            await contactRelation.SaveAsync();

            var listed = (await customer.CustomerRelationshipsPresenter.GetRelationsToContactsAsync()).Single();
            Assert.Equal(("Horak", "Petr"), (listed.Contact.Surname, listed.Contact.Name));
            Assert.Equal("Kral", (await (await contacts.GetContactAsync(19022)).CustomerRelationshipsPresenter.GetRelationsToContactsAsync()).Single().Contact.Surname);
            // The contact is changed and then reverted, which brings back the saved contact before
            // the relation is removed.
            listed.Contact = await contacts.GetContactAsync(19023);
            await listed.RevertChangesAsync();
            Assert.Equal("Horak", listed.Contact.Surname);
            await listed.RemoveRelationshipAsync();
            Assert.Empty(await customer.CustomerRelationshipsPresenter.GetRelationsToContactsAsync());

            // The same add, revert and remove cycle for relations between customers. Contact 19023
            // also gets a relation to customer 19021, which must remain after the
            // customer-to-customer relation is removed.
            var toCustomer = await customer.CustomerRelationshipsPresenter.AddRelationToCustomerAsync();
            toCustomer.Customer = await (await new CustomerPresenter().GetAvailableCustomersAsync()).GetCustomerAsync(19024);
            await toCustomer.SaveAsync();
            var fromContact = await (await contacts.GetContactAsync(19023)).CustomerRelationshipsPresenter.AddRelationToCustomerAsync();
            fromContact.Customer = customer;
            await fromContact.SaveAsync();
            var listedCustomer = (await customer.CustomerRelationshipsPresenter.GetRelationsToCustomersAsync()).Single();
            listedCustomer.Customer = customer;
            await listedCustomer.RevertChangesAsync();
            Assert.Equal("J19 Related Market", listedCustomer.Customer.Name);
            await listedCustomer.RemoveRelationshipAsync();
            Assert.Empty(await customer.CustomerRelationshipsPresenter.GetRelationsToCustomersAsync());
            Assert.Equal("J19 Relation Market", (await (await contacts.GetContactAsync(19023)).CustomerRelationshipsPresenter.GetRelationsToCustomersAsync()).Single().Customer.Name);
            // Removing through contact 19022's relation deletes contact 19023 together with the
            // relationship, so a fresh contact list no longer has it.
            await (await (await contacts.GetContactAsync(19022)).CustomerRelationshipsPresenter.GetRelationsToContactsAsync()).Single().RemoveCustomerContactWithRelationshipAsync();
            Assert.Null(await (await new CustomerContactPresenter().GetCustomerContactsAsync(true)).GetContactAsync(19023));
        }
    }
}
