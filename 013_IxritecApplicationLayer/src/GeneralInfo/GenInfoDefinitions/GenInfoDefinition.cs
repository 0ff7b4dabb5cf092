using System;
using System.Linq;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions;

namespace Ixritec.ApplicationLayer.GeneralInfo.GenInfoDefinitions
{
    /// <summary>
    /// Represents General Info Definitions for application layer
    /// </summary>
    public class GenInfoDefinition
    {
        /// <summary>
        /// Every member of this class reads through this wrapped business-layer object, so values
        /// are never copied and always reflect its current state.
        /// </summary>
        private readonly BusinessLayer.GeneralInfo.GenInfoDefinitions.GenInfoDefinition _genInfoDefinition;

        /// <summary>
        /// Instantiates GenInfoDefinition (parent definition to lot more childs) 
        /// </summary>
        /// <param name="genInfoDefinition">Business layer GenInfoDefinition object</param>
        public GenInfoDefinition(BusinessLayer.GeneralInfo.GenInfoDefinitions.GenInfoDefinition genInfoDefinition)
        {
            // No null check is made here; a null argument only fails later, when a property is
            // first read.
            _genInfoDefinition = genInfoDefinition;
        }

        /// <summary>
        /// Gets InternalId for curren General info definition
        /// </summary>
        public int GenInfoInternalId => _genInfoDefinition.GenInfoInternalId;

        /// <summary>
        /// Gets Unique Id for current General info definition
        /// </summary>
        public string Id => _genInfoDefinition.Id;

        /// <summary>
        /// Gets type for current General info definition
        /// </summary>
        public GenInfoType Type => (GenInfoType)_genInfoDefinition.Type;

        /// <summary>
        /// Gets Group of current General info definition
        /// </summary>
        public string Group => _genInfoDefinition.Group;

        /// <summary>
        /// Gets Description for current General info definition
        /// </summary>
        public string Description => _genInfoDefinition.Description;

        /// <summary>
        /// Gets Name of the current General info definition
        /// </summary>
        public string Name => _genInfoDefinition.Name;

        /// <summary>
        /// Provides access to General Info Definitions from business layer that can be used inside application layer components
        /// </summary>
        internal BusinessLayer.GeneralInfo.GenInfoDefinitions.GenInfoDefinition BlGenInfoDefinition => _genInfoDefinition;

    }
}
