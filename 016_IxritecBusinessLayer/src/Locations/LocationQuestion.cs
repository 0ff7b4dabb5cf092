/*
 * Base for questions asked about a product at a location. It is filled from one row that the
 * caller supplies, holding the question's key, field id, text, mandatory flag and three free-form
 * values. Subclasses fix Type and load their own answer through the shared repository, which is
 * created when it is first used. Read-only state follows the location, and the labels for the
 * free-form fields come from custom labels.
 */
using System;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Locations.Repository;

namespace Ixritec.BusinessLayer.Locations
{
    public abstract class LocationQuestion
    {
        internal LocationQuestion(Location location, DbDataReaderRow dataReaderRow)
        {
            _location = location;
            // Subclass constructor bodies run after this base constructor returns, so they can
            // rely on the filled fields and on the repository being reachable.
            FillFieldsFromDataReader(dataReaderRow);
            _locationQuestionRepository = new Lazy<LocationQuestionRepository>(() => new LocationQuestionRepository());
        }

        public int LocationQuestionInternalId { get; internal set; }

        public string QuestionText { get; internal set; }

        public bool IsMandatory { get; internal set; }

        public bool IsReadOnly => _location.IsReadOnly;

        public string TextField { get; internal set; }

        public abstract LocationQuestionType Type { get; }

        public int? IntegerField { get; internal set; }

        public decimal? DecimalField { get; internal set; }

        public static string TextFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.LocationQuestionCustomText);

        public static string DecimalFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.LocationQuestionCustomDecimal);

        public static string IntegerFieldLabel => CustomLabelLoader.GetLabel(CustomLabel.LocationQuestionCustomInteger);

        internal LocationQuestionRepository LocationQuestionRepository => _locationQuestionRepository.Value;

        internal string LocationQuestionFieldId { get; private set; }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            LocationQuestionInternalId = dataReaderRow.GetIntValue("LocationQuestionInternalId").GetValueOrDefault();
            LocationQuestionFieldId = dataReaderRow.GetStringValue("FieldID", true);
            QuestionText = dataReaderRow.GetStringValue("QuestionText", true);
            // IsMandatory is cast from a nullable bool, so its column must be non-null, while
            // IntegerField and DecimalField are kept as nullable values without a default.
            IsMandatory = (bool)dataReaderRow.GetBoolValue("IsMandatory");
            TextField = dataReaderRow.GetStringValue("TextField", true);
            IntegerField = dataReaderRow.GetIntValue("IntegerField");
            DecimalField = dataReaderRow.GetDecimalValue("DecimalField");
        }

        private readonly Location _location;
        private readonly Lazy<LocationQuestionRepository> _locationQuestionRepository;
    }
}
