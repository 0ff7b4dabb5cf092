using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DalleZo.Dir.Contract
{
    /// <summary>
    /// One brand hierarchy node together with the audit questions answered for it.
    /// </summary>
    [DataContract(Namespace = Definitions.Namespace)]
    public class DirMonitoringBrandHierarchy
    {
        [DataMember]
        public int NodeId { get; set; }

        [DataMember]
        public int HierarchyId { get; set; }

        /// <summary>
        ///     Store the monitoring questions.
        /// </summary>
        [DataMember]
        private List<DirMonitoringQuestion> _questions = new List<DirMonitoringQuestion>();

        /// <summary>
        ///     Get the list of monitoring questions of this brand hierarchy node.
        /// </summary>
        public IEnumerable<DirMonitoringQuestion> Questions
        {
            get { return _questions; }
        }

        /// <summary>
        ///     Add a question to this brand hierarchy node.
        /// </summary>
        /// <param name="question">The monitoring question to add.</param>
        public void AddMonitoringQuestion(DirMonitoringQuestion question)
        {
            _questions.Add(question);
        }
    }
}
