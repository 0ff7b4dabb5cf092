using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    /// <summary>
    /// A delivered compensation.
    /// </summary>
    public abstract class Compensation
    {
        #region Public Properties

        /// <summary>
        /// Gets the compensation number.
        /// </summary>
        public abstract string CompensationNumber { get; }

        /// <summary>
        /// Gets the total value.
        /// </summary>
        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public abstract decimal TotalValue { get; }

        /// <summary>
        /// Gets total value of the compensation without VAT.
        /// </summary>
        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public abstract decimal TotalValueWithoutVAT { get; }

        /// <summary>
        /// Gets the compensating total value.
        /// </summary>
        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public abstract decimal CompensatingTotalValue { get; }

        /// <summary>
        /// Gets the compensating total value without VAT.
        /// </summary>
        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public abstract decimal CompensatingTotalValueWithoutVAT { get; }

        /// <summary>
        /// Gets the sum of all compensated products by rows
        /// </summary>
        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public abstract decimal CompensatedTotalValue { get; }

        /// <summary>
        /// Gets the sum of all compensated products by rows without VAT
        /// </summary>
        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public abstract decimal CompensatedTotalValueWithoutVAT { get; }

        /// <summary>
        /// Gets the delivery note.
        /// </summary>
        public abstract string DeliveryNote { get; }

        /// <summary>
        /// Gets the delivery date.
        /// </summary>
        public abstract DateTime DeliveryDate { get; }

        /// <summary>
        /// Gets the purchase order number.
        /// </summary>
        public abstract string CompensationPONumber { get; }
        
        /// <summary>
        /// Gets the signature as bytes.
        /// </summary>
        public abstract byte[] Signature { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the compensation type asynchronously.
        /// </summary>
        /// <returns>The compensation type.</returns>
        public abstract Task<CompensationTypeSTData> GetTypeAsync();

        /// <summary>
        /// Gets the user asynchronously.
        /// </summary>
        /// <returns>The user.</returns>
        public abstract Task<User> GetUserAsync();

        /// <summary>
        /// Gets the sales team asynchronously.
        /// </summary>
        /// <returns>The sales team.</returns>
        public abstract Task<SalesTeam> GetSalesTeamAsync();

        /// <summary>
        /// Gets the codelist value label asynchronously.
        /// </summary>
        /// <returns>
        /// A string containing the codelist value label.
        /// </returns>
        public abstract Task<string> GetCodelist1LabelAsync();

        /// <summary>
        /// Gets the codelist 2 value label asynchronously.
        /// </summary>
        /// <returns>
        /// A string containing the codelist value label.
        /// </returns>
        public abstract Task<string> GetCodelist2LabelAsync();

        /// <summary>
        /// Gets the codelist 3 value label asynchronously.
        /// </summary>
        /// <returns>
        /// A string containing the codelist value label.
        /// </returns>
        public abstract Task<string> GetCodelist3LabelAsync();

        /// <summary>
        /// Gets the codelist 4 value label asynchronously.
        /// </summary>
        /// <returns>
        /// A string containing the codelist value label.
        /// </returns>
        public abstract Task<string> GetCodelist4LabelAsync();

        /// <summary>
        /// Gets the codelist 5 value label asynchronously.
        /// </summary>
        /// <returns>
        /// A string containing the codelist value label.
        /// </returns>
        public abstract Task<string> GetCodelist5LabelAsync();

        /// <summary>
        /// Gets the codelist 6 value label asynchronously.
        /// </summary>
        /// <returns>
        /// A string containing the codelist value label.
        /// </returns>
        public abstract Task<string> GetCodelist6LabelAsync();

        /// <summary>
        /// Gets the text field value label asynchronously.
        /// </summary>
        /// <returns>
        /// A string containing the textfield value label.
        /// </returns>
        public abstract Task<string> GetTextFieldLabelAsync();

        /// <summary>
        /// Gets the integer field value labels asynchronously.
        /// </summary>
        /// <returns>
        /// A string containing the integer value label.
        /// </returns>
        public abstract Task<string> GetIntegerFieldLabelAsync();

        /// <summary>
        /// Gets the decimal field value labels asynchronously.
        /// </summary>
        /// <returns>
        /// A string containing the decimal value label.
        /// </returns>
        public abstract Task<string> GetDecimalFieldLabelAsync();

        #endregion
    }
}
