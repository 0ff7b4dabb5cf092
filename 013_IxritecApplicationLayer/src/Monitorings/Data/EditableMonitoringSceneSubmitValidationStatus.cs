/*
 * Results of checking a scene before submit; any value but IsValid names the failed rule.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Data
{
	public enum EditableMonitoringSceneSubmitValidationStatus
	{
		IsValid,
		MatrixIsNotFull,
		MaxRowsExceeded,
		MaxPhotosExceeded,
		NotDirLicense
	}
}
