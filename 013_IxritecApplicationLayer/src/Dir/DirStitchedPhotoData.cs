using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Dir
{
	/// <summary>
	/// Класс с данными о сшитом фотоотчете
	/// </summary>
	internal class DirStitchedPhotoData
	{
		/// <summary>
		/// Payload
		/// </summary>
		[JsonProperty("Payload")]
		internal string Payload { get; set; }
		/// <summary>
		/// Флаг успешности
		/// </summary>
		[JsonProperty("IsOk")]
		internal bool IsOk { get; private set; }
	}

}
