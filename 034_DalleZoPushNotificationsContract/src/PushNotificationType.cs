/*
 * Notification kinds; Default also replaces unrecognized Type values when deserializing.
 */
namespace DalleZo.PushNotifications.Contract
{
	public enum PushNotificationType
	{
		Default,
		DigitalImageRecognition,
		CustomerCreation,
		DigitalImageRecognitionIntermediateResultsForMobileStitching
	}
}
