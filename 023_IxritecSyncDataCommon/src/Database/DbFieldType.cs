namespace Ixritec.Sync.DataCommon.Database
{
    /// <summary>
    /// Column type of a synchronized table, as the type converters map the database type names.
    /// </summary>
    public enum DbFieldType
    {
        AnsiChar,
        AnsiFixedString,
        BigInt,
        Binary,
        Bit,
        Blob,
        Boolean,
        Bytes,
        Currency,
        Date,
        DateTime,
        DateTime2,
        Decimal,
        Double,
        FixChar,
        FixedString,
        Float,
        FmtBCD,
        Graphic,
        Guid,
        Image,
        Int,
        Int16,
        Int64,
        Integer,
        Memo,
        Money,
        Real,
        SByte,
        Single,
        SmallDateTime,
        SmallInt,
        SmallMoney,
        Text,
        TimeStamp,
        TimeStampOffset,
        Timestamp,
        TinyInt,
        VarBinary
    }
}
