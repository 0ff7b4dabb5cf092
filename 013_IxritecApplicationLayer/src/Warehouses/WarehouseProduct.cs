/*
 * Abstract base for a product in a warehouse operation, holding the wrapped product, its packages
 * and the selected package. Subclasses call InitializeBase, which wraps the product and loads all
 * packages. It picks the default package or, failing that, the package with the smallest quantity.
 * Setting Package later rejects null and then runs the subclass hook AfterPackageChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.ApplicationLayer.Warehouses
{
    public abstract class WarehouseProduct
    {
        private Products.ProductPackage _package;

        public Products.Product Product
        {
            get;
            private set;
        }

        public Products.ProductPackage DefaultPackage
        {
            get;
            private set;
        }

        public Core.Presenters.CollectionPresenter<Products.ProductPackage> AvailablePackages
        {
            get;
            private set;
        }

        public Products.ProductPackage Package
        {
            get
            {
                return _package;
            }
            set
            {
                if (value == null)
                {
                    throw new NullReferenceException("Product package");
                }

                _package = value;
                AfterPackageChanged();
            }
        }

        public abstract Data.WarehouseProductType Type { get; }

        public event EventHandler BarcodeScannerQuantityChanged;

        internal virtual void OnBarcodeScannerQuantityChanged()
        {
            var handler = BarcodeScannerQuantityChanged;
            if (handler != null)
            {
                // The handler is copied before the null check, and the call is posted to the UI
                // context rather than raised on the calling thread.
                ApplicationSessionContext.Instance.PostInUiContext(() => handler(this, EventArgs.Empty));
            }
        }

        [Core.Attributes.SchedulerInvocationRequired]
        protected void InitializeBase(BusinessLayer.Products.Product product)
        {
            Product = new Products.Product(product);

            InitializePackages(product);
        }

        [Core.Attributes.SchedulerInvocationRequired]
        private void InitializePackages(BusinessLayer.Products.Product product)
        {
            var defaultPackage = product.GetDefaultPackage();

            var packages = product.GetAllPackages();
            packages.LoadItems();
            var packagesApplication = new List<Products.ProductPackage>();
            foreach (var package in packages)
            {
                packagesApplication.Add(new Products.ProductPackage(package));
            }

            AvailablePackages = new Core.Presenters.CollectionPresenter<Products.ProductPackage>(packagesApplication);

            // Example: with no default package and packages of Qty 6, 1 and 12, the one with Qty 1
            // is chosen. With no packages at all, DefaultPackage is null.
            DefaultPackage = defaultPackage != null ? new Products.ProductPackage(defaultPackage) : packagesApplication.OrderBy(x => x.BlProductPackage.Qty).FirstOrDefault();
            // Assigns the field rather than the Package setter, so AfterPackageChanged does not
            // run during initialization and a null result does not throw.
            _package = DefaultPackage;
        }

        protected abstract void AfterPackageChanged();
    }
}
