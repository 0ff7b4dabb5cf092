/*
 * Checks route templates of the running service through the current user's RouteTemplatePresenter:
 * saving and listing a template with its visit, copying it, saving before a read, and applying it
 * to plan visits. SaveTemplateAsync builds the team, customer and visit type a template needs and
 * returns the saved template. PageContext stands in for a page's UI thread: continuations posted
 * to it run only while the test pumps it. This lets two tests fix the order in which a save and a
 * list read interleave.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.RouteTemplates;
using Xunit;

namespace AndroidRemuiService.Tests
{
    [Collection(ApplicationLayerCollection.Name)]
    public class J17RouteTemplateTests
    {
        private readonly ApplicationLayerFixture _fixture;

        public J17RouteTemplateTests(ApplicationLayerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// A customer of the user's sales team with the team's visit type, and a template visiting it on day 1, made and saved as the route template page does.
        /// </summary>
        private async Task<RouteTemplate> SaveTemplateAsync(int id, string name)
        {
            _fixture.Insert("SalesTeam", ("ST_ID", id), ("ST_Name", "Team " + id), ("ST_RealID", "ST" + id));
            _fixture.Insert("User_TabST", ("USR_ID", ApplicationLayerFixture.UserId), ("ST_ID", id));
            // The restart comes after the team membership is added, so the program reads the
            // user's teams afresh.
            _fixture.Restart();
            // This gives the device the RT_ID values from id to id + 99, which numbers the new
            // template.
            _fixture.Insert("TABID", ("TB_ID", id), ("DEV_ID", 1), ("TB_NAME", "RT_ID"), ("TB_MINID", id), ("TB_ACTUALID", id), ("TB_MAXID", id + 99));
            _fixture.Insert("Customer", ("CUS_ID", id), ("CUS_INTTYPE", 1), ("CUS_Name", "J17 Shop " + id), ("CUS_Distrib", 0), ("CUS_Flags", 0));
            _fixture.Insert("CustomerST", ("CUS_ID", id), ("ST_ID", id));
            // This CL_ID 106 row is tied to the new team through CodelistST and serves as the
            // template's visit type.
            _fixture.Insert("Codelist", ("CL_ID", 106), ("CL_KEY", id), ("CL_TParam", "J17 visit"), ("CL_SeqNo", 1), ("CL_Flags", 0));
            _fixture.Insert("CodelistST", ("CL_ID", 106), ("CL_KEY", id), ("ST_ID", id));
            var customer = await (await new CustomerPresenter().GetAvailableCustomersAsync()).GetCustomerAsync(id);
            var presenter = _fixture.Context.CurrentUser.RouteTemplatePresenter;
            // The list is read before a template is created, following the order the route
            // template page uses.
            await presenter.GetRouteTemplatesAsync();
            var template = await presenter.CreateNewRouteTemplateAsync();
            template.Name = name;
            await template.GetRouteTemplateItemsAsync();
            // The customer is added for day 1, after the template's items have been loaded.
            await template.AddRouteTemplateItem(customer, 1);
            await template.SaveAsync();
            return template;
        }

        [Fact]
        public async Task ASavedRouteTemplateIsListedWithItsVisits()
        {
            await SaveTemplateAsync(17000, "J17 Monday");

            var saved = (await _fixture.Context.CurrentUser.RouteTemplatePresenter.GetRouteTemplatesAsync()).Single(x => x.Name == "J17 Monday");
            var item = (await saved.GetRouteTemplateItemsAsync()).Single();
            // As the template's only item, the visit has day 1 and the first sequence number.
            Assert.Equal(1, item.Day);
            Assert.Equal(1, item.Seqno);
            Assert.Equal(17000, item.Customer.CustomerInternalId);
        }

        /// <summary>
        /// A page's thread: what is posted to it runs, in order, only when the test runs it.
        /// </summary>
        private sealed class PageContext : SynchronizationContext
        {
            /// <summary>
            /// Posted callbacks wait here until RunUntil takes them. Send is not overridden and
            /// still runs synchronously on the caller.
            /// </summary>
            private readonly BlockingCollection<Action> _posted = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                _posted.Add(() => d(state));
            }

            /// <summary>
            /// RunUntil pumps the queue on the calling thread, and each 100 ms timeout lets it
            /// check the task again. Callbacks still queued when the task completes are left unrun.
            /// </summary>
            public void RunUntil(Task task)
            {
                while (!task.IsCompleted)
                {
                    if (_posted.TryTake(out var action, 100))
                    {
                        action();
                    }
                }
            }
        }

        [Fact]
        public async Task ACopySavedAndReadRightAfterIsListedOnce()
        {
            await SaveTemplateAsync(17400, "J17 Original");
            var presenter = _fixture.Context.CurrentUser.RouteTemplatePresenter;
            var copy = await (await presenter.GetRouteTemplatesAsync()).Single(x => x.Name == "J17 Original").CopyAsync();
            copy.Name = "J17 Original copy";
            var page = new PageContext();
            var loaded = new ManualResetEventSlim();
            var previous = SynchronizationContext.Current;
            Task<CollectionPresenter<RouteTemplate>> read;
            // Async calls started from here capture the page context, so their continuations queue
            // on the page.
            SynchronizationContext.SetSynchronizationContext(page);
            try
            {
                // The page saves the copy and reads the templates before the save's handler goes
                // on; the read loads the list after that.
                page.RunUntil(copy.SaveAsync());
                // This job blocks a CustomTaskScheduler worker until the page runs loaded.Set,
                // which can only happen inside RunUntil(read).
                CustomTaskScheduler.Schedule(() =>
                {
                    page.Post(x => loaded.Set(), null);
                    loaded.Wait();
                });
                read = presenter.GetRouteTemplatesAsync();
                page.RunUntil(read);
            }
            finally
            {
                // If RunUntil threw before the page ran the posted Set, this releases the blocked
                // job.
                loaded.Set();
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            var templates = await read;

            // Exactly one template of each name must be listed, so the fresh copy is not
            // duplicated.
            Assert.Single(templates, x => x.Name == "J17 Original");
            Assert.Single(templates, x => x.Name == "J17 Original copy");
        }

        [Fact]
        public async Task ATemplateSavedBeforeTheListIsReadIsListed()
        {
            // This test makes no team or customer and needs only an RT_ID range, from 17500 to
            // 17599, for the new template.
            _fixture.Insert("TABID", ("TB_ID", 17500), ("DEV_ID", 1), ("TB_NAME", "RT_ID"), ("TB_MINID", 17500), ("TB_ACTUALID", 17500), ("TB_MAXID", 17599));
            var presenter = _fixture.Context.CurrentUser.RouteTemplatePresenter;
            var template = await presenter.CreateNewRouteTemplateAsync();
            template.Name = "J17 First";
            var page = new PageContext();
            var previous = SynchronizationContext.Current;
            Task save;
            Task<CollectionPresenter<RouteTemplate>> read;
            SynchronizationContext.SetSynchronizationContext(page);
            try
            {
                // The save's handler goes on on the page's thread, before and while the page reads.
                save = template.SaveAsync();
                page.RunUntil(save);
                read = presenter.GetRouteTemplatesAsync();
                page.RunUntil(read);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }

            // Awaiting the save rethrows any failure it had before the list is checked.
            await save;
            Assert.Single(await read, x => x.Name == "J17 First");
        }

        [Fact]
        public async Task ApplyingARouteTemplatePlansItsVisitsFromTheStartDate()
        {
            var template = await SaveTemplateAsync(17200, "J17 Applied");
            // This gives the device the APP_ID values 17300 to 17399 for the visits that applying
            // the template plans.
            _fixture.Insert("TABID", ("TB_ID", 17299), ("DEV_ID", 1), ("TB_NAME", "APP_ID"), ("TB_MINID", 17300), ("TB_ACTUALID", 17300), ("TB_MAXID", 17399));
            var day = DateTime.Today.AddDays(50);

            await template.ApplyAsync(day);

            var list = (await new ActivitiesPresenter().GetActivitiesListPresenterAsync(day, day, true, new ActivitySubordinateSource[0], new ActivityExternalCalendarSource[0])).Value;
            var visit = Assert.IsType<CustomerActivity>((await list.GetAllActivitiesAsync()).Single());
            Assert.Equal(17200, (await visit.GetCustomerAsync()).CustomerInternalId);
            // The template's only item is on day 1, so its visit falls on the start date itself.
            Assert.Equal(day, visit.Start.Date);
        }
    }
}
