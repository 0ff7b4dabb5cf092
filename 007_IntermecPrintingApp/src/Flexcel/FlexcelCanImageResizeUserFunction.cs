/*
 * Report function that tells whether an encoded image is larger than a template's width or height,
 * so a template can choose to shrink it.
 */
using System;
using Android.Graphics;
using FlexCel.Report;

namespace IntermecPrintingApp.Flexcel
{
    class FlexcelCanImageResizeUserFunction : TFlexCelUserFunction
    {
        public override object Evaluate(object[] parameters)
        {
            // Arguments 1 and 2 must be strings holding integers. With image 400x200 and limits
            // 300,300 the result is true, because the width exceeds its limit; a null image gives
            // false.
            return CanImageResize((byte[])parameters[0], Convert.ToInt32((String)parameters[1]), Convert.ToInt32((String)parameters[2]));
        }

        private bool CanImageResize(byte[] image, int signatureTemplateWidth, int signatureTemplateHeight)
        {
            bool result = false;
            if (image != null)
            {
                var sourceBitmap = BitmapFactory.DecodeByteArray(image, 0, image.Length);
                result = sourceBitmap.Height > signatureTemplateHeight || sourceBitmap.Width > signatureTemplateWidth;
            }
            return result;
        }
    }
}
