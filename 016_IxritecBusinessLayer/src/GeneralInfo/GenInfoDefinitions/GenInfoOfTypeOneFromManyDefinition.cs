/*
 * Definition the factory builds for either the CMB or the RDB prefix. After the base constructor
 * has loaded the row, it parses AnswerFormat into PossibleAnswers through GenInfoFactory and
 * reports OneFromMany.
 */
using System.Collections.Generic;

namespace Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions
{
    public class GenInfoOfTypeOneFromManyDefinition : GenInfoDefinition
    {
        internal GenInfoOfTypeOneFromManyDefinition(int genInfoInternalId) : base(genInfoInternalId)
        {
            PossibleAnswers = GenInfoFactory.GetPossibleAnswersFromString(AnswerFormat);
        }

        public IEnumerable<GenInfoAnswerOption> PossibleAnswers { get; internal set; }

        public override GenInfoType Type
        {
            get { return GenInfoType.OneFromMany; }
        }
    }
}
