/*
 * Definition the factory builds for the CBX prefix. After the base constructor has loaded the row,
 * it parses AnswerFormat into PossibleAnswers through the shared GenInfoFactory and reports
 * ManyFromMany.
 */
using System.Collections.Generic;

namespace Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions
{
    public class GenInfoOfTypeManyFromManyDefinition : GenInfoDefinition
    {
        internal GenInfoOfTypeManyFromManyDefinition(int genInfoInternalId) : base(genInfoInternalId)
        {
            PossibleAnswers = GenInfoFactory.GetPossibleAnswersFromString(AnswerFormat);
        }

        public IEnumerable<GenInfoAnswerOption> PossibleAnswers { get; internal set; }

        public override GenInfoType Type
        {
            get { return GenInfoType.ManyFromMany; }
        }
    }
}
