/*
 * Parameter collection for a command, looked up by index or by name and enumerable as
 * IDbParameter. The Create methods build one typed parameter per value kind, and Add and Remove
 * attach and detach parameters.
 */
using System.Collections.Generic;

namespace DalleZo.Core.Interfaces.Database
{
    public interface IDbParameterCollection : IEnumerable<IDbParameter>
    {
        int Count { get; }

        IDbParameter this[int index] { get; }
        IDbParameter this[string parameterName] { get; }

        void Add(IDbParameter parameter);
        void Remove(IDbParameter parameter);

        IDbInt64Parameter CreateInt64Parameter(string name, long? value);
        IDbIntParameter CreateIntParameter(string name, int? value);
        IDbTextParameter CreateTextParameter(string name, string value);
        IDbDoubleParameter CreateDoubleParameter(string name, double? value);
        IDbBlobParameter CreateBlobParameter(string name, byte[] value);
    }
}
