using Android.Content;

namespace DalleZo.AndroidServices.Core
{
    /// <summary>
    /// Android broadcasts are sent to all applications. In this class the intent is explicitly sent to the parent app
    /// </summary>
    public class ExplicitBroadcastSender
    {
        private readonly Context? _context;

        public ExplicitBroadcastSender(Context? context)
        {
            _context = context;
        }

        public void Send(Intent intent)
        {
            string applicationID = ParentAppPackageName.Instance.Get();

            // Without a known parent package nothing is sent, rather than falling back to a
            // broadcast every app could receive.
            if (string.IsNullOrEmpty(applicationID))
            {
                return;
            }

            // Copies the intent so setting the package leaves the caller's intent unchanged.
            var newIntent = new Intent(intent);
            // To make intent explicit
            newIntent.SetPackage(applicationID);

            _context.SendBroadcast(newIntent);
        }
    }
}
