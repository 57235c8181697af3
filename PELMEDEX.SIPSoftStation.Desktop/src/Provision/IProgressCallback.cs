namespace PELMEDEX.SIPSoftStation.Provision
{
    /// <summary>Told how a lengthy provisioning step gets on.</summary>
    public interface IProgressCallback
    {
        void SetProgress(int progress);
        void SetRange(int lower, int upper);
        void SetProgressText(string strText);
    }
}
