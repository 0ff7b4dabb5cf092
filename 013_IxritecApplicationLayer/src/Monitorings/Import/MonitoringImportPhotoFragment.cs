/*
 * Describes the area of one import photo that answers a given question for a given product. The
 * area is identified by the photo id and by its top-left and bottom-right corner coordinates, the
 * same form BoundingRegions produces. The answer, question and product context is visible only
 * inside the assembly.
 */
using System;
using Ixritec.ApplicationLayer.Monitorings.Questions;

namespace Ixritec.ApplicationLayer.Monitorings.Import
{
    public class MonitoringImportPhotoFragment
    {
        internal EditableMonitoringAnswer MonitoringAnswer { get; }

        internal MonitoringQuestion MonitoringQuestion { get; }

        internal HistoricalMonitoringProduct MonitoringProduct { get; }

        public Guid PhotoId { get; }

        /// <summary>
        /// The only settable member. The presenter fills it from its own photo list after lookup,
        /// and it stays null when no photo there matches PhotoId.
        /// </summary>
        public string PhotoName { get; internal set; }

        public int TopLeftX { get; }

        public int TopLeftY { get; }

        public int BottomRightX { get; }

        public int BottomRightY { get; }

        internal MonitoringImportPhotoFragment(EditableMonitoringAnswer answer, MonitoringQuestion question, HistoricalMonitoringProduct monitoringProduct, Guid photoId, int topLeftX, int topLeftY, int bottomRightX, int bottomRightY)
        {
            MonitoringAnswer = answer;
            MonitoringQuestion = question;
            MonitoringProduct = monitoringProduct;
            PhotoId = photoId;
            TopLeftX = topLeftX;
            TopLeftY = topLeftY;
            BottomRightX = bottomRightX;
            BottomRightY = bottomRightY;
        }
    }
}
