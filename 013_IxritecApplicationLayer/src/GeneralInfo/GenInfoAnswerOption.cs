namespace Ixritec.ApplicationLayer.GeneralInfo
{
	/// <summary>
	/// Wraps one possible answer of a one-from-many or many-from-many general info.
	/// </summary>
	public class GenInfoAnswerOption
	{
		internal GenInfoAnswerOption(BusinessLayer.GeneralInfo.GenInfoAnswerOption genInfoAnswerOption)
		{
			BlGenInfoAnswerOption = genInfoAnswerOption;
		}

		public string Value => BlGenInfoAnswerOption.Value;

		internal BusinessLayer.GeneralInfo.GenInfoAnswerOption BlGenInfoAnswerOption { get; }
	}
}
