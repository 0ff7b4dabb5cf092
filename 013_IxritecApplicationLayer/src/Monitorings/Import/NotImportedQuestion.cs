/*
 * A read-only public pair of question name and position that only this assembly can create.
 */
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Import
{
	public class NotImportedQuestion
	{
		internal	NotImportedQuestion(string questionName, int position)
		{
			QuestionName = questionName;
			Position = position;
		}

		public	string	QuestionName { get; }

		public	int	Position { get; }
	}
}
