/*
 * Builds a ProductCodelistsPresenter by copying the current field and codelist names from the
 * static members of Product, ProductSTData and ProductListingData into three CodelistLabels
 * objects. The copying and the presenter construction both run inside a delegate handed to
 * CustomTaskScheduler.Schedule. The caller receives the presenter once that scheduled work has
 * been awaited. The names are read here once, so a presenter built earlier does not re-read the
 * business layer for its labels.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Codelists
{
    /// <summary>
    /// Factory na vytvoření presenteru pro zacházení s číselníky u výrobků.
    /// </summary>
    public class ProductCodelistsPresenterFactory
    {
        /// <summary>
        /// Vytvoří nový presenter pro zacházení s číselníky u výrobků.
        /// </summary>
        public async Task<ProductCodelistsPresenter> CreateProductCodelistsPresenterAsync()
        {
            // The variable starts as null and is set inside the scheduled delegate. It is returned
            // after the await, so the returned value relies on the scheduled task completing only
            // after the delegate has run.
            ProductCodelistsPresenter result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // The three label sets are built in the order plain, ST, listing and passed to the
                // constructor in that same order, matching its parameters. Because all three share
                // one type, a mismatch here would not be caught by the compiler.
                CodelistLabels codelistLabels = CreateProductCodelistLabels();
                CodelistLabels productSTCodelistLabels = CreateProductSTCodelistLabels();
                CodelistLabels productListingCodelistLabels = CreateProductListingCodelistLabels();
                result = new ProductCodelistsPresenter(codelistLabels, productSTCodelistLabels, productListingCodelistLabels);
            });
            return result;
        }

        /// <summary>
        /// Vytvoří aktuální nastavení názvů (aliasů) pro volitelná pole a číselníky danou business vrstvou.
        /// </summary>
        /// <returns>Aktuální nastavení.</returns>
        private CodelistLabels CreateProductCodelistLabels()
        {
            // Copies all eighteen slots from Product: twelve codelists and two each of text,
            // integer and decimal fields. The integer slots take Product.IntegerFiel1dLabel and
            // Product.IntegerFiel2dLabel.
            return new CodelistLabels
            {
                Codelist1Label = Product.Codelist1Label,
                Codelist2Label = Product.Codelist2Label,
                Codelist3Label = Product.Codelist3Label,
                Codelist4Label = Product.Codelist4Label,
                Codelist5Label = Product.Codelist5Label,
                Codelist6Label = Product.Codelist6Label,
                Codelist7Label = Product.Codelist7Label,
                Codelist8Label = Product.Codelist8Label,
                Codelist9Label = Product.Codelist9Label,
                Codelist10Label = Product.Codelist10Label,
                Codelist11Label = Product.Codelist11Label,
                Codelist12Label = Product.Codelist12Label,
                TextField1Label = Product.TextField1Label,
                TextField2Label = Product.TextField2Label,
                IntegerField1Label = Product.IntegerFiel1dLabel,
                IntegerField2Label = Product.IntegerFiel2dLabel,
                DecimalField1Label = Product.DecimalField1Label,
                DecimalField2Label = Product.DecimalField2Label
            };
        }

        /// <summary>
        /// Vytvoří aktuální nastavení názvů (aliasů) pro volitelná pole a číselníky ST v produktech danou business vrstvou.
        /// </summary>
        /// <returns>Aktuální nastavení.</returns>
        private CodelistLabels CreateProductSTCodelistLabels()
        {
            // Copies the same eighteen slots from ProductSTData. The ST text, integer and decimal
            // names without a digit go into the first slot of each pair.
            return new CodelistLabels
            {
                Codelist1Label = ProductSTData.STCodelist1Label,
                Codelist2Label = ProductSTData.STCodelist2Label,
                Codelist3Label = ProductSTData.STCodelist3Label,
                Codelist4Label = ProductSTData.STCodelist4Label,
                Codelist5Label = ProductSTData.STCodelist5Label,
                Codelist6Label = ProductSTData.STCodelist6Label,
                Codelist7Label = ProductSTData.STCodelist7Label,
                Codelist8Label = ProductSTData.STCodelist8Label,
                Codelist9Label = ProductSTData.STCodelist9Label,
                Codelist10Label = ProductSTData.STCodelist10Label,
                Codelist11Label = ProductSTData.STCodelist11Label,
                Codelist12Label = ProductSTData.STCodelist12Label,
                TextField1Label = ProductSTData.STTextFieldLabel,
                TextField2Label = ProductSTData.STTextFiel2dLabel,
                IntegerField1Label = ProductSTData.STIntegerFieldLabel,
                IntegerField2Label = ProductSTData.STIntegerField2Label,
                DecimalField1Label = ProductSTData.STDecimalFieldLabel,
                DecimalField2Label = ProductSTData.STDecimalField2Label
            };
        }

        /// <summary>
        /// Vytvoří aktuální nastavení názvů (aliasů) pro volitelná pole v produktech danou business vrstvou.
        /// </summary>
        /// <returns>Aktuální nastavení.</returns>
        private CodelistLabels CreateProductListingCodelistLabels()
        {
            // Only the six field slots are set here. The codelist slots keep whatever default
            // CodelistLabels gives them, and the presenter never reads codelist names from this
            // set.
            return new CodelistLabels
            {
                TextField1Label  = ProductListingData.TextField1Label,
                TextField2Label = ProductListingData.TextField2Label,
                DecimalField1Label = ProductListingData.DecimalField1Label,
                DecimalField2Label = ProductListingData.DecimalField2Label,
                IntegerField1Label = ProductListingData.IntegerField1Label,
                IntegerField2Label = ProductListingData.IntegerField2Label
            };
        }
    }
}
