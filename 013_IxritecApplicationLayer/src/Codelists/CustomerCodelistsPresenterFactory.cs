/*
 * Builds a CustomerCodelistsPresenter. Inside work queued through CustomTaskScheduler.Schedule, it
 * reads label strings from the static business-layer properties of Customer and CustomerSTData. It
 * copies them into two CodelistLabels objects and hands both to the presenter's constructor. The
 * presenter is returned only after the await, once the scheduled work has run. The label objects
 * are snapshots: the presenter does not read the business-layer labels again, so later changes
 * there are not seen until a new presenter is created.
 */
using Ixritec.ApplicationLayer.Core.AyncSupport;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Codelists
{
    public class CustomerCodelistsPresenterFactory
    {

        /// <summary>
        /// Each call creates a new presenter with freshly read labels. No instance is shared
        /// between calls.
        /// </summary>
        public async Task<CustomerCodelistsPresenter> CreateCustomerCodelistsPresenterAsync()
        {
            // The scheduled lambda assigns this local, and it is returned only after the await
            // completes.
            CustomerCodelistsPresenter presenter = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // Both label sets are read inside the scheduled work, so the static business-layer
                // properties are never read on the caller's context.
                CodelistLabels codelistLabels = CreateCustomerCodelistLabels();
                CodelistLabels STCodelistLabels = CreateCustomerSTCodelistLabels();

                // The customer labels go in first and the ST labels second, matching the
                // constructor's parameter order.
                presenter = new CustomerCodelistsPresenter(codelistLabels, STCodelistLabels);
            });
            return presenter;
        }

        /// <summary>
        /// Copies CustomerSTData's ST-prefixed labels into the generic CodelistLabels slots, so the
        /// presenter can read both sets through one type. The first text, integer and decimal
        /// labels come from properties without a digit. The second text label comes from
        /// STTextFiel2dLabel, and the other second labels come from properties ending in 2.
        /// </summary>
        private CodelistLabels CreateCustomerSTCodelistLabels()
        {
            return new CodelistLabels()
            {
                Codelist1Label = Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist1Label,
                Codelist2Label = Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist2Label,
                Codelist3Label = Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist3Label,
                Codelist4Label = Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist4Label,
                Codelist5Label = Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist5Label,
                Codelist6Label = Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist6Label,
                Codelist7Label = Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist7Label,
                Codelist8Label = Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist8Label,
                Codelist9Label = Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist9Label,
                Codelist10Label = Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist10Label,
                Codelist11Label = Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist11Label,
                Codelist12Label = Ixritec.BusinessLayer.Customers.CustomerSTData.STCodelist12Label,
                TextField1Label = Ixritec.BusinessLayer.Customers.CustomerSTData.STTextFieldLabel,
                TextField2Label = Ixritec.BusinessLayer.Customers.CustomerSTData.STTextFiel2dLabel,
                IntegerField1Label = Ixritec.BusinessLayer.Customers.CustomerSTData.STIntegerFieldLabel,
                IntegerField2Label = Ixritec.BusinessLayer.Customers.CustomerSTData.STIntegerField2Label,
                DecimalField1Label = Ixritec.BusinessLayer.Customers.CustomerSTData.STDecimalFieldLabel,
                DecimalField2Label = Ixritec.BusinessLayer.Customers.CustomerSTData.STDecimalField2Label
            };
        }

        /// <summary>
        /// A one-to-one copy of Customer's labels into the same slots, covering the six value
        /// fields and all twelve codelists.
        /// </summary>
        private CodelistLabels CreateCustomerCodelistLabels()
        {
            return new CodelistLabels()
            {
                TextField1Label = Ixritec.BusinessLayer.Customers.Customer.TextField1Label,
                TextField2Label = Ixritec.BusinessLayer.Customers.Customer.TextField2Label,
                IntegerField1Label = Ixritec.BusinessLayer.Customers.Customer.IntegerField1Label,
                IntegerField2Label = Ixritec.BusinessLayer.Customers.Customer.IntegerField2Label,
                DecimalField1Label = Ixritec.BusinessLayer.Customers.Customer.DecimalField1Label,
                DecimalField2Label = Ixritec.BusinessLayer.Customers.Customer.DecimalField2Label,
                Codelist1Label = Ixritec.BusinessLayer.Customers.Customer.Codelist1Label,
                Codelist2Label = Ixritec.BusinessLayer.Customers.Customer.Codelist2Label,
                Codelist3Label = Ixritec.BusinessLayer.Customers.Customer.Codelist3Label,
                Codelist4Label = Ixritec.BusinessLayer.Customers.Customer.Codelist4Label,
                Codelist5Label = Ixritec.BusinessLayer.Customers.Customer.Codelist5Label,
                Codelist6Label = Ixritec.BusinessLayer.Customers.Customer.Codelist6Label,
                Codelist7Label = Ixritec.BusinessLayer.Customers.Customer.Codelist7Label,
                Codelist8Label = Ixritec.BusinessLayer.Customers.Customer.Codelist8Label,
                Codelist9Label = Ixritec.BusinessLayer.Customers.Customer.Codelist9Label,
                Codelist10Label = Ixritec.BusinessLayer.Customers.Customer.Codelist10Label,
                Codelist11Label = Ixritec.BusinessLayer.Customers.Customer.Codelist11Label,
                Codelist12Label = Ixritec.BusinessLayer.Customers.Customer.Codelist12Label
            };
        }
    }
}
