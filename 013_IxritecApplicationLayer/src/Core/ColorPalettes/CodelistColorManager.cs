using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;

namespace Ixritec.ApplicationLayer.Core.ColorPalettes
{
    /// <summary>
    /// Gives every code list item a default color from the palette, kept in the application
    /// settings per item internal id.
    /// </summary>
    internal class CodelistColorManager
    {
        #region Constants

        private const string CodelistColorPrefix = "codelistColor";

        #endregion

        #region Globals

        private static CodelistColorManager _instance;

        private readonly ApplicationSettingsColorRepository _colorRepository;

        #endregion

        #region Properties

        internal static CodelistColorManager Instance
        {
            get { return _instance ?? (_instance = new CodelistColorManager()); }
        }

        #endregion

        #region 'Constructors'

        private CodelistColorManager()
        {
            _colorRepository = new ApplicationSettingsColorRepository(
                ApplicationSessionContext.Instance.ApplicationSettingsFactory.CreateWithGroup("CodelistColors"),
                CodelistColorPrefix,
                Enum.GetValues(typeof(ColorPalette)).Cast<ColorPalette>().ToArray());
        }

        #endregion

        #region Methods

        internal ColorPalette? GetCodelistColor(CodelistItem codelistItem)
        {
            return _colorRepository.GetColor(codelistItem.CodelistItemInternalId.ToString());
        }

        /// <summary>
        /// Downloaded code lists may reuse internal ids, so all stored colors are dropped and
        /// assigned again from the first palette color.
        /// </summary>
        internal Task RemoveOldCodelistsFromSettingsAsync()
        {
            _colorRepository.DiscardAllSetting();
            return Task.CompletedTask;
        }

        #endregion
    }
}
