/*
 * Carries a question's name, optional type and answer option list, each set once by the
 * constructor and exposed through getter-only properties.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Forms;

namespace Ixritec.BusinessLayer.Gamification
{
    public class FormQuestionBaseData
    {
        /// <summary>
        /// Stores the given list reference as is, and accepts a null type or list without checks.
        /// </summary>
        public FormQuestionBaseData(string name, FormQuestionType? type, List<FormQuestionOption> answerOptions)
        {
            Name = name;
            Type = type;
            AnswerOptions = answerOptions;
        }
        
        public string Name { get; }
        public FormQuestionType? Type { get; }
        public List<FormQuestionOption> AnswerOptions { get; }
    }
}
