namespace DalleZo.Core.Implementations.SQLitePrinting
{
    /// <summary>
    /// SQLite supports 3 different kinds of user-defined functions
    /// </summary>
    public enum FunctionType
    {
        /// <summary>
        /// Scalar functions return one value per row; being zero, Scalar is the default for an
        /// unset FunctionType.
        /// </summary>
        Scalar = 0,
        /// <summary>
        /// Aggregate functions operate on a group at a time, e.g. the built-in SQLite function COUNT() is an aggregate function.  Aggregate functions MUST have an accompanying IWrapper-derived class so agggregate function resolution can be done
        /// </summary>
        Aggregate = 1,
        /// <summary>
        /// If a function is a collating sequence, it is used to compare one string to another within the context of a SQLite statement.
        /// </summary>
        Collation = 2,
    }
}
