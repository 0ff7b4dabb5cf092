/*
 * Carries one photo to upload: its id, two integer axis values, the file handle and a cropped
 * flag, all set once by the internal constructor.
 */
using System;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.Dir
{
    internal class DirPhotoFileData
    {
        internal DirPhotoFileData(Guid id, int axisX, int axisY, IFile photoFile, bool isCropped)
        {
            Id = id;
            AxisX = axisX;
            AxisY = axisY;
            PhotoFile = photoFile;
            IsCropped = isCropped;
        }

        internal Guid Id { get; private set; }
        internal int AxisX { get; private set; }
        internal int AxisY { get; private set; }
        internal IFile PhotoFile { get; private set; }

        public bool IsCropped { get; private set; }
    }
}
