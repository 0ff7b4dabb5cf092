/*
 * Maps a column type name to a DbFieldType value through one chain of tests that stops at the
 * first match, comparing ordinally and ignoring case. Some tests require the whole name and others
 * only a prefix. Parameterised names such as "decimal(18,2)" or "varbinary(max)" therefore resolve
 * by their stem, while any name that no test accepts raises ArgumentException.
 */
using System;
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.CommonImplementations.Database
{
    public class DbTypeConverter : IDbTypeConverter
    {
        public DbFieldType Convert(string typeName)
        {
            DbFieldType resultType;

            // Exact-name tests compare the whole string, so trailing spaces or parameters make
            // them fail.
            if (typeName.Equals("bigint", StringComparison.OrdinalIgnoreCase))
            {
                resultType = DbFieldType.Int64;
            }
            else if (typeName.StartsWith("binary", StringComparison.OrdinalIgnoreCase))
            {
                // This is a prefix test, so "binary(16)" also lands here. "varbinary" does not,
                // because it starts differently, and the blob test further down handles it.
                resultType = DbFieldType.Binary;
            }
            else if (typeName.StartsWith("decimal", StringComparison.OrdinalIgnoreCase))
            {
                resultType = DbFieldType.Currency;
            }
            else if (typeName.Equals("char", StringComparison.OrdinalIgnoreCase))
            {
                // Bare "char" and "char(10)" are told apart by these two tests, and a name like
                // "character" passes neither and ends in the exception.
                resultType = DbFieldType.AnsiChar;
            }
            else if (typeName.StartsWith("char(", StringComparison.OrdinalIgnoreCase))
            {
                resultType = DbFieldType.AnsiFixedString;
            }

            else if (typeName.Equals("integer", StringComparison.OrdinalIgnoreCase))
            {
                resultType = DbFieldType.Integer;
            }

            else if (typeName.Equals("text", StringComparison.OrdinalIgnoreCase))
            {
                // Bare "text" maps to Text, while "text(20)" falls through to the next test and
                // maps to FixChar.
                resultType = DbFieldType.Text;
            }
            else if (typeName.StartsWith("text(", StringComparison.OrdinalIgnoreCase))
            {
                resultType = DbFieldType.FixChar;
            }
            else if (typeName.Equals("uniqueidentifier", StringComparison.OrdinalIgnoreCase)
                || typeName.Equals("guid", StringComparison.OrdinalIgnoreCase))
            {
                resultType = DbFieldType.Guid;
            }
            else if (typeName.Equals("varchar", StringComparison.OrdinalIgnoreCase))
            {
                // As with text, bare "varchar" gives Text and "varchar(50)" gives FixedString, but
                // a space before the parenthesis, as in "varchar (50)", matches neither.
                resultType = DbFieldType.Text;
            }
            else if (typeName.StartsWith("varchar(", StringComparison.OrdinalIgnoreCase))
            {
                resultType = DbFieldType.FixedString;
            }
            else if (typeName.Equals("date", StringComparison.OrdinalIgnoreCase))
            {
                // The date family uses whole-name tests, so a name with a precision suffix, such
                // as "datetime2(7)", is not matched and throws.
                resultType = DbFieldType.Date;
            }
            else if (typeName.Equals("datetime", StringComparison.OrdinalIgnoreCase))
            {
                resultType = DbFieldType.DateTime;
            }
            else if (typeName.Equals("datetime2", StringComparison.OrdinalIgnoreCase))
            {
                resultType = DbFieldType.TimeStamp;
            }
            else if (typeName.Equals("datetimeoffset", StringComparison.OrdinalIgnoreCase))
            {
                resultType = DbFieldType.TimeStampOffset;
            }
            else if (typeName.Equals("bit", StringComparison.OrdinalIgnoreCase))
            {
                resultType = DbFieldType.Boolean;
            }
            else if (typeName.Equals("image", StringComparison.OrdinalIgnoreCase))
            {
                resultType = DbFieldType.Graphic;
            }
            else if (typeName.Equals("money", StringComparison.OrdinalIgnoreCase))
            {
                resultType = DbFieldType.FmtBCD;
            }
            else if (typeName.Equals("smalldatetime", StringComparison.OrdinalIgnoreCase))
            {
                resultType = DbFieldType.SmallDateTime;
            }
            else if (typeName.Equals("smallmoney", StringComparison.OrdinalIgnoreCase))
            {
                resultType = DbFieldType.SmallMoney;
            }
            else if (typeName.Equals("smallint", StringComparison.OrdinalIgnoreCase))
            {
                resultType = DbFieldType.Int16;
            }
            else if (typeName.Equals("real", StringComparison.OrdinalIgnoreCase))
            {
                resultType = DbFieldType.Single;
            }
            else if (typeName.Equals("timestamp", StringComparison.OrdinalIgnoreCase))
            {
                resultType = DbFieldType.Bytes;
            }
            else if (typeName.Equals("tinyint", StringComparison.OrdinalIgnoreCase))
            {
                resultType = DbFieldType.TinyInt;
            }
            else if (typeName.Equals("blob", StringComparison.OrdinalIgnoreCase)
                     || typeName.StartsWith("varbinary", StringComparison.OrdinalIgnoreCase))
            {
                // Any varbinary length, such as "varbinary(max)", is caught here by the prefix
                // test.
                resultType = DbFieldType.Blob;
            }
            else if (typeName.Equals("xml", StringComparison.OrdinalIgnoreCase))
            {
                resultType = DbFieldType.Memo;
            } 
            else if (typeName.StartsWith("numeric", StringComparison.OrdinalIgnoreCase))
            {
                // This is a prefix test, so numeric shares the Currency mapping with decimal,
                // parameters included.
                resultType = DbFieldType.Currency;
            }
            else if (typeName.Equals("float", StringComparison.OrdinalIgnoreCase))
            {
                resultType = DbFieldType.Double;
            }
            else
            {
                // A null typeName never reaches this point, because the first Equals call on it
                // throws NullReferenceException.
                throw new ArgumentException("Not supported DbType: " + typeName);
            }

            return resultType;
        }
    }
}
