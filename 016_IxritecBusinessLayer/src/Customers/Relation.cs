/*
 * Abstract base for a relation between customers or contacts: its stored id, its relationship
 * codelist item, its kind, and a validation step that derived classes supply.
 */
using System;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Customers
{
    public abstract class Relation
    {
        public abstract int? RelationInternalId { get; internal set; }

        public abstract CodelistItem Relationship { get; set; }

        public abstract RelationType Type { get; }

        public abstract RelationshipValidationResult Validate();
    }
}
