/*
 * Loads one contract-type localization row matched by both the contract type id and the
 * localization id, filling the id and name at once and deferring the form definition and contract
 * type to Lazy wrappers built from the row's ids. The constructor stores customer and user first,
 * runs the query through the current database context, throws RecordNotFoundException when no row
 * comes back, and then hands the row to FillFieldsFromDataReader. The lazy factories capture those
 * stored customer and user values, so the related objects are only created on first access.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Contracts
{
  /// <summary>
  /// Class representing jazyková mutace smlouvy.
  /// </summary>
  public class ContractTypeLanguage
  {
    /// <summary>
    /// Both conditions must hold, so a localization id that belongs to a different contract type
    /// returns no row.
    /// </summary>
    private const string ContractTypeLanguageStatement = @"
         select ContractTypeLocalization.CTL_ID as ContractTypeLanguageInternalId,
                ContractTypeLocalization.CTL_Language as Name,
                ContractTypeLocalization.FRM_ID as FormInternalId,
                ContractTypeLocalization.CT_ID as ContractTypeId                
         from ContractTypeLocalization
         where ContractTypeLocalization.CT_ID = @contractTypeInternalId
           and ContractTypeLocalization.CTL_ID = @ctlId";

    /// <summary>
    /// Stays null until FillFieldsFromDataReader runs; once the constructor succeeds, both wrappers
    /// are set.
    /// </summary>
    private Lazy<FormDefinition> _formDefinition;
    private Lazy<ContractType> _contractType;

    private Customer _customer;
    private User _user;

    internal ContractTypeLanguage(int contractTypeInternalId, int contractTypeLanguageInternalId, Customer customer, User user)
    {
      Database db = DatabaseContext.Current.Database;
      _customer = customer;
      _user = user;

      ContractTypeLanguageInternalId = contractTypeLanguageInternalId;

      // The using block disposes the row even when the not-found exception is thrown.
      using (DbDataReaderRow dataReaderRow = db.ExecuteQueryTopOne(ContractTypeLanguageStatement,
        new DbParameter[]
        {
            new DbIntParameter("contractTypeInternalId", contractTypeInternalId),
            new DbIntParameter("ctlId", contractTypeLanguageInternalId)
        }))
      {
        if (dataReaderRow == null)
        {
          throw new RecordNotFoundException();
        }

        FillFieldsFromDataReader(dataReaderRow);
      }
    }

    /// <summary>
    /// Gets a value indicating the internal identifier of jazyková mutace smlouvy.
    /// </summary>
    public int ContractTypeLanguageInternalId { get; private set; }
    
    /// <summary>
    /// Gets a value indicating the name of jazyková mutace smlouvy.
    /// </summary>
    public string Name { get; private set; }
    
    /// <summary>
    /// Gets a value indicating the FormDefinition associated with the contract language.
    /// Nastaveni je pouze pro cteni.
    /// </summary>
    public FormDefinition FormDefinition => _formDefinition.Value;

    /// <summary>
    /// Gets a value indicating the ContractType of the contract language.
    /// </summary>
    internal ContractType ContractType => _contractType.Value;

    private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
    {
      // GetValueOrDefault turns a null column into 0 rather than failing.
      ContractTypeLanguageInternalId = dataReaderRow.GetIntValue("ContractTypeLanguageInternalId").GetValueOrDefault();
      Name = dataReaderRow.GetStringValue("Name");

      int formInternalId = dataReaderRow.GetIntValue("FormInternalId").GetValueOrDefault();
      _formDefinition = new Lazy<FormDefinition>(() =>
      {
        // The form is opened read-only: saving and deleting answers are disabled and every answer
        // is read-only.
        return new FormDefinition(formInternalId, _user, null, _customer)
        {
          AllowedAnswersSave = false,
          AllowedAnswersDelete = false,
          ReadOnlyAllAnswers = true,
        };
      });

      int contractTypeId = dataReaderRow.GetIntValue("ContractTypeId").GetValueOrDefault();
      // Lazy runs each factory once, so repeated property reads return the same instance.
      _contractType = new Lazy<ContractType>(() => new ContractType(contractTypeId, _customer, _user));
    }
  }
}
