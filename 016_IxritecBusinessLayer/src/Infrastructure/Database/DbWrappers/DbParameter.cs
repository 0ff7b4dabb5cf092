/*
 * Base for the typed wrappers. Transform builds a provider parameter for a new command, and
 * TransferValue copies the current value into an existing one.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers
{
    using DalleZo.Core.Interfaces.Database;

    public abstract class DbParameter
    {
        public abstract DbParameterType Type { get; }

        public abstract IDbParameter Transform(IDbParameterCollection collection);

        public abstract void TransferValue(IDbParameter dbParameter);

        internal DbParameter(string name)
        {
            // TrimStart removes every leading '@', so "@appId" becomes "appId". A null or empty
            // name throws here.
            if (name[0] == '@')
            {
                name = name.TrimStart('@');
            }
            Name = name;
        }

        public string Name { get; internal set; }
    }
}
