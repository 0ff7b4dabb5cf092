namespace DalleZo.Core.Interfaces.Database
{
    /// <summary>
    /// Created by CreateInt64Parameter, which takes the same long? value type.
    /// </summary>
    public interface IDbInt64Parameter : IDbParameter
    {
        long? Value { get; set; }
    }
}
