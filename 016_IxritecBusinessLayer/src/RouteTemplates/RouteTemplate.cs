/*
 * Represents one route template owned by a user, either loaded from its RouteTemplate row or
 * created empty as a new template. Items come from a lazily created RouteTemplateItemCollection,
 * and the creator from a lazily resolved User. Save first checks edit permission, then validates
 * mandatory fields on the header and on every item, and only then hands the object to
 * RouteTemplateRepository. Copy goes to CopyRouteTemplateRepository. Delete marks the object so
 * that a later Save is refused.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.RouteTemplates.Repository;

namespace Ixritec.BusinessLayer.RouteTemplates
{
    /// <summary>
    /// Trieda predstavuje sablonu mapovania trasy 
    /// </summary>
    public class RouteTemplate
    {
        /// <summary>
        /// The column aliases match the names that FillFieldsFromDataReader reads.
        /// </summary>
        private const string RouteTemplateStatement = @"
         select RouteTemplate.RT_ID as RouteTemplateInternalId,
                RouteTemplate.RT_RealID as Id,
                RouteTemplate.RT_Name as Name,
                RouteTemplate.RT_TReserved as TextField,
                RouteTemplate.RT_LReserved as IntegerField,
                RouteTemplate.RT_NReserved as DecimalField,
                RouteTemplate.RT_Creator as Creator
           from RouteTemplate
          where RouteTemplate.RT_ID = @routeTemplateId";

        private readonly RouteTemplateRepository _routeTemplateRepository;
        private readonly CopyRouteTemplateRepository _copyRouteTemplateRepository;
        /// <summary>
        /// Created on first access to RouteTemplateItems. The collection holds this instance and
        /// filters by the RouteTemplateInternalId it had when its condition was last set.
        /// </summary>
        private readonly Lazy<RouteTemplateItemCollection> _routeTemplateItemCollection;
        /// <summary>
        /// Set by Delete; once true, Save throws from CheckMandatoryField.
        /// </summary>
        private bool _deletedItem;
        /// <summary>
        /// Not readonly, because FillFieldsFromDataReader replaces it after the row is read.
        /// </summary>
        private Lazy<User> _creator;

        /// <summary>
        /// Loads an existing template for the given owner, and throws RecordNotFoundException when
        /// no row has the given id.
        /// </summary>
        internal RouteTemplate(int routeTemplateInternalId, User user)
        {
            User = user;

            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(RouteTemplateStatement, true,
                new DbIntParameter("routeTemplateId", routeTemplateInternalId)))
            {
                if (dataReaderRow == null)
                    throw new RecordNotFoundException();

                FillFieldsFromDataReader(dataReaderRow);
            }

            _routeTemplateRepository = new RouteTemplateRepository();
            _copyRouteTemplateRepository = new CopyRouteTemplateRepository();
            _routeTemplateItemCollection = new Lazy<RouteTemplateItemCollection>(() => new RouteTemplateItemCollection(this));
        }

        /// <summary>
        /// Builds an unsaved template with a null RouteTemplateInternalId; the owner is also taken
        /// as its creator.
        /// </summary>
        internal RouteTemplate(User user)
        {
            User = user;
            _creator = new Lazy<User>(() => user);
            _routeTemplateRepository = new RouteTemplateRepository();
            _copyRouteTemplateRepository = new CopyRouteTemplateRepository();
            _routeTemplateItemCollection = new Lazy<RouteTemplateItemCollection>(() => new RouteTemplateItemCollection(this));
        }

        /// <summary>
        /// Interny ID sablony trasy - pouziva sa interne v BL
        /// </summary>
        public int? RouteTemplateInternalId { get; internal set; }

        /// <summary>
        /// ID sablony trasy - pouziva sa externe na strane AFS
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Nazov sablony trasy.
        /// </summary>
        [MandatoryField]
        public string Name { get; set; }
    
        /// <summary>
        /// Pole typu text, ktore je urcene pre pouzivatela
        /// </summary>
        public string TextField { get; set; }

        /// <summary>
        /// Pole typu integer, ktore je urcene pre pouzivatela
        /// </summary>
        public int? IntegerField { get; set; }

        /// <summary>
        /// Pole typu decimal, ktore je urcene pre pouzivatela
        /// </summary>
        public decimal? DecimalField { get; set; }

        /// <summary>
        /// Kolekcia poloziek sablony trasy.
        /// </summary>
        public RouteTemplateItemCollection RouteTemplateItems
        {
            get { return _routeTemplateItemCollection.Value; }
        }
         
        /// <summary>
        /// Pouzivatel, ktory vytvoril sablonu.
        /// </summary>
        public User Creator
        {
            // Resolved on first access. It is null when the stored creator id is empty or
            // User.CheckIfExists does not find it.
            get { return _creator.Value; }
        }

        /// <summary>
        /// Pouzivatel, ktory vlastní sablonu.
        /// </summary>
        internal User User { get; private set; }

        /// <summary>
        /// Ulozi sablonu do databazy (INSERT alebo UPDATE)
        /// </summary>
        public void Save()
        {
            // The permission check runs before validation, so a refused edit throws even when the
            // data is invalid.
            CheckIfEditIsAllowed();

            // CheckMandatoryField either returns true or throws, so the repository is reached only
            // when every check passes.
            if (CheckMandatoryField())
                _routeTemplateRepository.Save(this);
        }

        /// <summary>
        /// Vytvori kopiu sablony mapovania trasy.
        /// </summary>
        /// <returns>Kopia sablony mapovania trasy.</returns>
        public RouteTemplate Copy()
        {
            // The copy is made from the stored rows, so unsaved changes on this object are not
            // carried over.
            return _copyRouteTemplateRepository.Copy(this);
        }

        /// <summary>
        /// Vymaze sablonu z databazy (DELETE)
        /// </summary>
        internal void Delete()
        {
            CheckIfEditIsAllowed();
            // An unsaved template has no rows, so it is only flagged as deleted.
            if (RouteTemplateInternalId != null)
                _routeTemplateRepository.Delete(this);

            _deletedItem = true;
        }
        
        private bool CheckMandatoryField()
        {
            // [MandatoryField] nemoze to byt automaticka validacia, pretoze nie vsetky poloziek musia byt povinne
            var fieldsChecker = new CheckFields();
            if (fieldsChecker.AreMandatoryFieldsFilled(this) == false)
                throw new InvalidOperationException("Mandatory field not filled !");

            
            // Items must be loaded so that each one can be checked. This also leaves them loaded
            // for the repository's Save.
            if (RouteTemplateItems.IsLoaded == false)
                RouteTemplateItems.LoadItems();
            if (RouteTemplateItems.Any(routeTemplateItem => fieldsChecker.AreMandatoryFieldsFilled(routeTemplateItem) == false))
                throw new InvalidOperationException("Mandatory field not filled !");

            // Checked after field validation, so a deleted template with empty fields reports the
            // mandatory-field error first.
            if (_deletedItem)
                throw new InvalidOperationException("Route template is deleted !");

            return true;
        }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            RouteTemplateInternalId = dataReaderRow.GetIntValue("RouteTemplateInternalId");
            Id = dataReaderRow.GetStringValue("Id", true);
            Name = dataReaderRow.GetStringValue("Name", true);
            TextField = dataReaderRow.GetStringValue("TextField", true);
            IntegerField = dataReaderRow.GetIntValue("IntegerField");
            DecimalField = dataReaderRow.GetDecimalValue("DecimalField");

            // The creator id is read now but resolved lazily, so the User object is built only if
            // Creator is read.
            var userId = dataReaderRow.GetIntValue("Creator");
            _creator = new Lazy<User>(() =>
                                     {
                                         if (!userId.HasValue || !User.CheckIfExists(userId.Value))
                                             return null;
                                         return new User(userId.Value);
                                     });
        }

        private void CheckIfEditIsAllowed()
        {
            // Only the OnlyCreator mode restricts edits. In that mode, a template whose creator
            // cannot be resolved counts as not created by its owner, so it cannot be edited.
            if (User.Configuration.EditRouteTemplatesMode == EditRouteTemplatesMode.OnlyCreator && !IsUserCreator())
                throw new InvalidOperationException("Edit route template is not allowed !");
        }

        private bool IsUserCreator()
        {
            // Compares internal ids rather than references, because Creator is a separately
            // constructed User.
            return User != null && Creator != null && User.UserInternalId == Creator.UserInternalId;
        }
    }
}
