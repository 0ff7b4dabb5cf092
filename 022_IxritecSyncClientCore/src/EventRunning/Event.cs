/*
 * Defines a closed set of event kinds, each a shared static instance carrying a lowercase
 * underscored name.
 */
namespace Ixritec.Sync.Client.Core.EventRunning
{
    public class Event
    {
        /// <summary>
        /// The constructor is private, so the four static fields below are the only instances that
        /// exist.
        /// </summary>
        private Event(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public static readonly Event BeginDownloadTable = new Event("begin_download_table");
        public static readonly Event EndDownloadTable = new Event("end_download_table");
        public static readonly Event DownloadInsertUpdate = new Event("download_insert_update");
        public static readonly Event DownloadDelete = new Event("download_delete");
    }
}
