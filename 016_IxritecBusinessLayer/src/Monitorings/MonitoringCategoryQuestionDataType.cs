namespace Ixritec.BusinessLayer.Monitorings
{
    /// <summary>
    /// ShareOfShelf keeps value 11, which MonitoringQuestionDataType leaves unused.
    /// </summary>
    public enum MonitoringCategoryQuestionDataType
    {
        // In the source date type list, Share Of Search was depriciated. It was used in earlier version of the Monitoring available category questions.
        ShareOfShelf = 11
    }
}
