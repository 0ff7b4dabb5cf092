namespace DalleZo.Core.Interfaces.Database
{
    /// <summary>
    /// Created by CreateInt64Parameter, which takes the same int? value type.
    /// </summary>
    public interface IDbInt64Parameter : IDbParameter
    {
        int? Value { get; set; }
    }
}
