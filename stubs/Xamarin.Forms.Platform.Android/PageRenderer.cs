// Stand-in for Xamarin.Forms' Android page renderer: the view that shows a Forms page and receives its touches.

namespace Xamarin.Forms.Platform.Android
{
    public class PageRenderer : global::Android.Views.View
    {
        public PageRenderer(global::Android.Content.Context context)
            : base(context)
        {
        }

        public Page Element { get; set; }

        /// <summary>
        /// Touches reach no native child views on this host, so none consumes the event.
        /// </summary>
        public virtual bool DispatchTouchEvent(global::Android.Views.MotionEvent e)
        {
            return false;
        }
    }
}
