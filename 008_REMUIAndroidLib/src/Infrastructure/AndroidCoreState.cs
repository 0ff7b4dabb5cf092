/*
 * Reports whether the Android application layer has started by reading its shared singleton state.
 */
using REMUI.Common.Infrastructure.Web;

namespace REMUI.Android.Lib.Infrastructure
{
    internal class AndroidCoreState : ICoreState
    {
        public bool IsStarted => Ixritec.ApplicationLayer.Android.AndroidApplicationLayerState.Instance.IsStarted;
    }
}
