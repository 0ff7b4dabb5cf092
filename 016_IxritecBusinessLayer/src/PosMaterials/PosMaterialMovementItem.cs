/*
 * Loads one row of a material movement from ProdMoveRow and exposes it as a read-only item. The
 * constructor looks the row up by the owning movement's internal id and the row number, and throws
 * when nothing is found. FillFieldsFromDataReader then copies the plain columns into properties
 * right away. The codelist, reason and product columns become lazy lookups that run only on first
 * access. Subclasses decide the serial-number kind and choose which of the protected raw values
 * (quantity, serial, tag, photo, reason) they make public. The static labels are resolved on every
 * read and do not depend on any instance.
 */
using System;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.PosMaterials
{
      public abstract class PosMaterialMovementItem
      {
            /// <summary>
            /// The owning movement. The constructor reads its internal id, and
            /// PosMaterialMovementType reads its Type.
            /// </summary>
            private readonly PosMaterialMovement _posMaterialMovement;

            /// <summary>
            /// Fetches exactly one row by movement id plus row number. Each alias here is the
            /// column name FillFieldsFromDataReader asks for, so renaming an alias means changing
            /// that method as well.
            /// </summary>
            private const string SqlStatement = @"
         select PM_TID as PosMaterialMovementInternalId,
                PMR_Row as PosMaterialMovementItemInternalId,
                PRD_ID as ProductId,
                PMR_Quantity as Quantity,
                PMR_SerialNumber as SerialNumber,
                PMR_TagNumber as TagNumber,
                PMR_TakeAwayReason as Reason,
                PMR_LReserved as LReserved,
                PMR_TReserved as TReserved,
                PMR_NReserved as NReserved,
                PMR_CL1 as ItemCL1,
                PMR_CL2 as ItemCL2,
                PMR_CL3 as ItemCL3,
                PMR_CL4 as ItemCL4,
                PMR_CL5 as ItemCL5,
                PMR_CL6 as ItemCL6,
                PMR_Photo_StorageFileName as Photo,
                PMR_Note as Note
         from ProdMoveRow
         where PM_TID = @pm_tid
            and PMR_Row = @pmr_row";

            /// <summary>
            /// These are assigned only in FillFieldsFromDataReader, so they are never null after
            /// construction. Each one resolves at most once, on first access, and then caches the
            /// result.
            /// </summary>
            private Lazy<CodelistItem> _codelistItem1;
            private Lazy<CodelistItem> _codelistItem2;
            private Lazy<CodelistItem> _codelistItem3;
            private Lazy<CodelistItem> _codelistItem4;
            private Lazy<CodelistItem> _codelistItem5;
            private Lazy<CodelistItem> _codelistItem6;
            private Lazy<CodelistItem> _reason;
            private Lazy<Product> _product;



            /// <summary>
            /// Each concrete subclass returns its own kind. The collection chooses the subclass by
            /// checking whether the serial number column is blank.
            /// </summary>
            public abstract PosMaterialSerialNumberType PosMaterialSerialNumberType { get; }

            /// <summary>
            /// Accessible only inside the assembly. Items are built by
            /// PosMaterialMovementItemCollection.Load, which picks the concrete subclass.
            /// </summary>
            internal PosMaterialMovementItem(PosMaterialMovement posMaterialMovement, int posMaterialMovementItemId)
            {
                  _posMaterialMovement = posMaterialMovement;

                  // The row is disposed at the end of this using block. Everything the lazy
                  // lookups need must therefore be copied out of it before then.
                  using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                        SqlStatement,
                        true,
                        new DbIntParameter("pm_tid", posMaterialMovement.PosMaterialMovementInternalId),
                        new DbIntParameter("pmr_row", posMaterialMovementItemId)))
                  {
                        // A missing row ends construction with an exception, so no item ever
                        // exists with unfilled fields.
                        if (dataReaderRow == null)
                        {
                              throw new RecordNotFoundException();
                        }

                        FillFieldsFromDataReader(dataReaderRow);
                  }
            }

            /// <summary>
            /// Read from the owning movement on every access rather than stored on the item.
            /// </summary>
            public PosMaterialMovementType PosMaterialMovementType
            {
                  get { return _posMaterialMovement.Type; }
            }

            public int PosMaterialMovementInternalId { get; private set; }

            public int PosMaterialMovementItemInternalId { get; private set; }

            /// <summary>
            /// Protected so that only the pickup subclass can republish it, as Reason. Returns null
            /// when the Reason column is null.
            /// </summary>
            protected CodelistItem PickupReason { get { return _reason.Value; } }

            /// <summary>
            /// The first access builds a Product from the stored id. A null ProductId column turns
            /// into id 0.
            /// </summary>
            public Product Product { get { return _product.Value; } }

            /// <summary>
            /// Each value is null when its ItemCL column is null. Otherwise it is the codelist item
            /// looked up under the matching codelist id.
            /// </summary>
            public CodelistItem Codelist1Value { get { return _codelistItem1.Value; } }
            public CodelistItem Codelist2Value { get { return _codelistItem2.Value; } }
            public CodelistItem Codelist3Value { get { return _codelistItem3.Value; } }
            public CodelistItem Codelist4Value { get { return _codelistItem4.Value; } }
            public CodelistItem Codelist5Value { get { return _codelistItem5.Value; } }
            public CodelistItem Codelist6Value { get { return _codelistItem6.Value; } }

            /// <summary>
            /// Maps TReserved to TextField, LReserved to IntegerField and NReserved to
            /// DecimalField. Their display names come from the matching static labels below.
            /// </summary>
            public string TextField { get; private set; }
            public int? IntegerField { get; private set; }
            public decimal? DecimalField { get; private set; }
            public string Note { get; private set; }

            /// <summary>
            /// Static, and fetched through CustomLabelLoader on each read, so the label is the same
            /// for every item.
            /// </summary>
            public static string Codelist1Label
            {
                  get
                  {
                        return Codelists.CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist1);
                  }
            }

            public static string Codelist2Label
            {
                  get
                  {
                        return Codelists.CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist2);
                  }
            }

            public static string Codelist3Label
            {
                  get
                  {
                        return Codelists.CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist3);
                  }
            }

            public static string Codelist4Label
            {
                  get
                  {
                        return Codelists.CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist4);
                  }
            }

            public static string Codelist5Label
            {
                  get
                  {
                        return Codelists.CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist5);
                  }
            }

            public static string Codelist6Label
            {
                  get
                  {
                        return Codelists.CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist6);
                  }
            }

            public static string TextFieldLabel
            {
                  get { return Codelists.CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCustomText); }
            }

            public static string IntegerFieldLabel
            {
                  get { return Codelists.CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCustomInteger); }
            }

            public static string DecimalFieldLabel
            {
                  get { return Codelists.CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCustomDecimal); }
            }

            /// <summary>
            /// Raw column values kept protected. The pickup subclass exposes only the ones that fit
            /// its kind: quantity when there is no serial number, and serial, tag and image when
            /// there is one.
            /// </summary>
            protected decimal? PosMaterialMovementItemQuantity { get; private set; }

            protected string PosMaterialMovementItemSerialNumber { get; private set; }

            protected string PosMaterialMovementItemTagNumber { get; private set; }

            protected string PosMaterialMovementItemImageName { get; private set; }

            /// <summary>
            /// Fills every property and lazy field from one row. Text columns are read with the
            /// same second argument, true, throughout.
            /// </summary>
            private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
            {
                  // GetValueOrDefault turns a null id into 0.
                  PosMaterialMovementInternalId = dataReaderRow.GetIntValue("PosMaterialMovementInternalId").GetValueOrDefault();
                  PosMaterialMovementItemInternalId = dataReaderRow.GetIntValue("PosMaterialMovementItemInternalId").GetValueOrDefault();
                  TextField = dataReaderRow.GetStringValue("TReserved", true);
                  IntegerField = dataReaderRow.GetIntValue("LReserved");
                  DecimalField = dataReaderRow.GetDecimalValue("NReserved");
                  // The keys are copied into locals so each lambda captures a nullable int rather
                  // than the row. This keeps the lookups valid after the reader is disposed.
                  var codelist1Key = dataReaderRow.GetIntValue("ItemCL1");
                  var codelist2Key = dataReaderRow.GetIntValue("ItemCL2");
                  var codelist3Key = dataReaderRow.GetIntValue("ItemCL3");
                  var codelist4Key = dataReaderRow.GetIntValue("ItemCL4");
                  var codelist5Key = dataReaderRow.GetIntValue("ItemCL5");
                  var codelist6Key = dataReaderRow.GetIntValue("ItemCL6");
                  var reasonKey = dataReaderRow.GetIntValue("Reason");
                  // Example: if ItemCL1 is null, Codelist1Value returns null without any lookup.
                  // If it is 7, the first read calls
                  // GetCodelistItem(PosMaterialMovementItemCodelist1, 7) and later reads reuse
                  // that result.
                  _codelistItem1 = new Lazy<CodelistItem>(() =>
                  {
                        if (codelist1Key.HasValue == false)
                        {
                              return null;
                        }
                        return CodelistItemCollection.GetCodelistItem(CodelistItemId.PosMaterialMovementItemCodelist1, codelist1Key.Value);
                  });
                  _codelistItem2 = new Lazy<CodelistItem>(() =>
                  {
                        if (codelist2Key.HasValue == false)
                        {
                              return null;
                        }
                        return CodelistItemCollection.GetCodelistItem(CodelistItemId.PosMaterialMovementItemCodelist2, codelist2Key.Value);
                  });
                  _codelistItem3 = new Lazy<CodelistItem>(() =>
                  {
                        if (codelist3Key.HasValue == false)
                        {
                              return null;
                        }
                        return CodelistItemCollection.GetCodelistItem(CodelistItemId.PosMaterialMovementItemCodelist3, codelist3Key.Value);
                  });
                  _codelistItem4 = new Lazy<CodelistItem>(() =>
                  {
                        if (codelist4Key.HasValue == false)
                        {
                              return null;
                        }
                        return CodelistItemCollection.GetCodelistItem(CodelistItemId.PosMaterialMovementItemCodelist4, codelist4Key.Value);
                  });
                  _codelistItem5 = new Lazy<CodelistItem>(() =>
                  {
                        if (codelist5Key.HasValue == false)
                        {
                              return null;
                        }
                        return CodelistItemCollection.GetCodelistItem(CodelistItemId.PosMaterialMovementItemCodelist5, codelist5Key.Value);
                  });
                  _codelistItem6 = new Lazy<CodelistItem>(() =>
                  {
                        if (codelist6Key.HasValue == false)
                        {
                              return null;
                        }
                        return CodelistItemCollection.GetCodelistItem(CodelistItemId.PosMaterialMovementItemCodelist6, codelist6Key.Value);
                  });
                  // Same pattern as the codelist slots, but resolved against the
                  // PosMaterialMovementItemReason codelist.
                  _reason = new Lazy<CodelistItem>(() =>
                  {
                        if (reasonKey.HasValue == false)
                        {
                              return null;
                        }
                        return CodelistItemCollection.GetCodelistItem(CodelistItemId.PosMaterialMovementItemReason, reasonKey.Value);
                  });
                  Note = dataReaderRow.GetStringValue("Note", true);
                  // Read now, while the row is still open, so the lazy Product constructor only
                  // needs the captured int.
                  var prdId = dataReaderRow.GetIntValue("ProductId").GetValueOrDefault();
                  _product = new Lazy<Product>(() => new Product(prdId));
                  PosMaterialMovementItemImageName = dataReaderRow.GetStringValue("Photo", true);
                  PosMaterialMovementItemSerialNumber = dataReaderRow.GetStringValue("SerialNumber", true);
                  PosMaterialMovementItemTagNumber = dataReaderRow.GetStringValue("TagNumber", true);
                  // Kept nullable here. PosMaterialPickupMovementItemWithoutSerialNumber turns
                  // null into 0 when it exposes Quantity.
                  PosMaterialMovementItemQuantity = dataReaderRow.GetDecimalValue("Quantity");
            }
      }
}
