namespace Ixritec.ApplicationLayer.Tasks
{
    using System;

    /// <summary>
    /// Datový objekt pro opakovatelné úlohy, které jsou na výběr při přiřazování úlohy.
    /// </summary>
    public abstract class AssignableObjectToTask
    {
        /// <summary>
        /// Získá typ objektu k přiřazení k úloze.
        /// </summary>
        public AssignableObjectToTaskType Type { get; protected set; }

        /// <summary>
        /// Získá název objektu k přiřazení k úloze.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Získá nebo nastaví interní identifikátor.
        /// </summary>
        internal int InternalId { get; set; }
    }
}
