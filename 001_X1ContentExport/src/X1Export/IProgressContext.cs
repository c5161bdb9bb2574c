namespace X1Export
{
    /// <summary>
    /// What an exporter reports to while it runs: the running window's progress bar and status line.
    /// </summary>
    public interface IProgressContext
    {
        void UpdateProgress(double progress);
        void UpdateStatus(string status);
        void Finish();
        bool Canceled { get; }
    }
}
