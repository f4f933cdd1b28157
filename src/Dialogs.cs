using System.Windows.Forms;

namespace LayerView
{
    /// <summary>
    /// Steps of the activation dialog, in the order they are shown.
    /// </summary>
    public enum ActivationDialogStage
    {
        Intro,
        Online,
        Manual,
        Final
    }

    enum AutoUpdateDialogState
    {
        Searching,
        Found,
        NotFound
    }

    enum ErrorReportInclude
    {
        NOTHING,
        IPCONFIG,
        SYSINFO,
        LV_ERROR_LOG = 4,
        WINDOWS_MESSAGES = 8,
        NETWORK_ADAPTERS = 16
    }

    internal delegate void UpdateResultsDelegate();

    enum DriverInstallDialogStage
    {
        STAGE_INTRO,
        STAGE_INPROGRESS,
        STAGE_FAILURE,
        STAGE_SUCCESS
    }
}
