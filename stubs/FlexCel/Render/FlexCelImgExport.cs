// Stand-in for FlexCel.Render.FlexCelImgExport (a renderer): callers only create and dispose it.
using System;
using FlexCel.Core;

namespace FlexCel.Render
{
    public class FlexCelImgExport : IDisposable
    {
        public FlexCelImgExport(ExcelFile workbook, bool allowOverwritingFiles)
        {
        }

        public void Dispose()
        {
        }
    }
}
