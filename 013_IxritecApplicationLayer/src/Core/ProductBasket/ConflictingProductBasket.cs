/*
 * Represents one product whose pending additions to a basket clash with each other or with the
 * item already in the basket, and lets the caller choose how to merge them. The constructor takes
 * the product and the add-ability from the first added item. It then builds the list of resolution
 * options and selects the first one, which computes the resulting quantity and package. Each later
 * assignment to SolvingConflict recomputes both and raises QuantityAndPackageChanged through the
 * UI context. Converting between packages scales each quantity by its package Qty divided by the
 * target package Qty, rounding the total up for products without fractional quantities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Core.ProductBasket
{
    /// <summary>
    /// Клас, що описує клас колекції співставлених продуктів
    /// </summary>
    public class ConflictingProductBasket : IProductBasketItem
    {
        /// <summary>
        /// Список можливих способів вирішення конфлікту колекції
        /// </summary>
        private List<SolvingConflict> _availableSolvingConflict;

        /// <summary>
        /// Вибраний спосіб вирішення конфлікту
        /// </summary>
        private SolvingConflict _solvingConflict;

        /// <summary>
        /// Створює початкову кількість товарів в корзині
        /// </summary>
        /// <param name="newProductAddedToBaskets">Додані товари до корзини</param>
        /// <param name="existingProductInBasket">Вже існуючі товари в корзині</param>
        internal ConflictingProductBasket(List<IProductBasketItem> newProductAddedToBaskets, ProductBasketItem existingProductInBasket)
        {
            // The list must not be empty, because First() below throws InvalidOperationException
            // on an empty sequence; only the first item supplies Product and CanAddToBasket.
            NewProductAddedToBaskets = newProductAddedToBaskets;
            ExistingProductInBasket = existingProductInBasket;
            Product = newProductAddedToBaskets.First().Product;
            ProductName = Product.Name;
            CanAddToBasket = newProductAddedToBaskets.First().CanAddToBasket;
            // This runs last because it reads both item properties, and its final selection goes
            // through the SolvingConflict setter. Since no handler can be attached yet, that first
            // calculation posts no event.
            InitSolvingConflicts();
        }

        /// <summary>
        /// Подія змінення кількості та пакету товару
        /// </summary>
        public event EventHandler QuantityAndPackageChanged;

        /// <summary>
        /// Продукт
        /// </summary>
        public Product Product
        {
            get;
        }

        /// <summary>
        /// Назва товара в корзині
        /// </summary>
        public string ProductName
        {
            get;
        }

        /// <summary>
        /// Кількість товару в корзині
        /// </summary>
        public decimal? ProductBasketItemQuantity
        {
            get;
            // Written only by SolvingConflictsnChanged, so it always reflects the last non-null
            // resolution chosen.
            private set;
        }

        /// <summary>
        /// Пакет товару в корзині
        /// </summary>
        public ProductPackage ProductBasketItemPackage
        {
            get;
            private set;
        }

        /// <summary>
        /// Можливість додати до корзини
        /// </summary>
        public bool CanAddToBasket
        {
            get;
        }

        /// <summary>
        /// Список доданих до корзини товарів
        /// </summary>
        public IEnumerable<IProductBasketItem> NewProductAddedToBaskets
        {
            get;
        }

        /// <summary>
        /// Поточний товар корзини
        /// </summary>
        public ProductBasketItem ExistingProductInBasket
        {
            get;
        }

        /// <summary>
        /// Можливі шляхи вирішення конфлікту
        /// </summary>
        public IEnumerable<SolvingConflict> AvailableSolvingConflicts
        {
            get
            {
                // This is the list built once by InitSolvingConflicts; its order is the order in
                // which options were added, and Skip is always last.
                return _availableSolvingConflict;
            }
        }

        /// <summary>
        /// Шлях вирішення конфлікту
        /// </summary>
        public SolvingConflict SolvingConflict
        {
            get
            {
                return _solvingConflict;
            }
            set
            {
                // Every assignment recomputes, even when the same option is set again. Assigning
                // null stores null but leaves quantity and package unchanged and raises no event.
                _solvingConflict = value;
                SolvingConflictsnChanged(_solvingConflict);
            }
        }

        /// <summary>
        /// Ініціалізує можливі варіанти вирішення конфлікту
        /// </summary>
        private void InitSolvingConflicts()
        {
            // The null check makes the option list get built only once per instance.
            if (_availableSolvingConflict == null)
            {
                _availableSolvingConflict = new List<SolvingConflict>();

                IProductBasketItem firstIProductBasketItem = NewProductAddedToBaskets.First();

                if (ExistingProductInBasket == null)
                {
                    // Finding no added item whose package differs from the first one means all
                    // additions share one package, so they can simply be summed (AddAnyway).
                    if (NewProductAddedToBaskets.FirstOrDefault(x => !x.ProductBasketItemPackage.Equals(firstIProductBasketItem.ProductBasketItemPackage)) == null)//якщо до корзини додаються товари з однаковими пакетами
                    {
                        _availableSolvingConflict.Add(new SolvingConflict(WayOfSolvingConflict.AddAnyway, firstIProductBasketItem.ProductBasketItemPackage));
                    }
                    else
                    {
                        // With mixed packages, one ConvertToAddedUnit option is offered per
                        // distinct package, in order of first appearance; packages A, B, A give
                        // options A then B.
                        foreach (IProductBasketItem productBasketItem in NewProductAddedToBaskets)
                        {
                            if (_availableSolvingConflict.FirstOrDefault(x => productBasketItem.ProductBasketItemPackage.Equals(x.Package)) == null)
                            {
                                _availableSolvingConflict.Add(new SolvingConflict(WayOfSolvingConflict.ConvertToAddedUnit, productBasketItem.ProductBasketItemPackage));
                            }
                        }
                    }
                }
                else
                {
                    // With an item already in the basket, the added packages are compared against
                    // the existing package instead of against each other.
                    if (NewProductAddedToBaskets.FirstOrDefault(x => !x.ProductBasketItemPackage.Equals(ExistingProductInBasket.Package)) == null)
                    {
                        _availableSolvingConflict.Add(new SolvingConflict(WayOfSolvingConflict.AddAnyway, ExistingProductInBasket.Package));
                    }
                    else
                    {
                        // The first option converts everything into the existing package. Because
                        // the distinct-package check below also sees this entry, an added package
                        // equal to the existing one is not offered a second time.
                        _availableSolvingConflict.Add(new SolvingConflict(WayOfSolvingConflict.ConvertToOriginalUnit, ExistingProductInBasket.Package));

                        foreach (IProductBasketItem productBasketItem in NewProductAddedToBaskets)
                        {
                            if (_availableSolvingConflict.FirstOrDefault(x => productBasketItem.ProductBasketItemPackage.Equals(x.Package)) == null)
                            {
                                _availableSolvingConflict.Add(new SolvingConflict(WayOfSolvingConflict.ConvertToAddedUnit, productBasketItem.ProductBasketItemPackage));
                            }
                        }
                    }
                }
                // Skip is appended in every branch, so the list is never empty and the default
                // selection below is never Skip.
                _availableSolvingConflict.Add(new SolvingConflict(WayOfSolvingConflict.Skip));

                // Assigning through the property rather than the field is what triggers the
                // initial quantity and package calculation.
                SolvingConflict = _availableSolvingConflict.First();
            }
        }

        /// <summary>
        /// Встановлює кількість та пакет товару при вирішені конфлікту
        /// </summary>
        /// <param name="solvingConflict">Об'єкт що описує конфлікт алгоритм його вирішення</param>
        private void SolvingConflictsnChanged(SolvingConflict solvingConflict)
        {
            if (solvingConflict != null)
            {
                IProductBasketItem firstIProductBasketItem = NewProductAddedToBaskets.First();

                if (solvingConflict.Way == WayOfSolvingConflict.Skip)//якщо пропустити, то беремо поточний стан 
                {
                    if (ExistingProductInBasket != null)//якщо вже є в корзині
                    {
                        // Skip keeps the basket as it is; with no existing item there is nothing
                        // to keep, so both values become null.
                        ProductBasketItemQuantity = ExistingProductInBasket.Quantity;
                        ProductBasketItemPackage = ExistingProductInBasket.Package;
                    }
                    else
                    {
                        ProductBasketItemQuantity = null;
                        ProductBasketItemPackage = null;
                    }
                }
                else if (solvingConflict.Way == WayOfSolvingConflict.AddAnyway)//якщо додати як є
                {
                    if (ExistingProductInBasket != null)//якщо вже є в корзині
                    {
                        // Sum over decimal? ignores null quantities, but a null existing Quantity
                        // makes the lifted addition null. Example: existing 2 plus added 3 and 1
                        // gives 6. AddAnyway is only offered when every added package equals the
                        // existing one, so the first item's package matches it.
                        decimal? productBasketItemQuantity = ExistingProductInBasket.Quantity + NewProductAddedToBaskets.Sum(x => x.ProductBasketItemQuantity);
                        ProductBasketItemQuantity = productBasketItemQuantity;
                        ProductBasketItemPackage = firstIProductBasketItem.ProductBasketItemPackage;
                    }
                    else
                    {
                        decimal? productBasketItemQuantity = NewProductAddedToBaskets.Sum(x => x.ProductBasketItemQuantity);
                        ProductBasketItemQuantity = productBasketItemQuantity;
                        ProductBasketItemPackage = firstIProductBasketItem.ProductBasketItemPackage;
                    }
                }
                else if (solvingConflict.Way == WayOfSolvingConflict.ConvertToAddedUnit)//конвертацiя до пакету, вказаного додавання
                {
                    List<Tuple<ProductPackage, decimal>> sourcePackageQuantityCollection = new List<Tuple<ProductPackage, decimal>>();

                    if (ExistingProductInBasket != null)
                    {
                        // A null existing quantity is left out of the conversion instead of being
                        // counted as zero.
                        if (ExistingProductInBasket.Quantity != null)
                        {
                            sourcePackageQuantityCollection.Add(new Tuple<ProductPackage, decimal>(ExistingProductInBasket.Package, (decimal)ExistingProductInBasket.Quantity));
                        }
                    }

                    foreach (IProductBasketItem item in NewProductAddedToBaskets)
                    {
                        // Added items with a null quantity count as 0.
                        sourcePackageQuantityCollection.Add(new Tuple<ProductPackage, decimal>(item.ProductBasketItemPackage, item.ProductBasketItemQuantity.GetValueOrDefault()));
                    }
                    // All quantities, including the existing one, are converted into the package
                    // the chosen option names.
                    decimal? productBasketItemQuantity = ConvertUnit(sourcePackageQuantityCollection, solvingConflict.Package, firstIProductBasketItem.Product);

                    ProductBasketItemQuantity = productBasketItemQuantity;
                    ProductBasketItemPackage = solvingConflict.Package;
                }
                else if (solvingConflict.Way == WayOfSolvingConflict.ConvertToOriginalUnit)//конвертацiя до оригiнального  пакета
                {
                    if (ExistingProductInBasket != null)
                    {
                        List<Tuple<ProductPackage, decimal>> sourcePackageQuantityCollection = new List<Tuple<ProductPackage, decimal>>();
                        foreach (IProductBasketItem item in NewProductAddedToBaskets)
                        {
                            sourcePackageQuantityCollection.Add(new Tuple<ProductPackage, decimal>(item.ProductBasketItemPackage, item.ProductBasketItemQuantity.GetValueOrDefault()));
                        }
                        // Only the added items are converted; the existing quantity is already in
                        // the target package and is added unchanged, so a null existing Quantity
                        // yields null. Example: existing 1, plus added 12 of Qty 1 into Qty 6,
                        // gives 2 + 1 = 3.
                        decimal? productBasketItemQuantity = ConvertUnit(sourcePackageQuantityCollection, ExistingProductInBasket.Package, firstIProductBasketItem.Product) + ExistingProductInBasket.Quantity;

                        ProductBasketItemQuantity = productBasketItemQuantity;
                        // This option is only offered when an existing item exists. Even so, if it
                        // were null the values would stay unchanged while the event below would
                        // still fire.
                        ProductBasketItemPackage = ExistingProductInBasket.Package;
                    }
                }
                // This is reached for every non-null option, including ones that changed nothing.
                OnQuantityAndPackageChanged();
            }
        }

        /// <summary>
        /// Відбуваєть конвертація кількості та пакету товара
        /// </summary>
        /// <param name="sourcePackageQuantityCollection">Колекція кількостей та відповідних до них пакетів</param>
        /// <param name="destPackage">Пакет в який відбувається конвертація всіх кількостей</param>
        /// <param name="product">Продукт</param>
        private decimal? ConvertUnit(List<Tuple<ProductPackage, decimal>> sourcePackageQuantityCollection, ProductPackage destPackage, Product product)
        {
            // Each quantity is multiplied by its package Qty and divided by the target Qty, and
            // rounding is applied to the total, not per item. Example: 2 of Qty 6 plus 3 of Qty 1
            // into Qty 6 gives (12 + 3) / 6 = 2.5, or 3 when fractions are not allowed. A target
            // Qty of 0 makes decimal division throw DivideByZeroException.
            return product.IsWithFractionalQuantity ?
                sourcePackageQuantityCollection.Sum(x => ((x.Item2 * (decimal)x.Item1.Qty) / (decimal)destPackage.Qty)) :
                Convert.ToDecimal(Math.Ceiling(sourcePackageQuantityCollection.Sum(x => ((x.Item2 * (decimal)x.Item1.Qty) / (decimal)destPackage.Qty))));
        }

        /// <summary>
        /// Відбувається виклик події змінення кількості та пакету
        /// </summary>
        private void OnQuantityAndPackageChanged()
        {
            // Copying the delegate to a local means the null check and the call below use the same
            // handler list, even if subscribers change in between.
            EventHandler handler = QuantityAndPackageChanged;
            if (handler != null)
            {
                // The call is handed to ApplicationSessionContext.Instance.PostInUiContext, so
                // when and on which thread handlers run depends on that method; the handler list
                // captured above is the one that gets invoked.
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                        {
                            handler(this, EventArgs.Empty);
                        });
            }
        }
    }
}
