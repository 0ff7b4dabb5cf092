namespace Ixritec.ApplicationLayer.Tasks
{
    using System;
    using Ixritec.BusinessLayer.Forms;

    /// <summary>
    /// Datový objekt pro opakovatelnou úlohu typu formulář.
    /// </summary>
    public class AssignableFormToTask : AssignableObjectToTask
    {
        /// <summary>
        /// Inicializuje novou instanci třídy <see cref="AssignableFormToTask"/>.
        /// </summary>
        /// <param name="formDefinition">Obsahuje instanci formuláře<see cref="FormDefinition"/>.</param>
        internal AssignableFormToTask(FormDefinition formDefinition)
        {
            // formDefinition must be non-null, because its Name and id are read directly.
            this.FormDefinitionBl = formDefinition;
            this.Name = formDefinition.Name;
            this.Type = AssignableObjectToTaskType.Form;
            // InternalId holds the form definition id; it is distinct from monitoring ids only
            // together with Type.
            this.InternalId = formDefinition.FormDefinitionInternalId;
        }

        /// <summary>
        /// Získá instanci formuláře <see cref="FormDefinition"/>.
        /// </summary>
        internal FormDefinition FormDefinitionBl { get; }
    }
}
