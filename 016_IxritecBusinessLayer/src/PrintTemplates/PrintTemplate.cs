/*
 * Abstract base for every print template. The internal constructor sets the id, names,
 * compatibility, version and raw content once, and the private setters keep them unchanged
 * afterwards. Each subclass adds only a constant Type.
 */
namespace Ixritec.BusinessLayer.PrintTemplates
{
    public abstract class PrintTemplate
    {
        #region Infrastructure

        internal PrintTemplate(
            int printTemplateInternalId, string name, string friendlyName, PrintTemplateCompatibility compatibility, string version, byte[] content)
        {
            PrintTemplateInternalId = printTemplateInternalId;
            Name = name;
            FriendlyName = friendlyName;
            Compatibility = compatibility;
            Version = version;
            Content = content;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Supplied by each subclass as a constant and never stored, so two instances with
        /// identical content can still differ in Type.
        /// </summary>
        public abstract PrintTemplateType Type { get; }

        public int PrintTemplateInternalId { get; private set; }

        public string Name { get; private set; }

        public string FriendlyName { get; private set; }

        /// <summary>
        /// Holds the same array reference the constructor received, so later changes to that array
        /// by the caller show up here.
        /// </summary>
        public byte[] Content { get; private set; }

        /// <summary>
        /// Compatibility and Version are internal, so only code in this assembly can read them.
        /// </summary>
        internal PrintTemplateCompatibility Compatibility { get; private set; }
        internal string Version { get; private set; }

        #endregion
    }
}
