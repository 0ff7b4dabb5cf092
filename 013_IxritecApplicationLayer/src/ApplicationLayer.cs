/*
 * Declares an awaitable init event delegate and the possible results of starting the application
 * layer.
 */
using System;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Codelists;

namespace Ixritec.ApplicationLayer
{
    /// <summary>
    /// Returns Task, so a raiser can await each handler.
    /// </summary>
    public delegate Task XamarinFormsInitEventHandler(object sender, EventArgs eventArgs);

    public enum ApplicationLayerStartResult
    {
        Ok,
        DatabaseMissing,
        InvalidDatabaseVersion,
        GlobalConfigMissing,
        TokenMissing,
        TokenExpired,
        DatabaseAndTokenAreFromDifferentUsers,
        SynchronizedUserMissing
    }
}
