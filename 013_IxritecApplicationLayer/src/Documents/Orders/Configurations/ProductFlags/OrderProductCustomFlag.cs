/*
 * An evaluated flag defined by configuration text rather than by a built-in type: it keeps that
 * text alongside the active state and colour held by the base class.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags
{
    public class OrderProductCustomFlag : OrderProductFlag
    {
        #region Fields

        private readonly string _text;

        #endregion

        #region Constructors

        internal OrderProductCustomFlag(string text, bool isActive, string color)
            : base(isActive, color)
        {
            // The text is stored exactly as given; a null text stays null.
            this._text = text;
        }

        #endregion

        #region Public Properties

        public string Text
        {
            get
            {
                return this._text;
            }
        }

        #endregion
    }
}
