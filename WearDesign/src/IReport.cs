namespace WearDesign
{
    /// <summary>
    /// Repeat ("raport") and scale settings of an image, keyed by its path; RaportWnd edits them.
    /// </summary>
    public interface IReport
    {
        float GetReport(string path);
        void SetReport(string path, float val);
        float GetScale(string path);
        void SetScale(string path, float val);
        bool IsReportVertical(string path);
        void SetReportVertical(string path, bool vert);
    }
}
