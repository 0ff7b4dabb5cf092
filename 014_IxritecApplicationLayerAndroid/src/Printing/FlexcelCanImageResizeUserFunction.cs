using FlexCel.Core;
using FlexCel.Report;
using System;
using System.Runtime.CompilerServices;

namespace Ixritec.ApplicationLayer.Android.Printing
{
    /// <summary>
    /// Custom user function that determines whether a signature/logo image can be resized in forms.
    /// </summary>
    internal class FlexcelCanImageResizeUserFunction  : TFlexCelUserFunction
    {
        /// <summary>
        /// CanImageResize: parameters: image byte array, template width, template height
        /// returns CanImageResize
        /// 
        /// User function that Can Resize Image.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override object Evaluate(object[] parameters)
        {
            // Parameter order is image, template width, template height. Width and height arrive
            // as strings, and Convert turns a null string into 0.
            return CanImageResize((byte[])parameters[0], Convert.ToInt32((string)parameters[1]), Convert.ToInt32((string)parameters[2]));
        }

        /// <summary>
        /// Determines whether an image (signature or logo) is resizable.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="signatureTemplateWidth"></param>
        /// <param name="signatureTemplateHeight"></param>
        /// <returns></returns>
        bool CanImageResize(byte[] image, int signatureTemplateWidth, int signatureTemplateHeight)
        {
            bool canResize = false;

            // A null image always yields false.
            if (image != null)
            {
#pragma warning disable CA1416 // Validate platform compatibility
                var bitmap = global::Android.Graphics.BitmapFactory.DecodeByteArray(image, 0, image.Length);

                // True when either side exceeds the template. For example, a 300×100 image against
                // a 200×150 template gives true. Equal sizes give false.
                canResize = bitmap.Height > signatureTemplateHeight || bitmap.Width > signatureTemplateWidth;
#pragma warning restore CA1416 // Validate platform compatibility
            }

            return canResize;
        }

    }
}
