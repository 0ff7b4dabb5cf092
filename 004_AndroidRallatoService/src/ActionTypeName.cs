/*
 * Groups the action-type names as internal string constants, so code in this assembly that sends
 * or compares an action uses one exact spelling.
 */
namespace AndroidRallatoService {
  using Android.Content.PM;
  using Android.OS;
  using DalleZo.AndroidServices.Core;

  /// <summary>
  /// It represents a name of the action type.
  /// </summary>
  internal class ActionTypeName {
    /// <summary>
    /// All seven values share one dotted prefix and differ only in their final segment.
    /// </summary>
    internal const string SubmitScene = "ixritec.rallato.client.submitScene";
    internal const string SubmitMonitoring = "ixritec.rallato.client.submitMonitoring";
    internal const string Initialize = "ixritec.rallato.client.initialize";
    internal const string MonitoringProgress = "ixritec.rallato.client.monitoringProgress";
    internal const string Clean = "ixritec.rallato.client.clean";
    internal const string SendMergedResult = "ixritec.rallato.client.sendMergedResult";
    internal const string MonitoringProcessedCompleted = "ixritec.rallato.client.monitoringProcessedCompleted";
  }
}
