/*
 * Sends a photo by URI for document analysis and returns the raw response string;
 * ToImportPhotoAnalysisResults turns such a response string into a list of product results.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Monitorings.Import
{
	internal interface IImportPhotoAnalysisClient
	{
		Task<string> AnalyzeDocumentFromUriAsync(string photoFileUri,
			CancellationToken cancellationToken);

		List<ImportProductAnalysisResult> ToImportPhotoAnalysisResults(string analyzeResponse);
	}
}
