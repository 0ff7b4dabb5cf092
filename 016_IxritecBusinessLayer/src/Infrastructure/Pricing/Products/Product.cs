using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Database.Repository;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Products
{
    /// <summary>
    /// Product object
    /// </summary>
    class Product
    {
        private readonly Lazy<List<Tuple<int, DateTime?, DateTime?>>> _groupIds;
        private readonly Lazy<Dictionary<string, int>> _packagings;
        private readonly IProductRepository _productRepository;

        internal Product(int productInternalId, IProductRepository productRepository)
        {
            ProductInternalId = productInternalId;
            _productRepository = productRepository;
            // The group list is loaded on first use with the current SalesTeamInternalId, so that
            // property must be set before IsInGroup is first called.
            _groupIds = new Lazy<List<Tuple<int, DateTime?, DateTime?>>>(() => _productRepository.GetGroupIds(ProductInternalId, this.SalesTeamInternalId));
            _packagings = new Lazy<Dictionary<string, int>>(() =>
            {
                var result = new Dictionary<string, int>();
                var packagings = _productRepository.GetPackagings(ProductInternalId);
                foreach (var packaging in packagings)
                {
                    // Keys are upper-cased so that lookups ignore case. Two packaging names
                    // differing only in case make Add throw on first access.
                    result.Add(packaging.Key.ToUpper(), packaging.Value);
                }
                return result;
            });
        }

        /// <summary>
        /// Product codelist 1
        /// </summary>
        internal int ProductCodelist1 { get; set; }

        /// <summary>
        /// Product ccodelist 2
        /// </summary>
        internal int ProductCodelist2 { get; set; }

        /// <summary>
        /// Product ccodelist 3
        /// </summary>
        internal int ProductCodelist3 { get; set; }

        /// <summary>
        /// Product ccodelist 4
        /// </summary>
        internal int ProductCodelist4 { get; set; }

        /// <summary>
        /// Product ccodelist 5
        /// </summary>
        internal int ProductCodelist5 { get; set; }

        /// <summary>
        /// Product ccodelist 6
        /// </summary>
        internal int ProductCodelist6 { get; set; }

        /// <summary>
        /// Product ccodelist 7
        /// </summary>
        internal int ProductCodelist7 { get; set; }

        /// <summary>
        /// Product ccodelist 8
        /// </summary>
        internal int ProductCodelist8 { get; set; }

        /// <summary>
        /// Product ccodelist 9
        /// </summary>
        internal int ProductCodelist9 { get; set; }

        /// <summary>
        /// Product ccodelist 10
        /// </summary>
        internal int ProductCodelist10 { get; set; }

        /// <summary>
        /// Product ccodelist 11
        /// </summary>
        internal int ProductCodelist11 { get; set; }

        /// <summary>
        /// Product ccodelist 12
        /// </summary>
        internal int ProductCodelist12 { get; set; }

        /// <summary>
        /// Minimal sales unit qty
        /// </summary>
        internal int? MinimalUnitQty { get; set; }

        /// <summary>
        /// SmallestUnitQty
        /// </summary>
        internal int SmallestUnitQty { get; set; }

        /// <summary>
        /// ProductInternalId
        /// </summary>
        internal int ProductInternalId { get; set; }
        /// <summary>
        /// SalesTeamInternalId
        /// </summary>
        public int SalesTeamInternalId { get; set; }

        /// <summary>
        /// Product sales team codelist 1
        /// </summary>
        public int? ProductSTCodelist1 { get; set; }

        /// <summary>
        /// Product sales team codelist 2
        /// </summary>
        public int? ProductSTCodelist2 { get; set; }

        /// <summary>
        /// Product sales team codelist 3
        /// </summary>
        public int? ProductSTCodelist3 { get; set; }

        /// <summary>
        /// Product sales team codelist 4
        /// </summary>
        public int? ProductSTCodelist4 { get; set; }

        /// <summary>
        /// Product sales team codelist 5
        /// </summary>
        public int? ProductSTCodelist5 { get; set; }

        /// <summary>
        /// Product sales team codelist 6
        /// </summary>
        public int? ProductSTCodelist6 { get; set; }

        /// <summary>
        /// Product sales team codelist 7
        /// </summary>
        public int? ProductSTCodelist7 { get; set; }

        /// <summary>
        /// Product sales team codelist 8
        /// </summary>
        public int? ProductSTCodelist8 { get; set; }

        /// <summary>
        /// Product sales team codelist 9
        /// </summary>
        public int? ProductSTCodelist9 { get; set; }

        /// <summary>
        /// Product sales team codelist 10
        /// </summary>
        public int? ProductSTCodelist10 { get; set; }

        /// <summary>
        /// Product sales team codelist 11
        /// </summary>
        public int? ProductSTCodelist11 { get; set; }

        /// <summary>
        /// Product sales team codelist 12
        /// </summary>
        public int? ProductSTCodelist12 { get; set; }

        /// <summary>
        /// ReferenceProductInternalId
        /// </summary>
        public int? ReferenceProductInternalId { get; set; }
        internal int CategoryId { get; set; }

        internal string CategoryIdPath { get; set; }

        /// <summary>
        /// Check if the product is in the price group
        /// </summary>
        internal bool IsInGroup(int groupInternalId, DateTime? deliveryDate)
        {
            // A null deliveryDate makes both comparisons false, so the product is never in any
            // group. An open start or end means unbounded. For example, a group from 1 May with no
            // end includes every date from 1 May onward.
            return _groupIds.Value.Exists(x => x.Item1 == groupInternalId
                  && deliveryDate >= (x.Item2 ?? DateTime.MinValue)
                  && deliveryDate <= (x.Item3 ?? DateTime.MaxValue.AddDays(-1)));
        }

        /// <summary>
        /// Check if the product has packaging
        /// </summary>
        internal bool HasPackaging(string packagingName)
        {
            // A null name returns false, and the name is matched without regard to case.
            return packagingName != null &&
                  _packagings.Value.ContainsKey(packagingName.ToUpper());
        }

        /// <summary>
        /// Get packaging qty
        /// </summary>
        internal int? GetPackagingQty(string packagingName)
        {
            // This is null when the name is null or unknown.
            int? qty = default;
            if (packagingName != null &&
                _packagings.Value.ContainsKey(packagingName.ToUpper()))
            {
                qty = _packagings.Value[packagingName.ToUpper()];
            }
            return qty;
        }
    }
}
