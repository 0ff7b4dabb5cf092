/*
 * Collects the data for a drivers log that has no database row yet and saves it once, either as in
 * progress or as final. Properties can be set freely. The two attribute types mark which fields
 * belong to each target, and only MileageAtEnd is marked for final alone. Each save method
 * validates through DriversLogValidationRepository and throws with the failed identifications if
 * validation fails; otherwise it returns the object built by DriversLogRepository. Both saves
 * share one flag, so after either succeeds any further save throws.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Cars.Repository;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Cars
{
    public class NewDriversLog : DriversLog
    {
        #region Private Readonly Fields

        private readonly DriversLogRepository _driversLogRepository;
        private readonly DriversLogValidationRepository _driversLogValidationRepository;

        #endregion

        #region Private Fields

        private bool _isSave;

        #endregion

        internal NewDriversLog(User userOwner, Car car)
            : base(userOwner, null)
        {
            User = userOwner;
            Car = car;
            _driversLogRepository = new DriversLogRepository();
            _driversLogValidationRepository = new DriversLogValidationRepository();
        }

        public override DriversLogStatus Status => DriversLogStatus.New;
        [MandatoryFieldForFinal, MandatoryFieldForInProgress]
        public Car Car { get; set; }
        public User User { get; private set; }

        [MandatoryFieldForFinal, MandatoryFieldForInProgress]
        public DateTime? Date { get; set; }

        [MandatoryFieldForFinal, MandatoryFieldForInProgress]
        public DriversLogType Type { get; set; }

        public ILocationInfo StartLocation { get; set; }
        public ILocationInfo EndLocation { get; set; }

        [MandatoryFieldForFinal, MandatoryFieldForInProgress]
        public int? MileageAtStart { get; set; }

        [MandatoryFieldForFinal]
        public int? MileageAtEnd { get; set; }

        public string Note { get; set; }

        public DriversLogValidation ValidateAsFinal()
        {
            return _driversLogValidationRepository.ValidateAsFinal(this);
        }

        public DriversLogValidation ValidateAsInProgress()
        {
            return _driversLogValidationRepository.ValidateAsInProgress(this);
        }

        public FinalDriversLog SaveAsFinal()
        {
            if (_isSave)
            {
                throw new InvalidOperationException("_isSave value: true");
            }
            var validationFinal = ValidateAsFinal();
            if (!validationFinal.Result)
            {
                string identifications = GetFailedValidationIdentifications(validationFinal);

                throw new InvalidOperationException("ValidationResult: false, Identifications: " + identifications);
            }
            var finalLog = _driversLogRepository.SaveAsFinal(this);
            // Set only after the repository returns, so a failing save leaves the object saveable.
            _isSave = true;
            return finalLog;
        }

        /// <summary>
        /// Checks only the fields needed for in progress, so MileageAtEnd may stay null; the
        /// returned InProgressDriversLog is a separate object that can later be saved as final.
        /// </summary>
        public InProgressDriversLog SaveAsInProgress()
        {
            if (_isSave)
            {
                throw new InvalidOperationException("_isSave value: true");
            }
            var validationInProgress = ValidateAsInProgress();
            if (!validationInProgress.Result)
            {
                string identifications = GetFailedValidationIdentifications(validationInProgress);

                throw new InvalidOperationException("ValidationResult: false, Identifications: " + identifications);
            }
            var inProgressLog = _driversLogRepository.SaveAsInProgress(this);
            _isSave = true;
            return inProgressLog;
        }

        private static string GetFailedValidationIdentifications(DriversLogValidation validationResult)
        {
            // Joins every failed identification with spaces: failures A and B give "A B", and no
            // failures give an empty string.
            var validationIdentifications = validationResult.FailedValidations.Select(x => x.Identification.ToString());
            return string.Join(" ", validationIdentifications);
        }
    }
}
