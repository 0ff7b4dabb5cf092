/*
 * Describes one change to a list of questions: a start index, the questions concerned, an
 * add-or-remove code and a question count.
 */
using System.Collections.Generic;

namespace Ixritec.BusinessLayer.Forms.Repository 
{
    internal class ChangeItemParameters
    {
        /// <summary>
        /// Values for AddOrRemove.
        /// </summary>
        internal const int Add = 1;
        internal const int Remove = 2;

        internal ChangeItemParameters()
	    {
            ChangeItems = new List<FormQuestion>();
	    }

        internal int StartIndex { get; set; }
        internal List<FormQuestion> ChangeItems { get; set; }
        internal int AddOrRemove { get; set;}
        internal int CountQuestion { get; set; }
    }
}
