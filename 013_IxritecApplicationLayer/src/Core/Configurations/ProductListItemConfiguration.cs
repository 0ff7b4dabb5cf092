/*
 * Layout settings for a product list item: flags and image switches plus title and subtitle
 * settings of the generic type, settable only within the assembly.
 */
namespace Ixritec.ApplicationLayer.Core.Configurations
{
    public abstract class ProductListItemConfiguration<TFields>
    {
        public bool Flags { get; internal set; }
        public bool Image { get; internal set; }
        public TFields Title { get; internal set; }
        public TFields Subtitle { get; internal set; }

        public override bool Equals(object obj)
        {
            // Reference equality is the fallback; otherwise the objects are equal only when both
            // switches match and Title and Subtitle are each either both null or equal by their
            // own Equals.
            bool isEquals = base.Equals(obj);
            if (obj is ProductListItemConfiguration<TFields> configurationObj
                && Flags == configurationObj.Flags
                && Image == configurationObj.Image
                && (Title == null && configurationObj.Title == null || Title != null && Title.Equals(configurationObj.Title))
                && (Subtitle == null && configurationObj.Subtitle == null || Subtitle != null && Subtitle.Equals(configurationObj.Subtitle)))
            {
                isEquals = true;
            }

            return isEquals;
        }
    }
}
