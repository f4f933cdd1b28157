/*
 * Runs a four-stage driver install dialog (intro, in progress, success, failure) with the install
 * itself on a background thread. SetStage shows one panel per stage and sets what the single
 * m_next button says; OnClickNext uses m_stage to make that button start, cancel or close. The
 * worker polls the installer while m_bRunThread stays true and reports its result through
 * SetStage, which hands the update to the UI thread. Next and Retry both start work through
 * StartThread, which first stops any earlier worker.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace LayerView
{
    public partial class DriverInstallDialog : Form
    {
        /// <summary>
        /// Lets SetStage queue a call to itself on the UI thread.
        /// </summary>
        private delegate void SetStageDelegate(DriverInstallDialogStage stage);

        /// <summary>
        /// The current worker; null when no install is running, set back to null by StopThread or
        /// by the worker as it ends.
        /// </summary>
        private Thread m_thread;
        /// <summary>
        /// Shared with the worker: StopThread clears it, and the worker's polling loop exits once
        /// it is false.
        /// </summary>
        private bool m_bRunThread;
        /// <summary>
        /// Read by OnClickNext to decide what the button does at each stage.
        /// </summary>
        private DriverInstallDialogStage m_stage;

        public DriverInstallDialog()
        {
            InitializeComponent();
            // The designer leaves m_success visible, so this call is what hides it and shows the
            // intro with "Next >>".
            SetStage(DriverInstallDialogStage.STAGE_INTRO);
        }

        private void StartThread()
        {
            // The old worker is signalled and waited on before the flag is raised again for the
            // new one.
            StopThread();
            m_bRunThread = true;
            m_thread = new Thread(this.RunDriverInstall);
            m_thread.Start();
        }

        private void StopThread()
        {
            if (m_thread != null)
            {
                m_bRunThread = false;
                try
                {
                    // Waits at most one second; the worker checks the flag every 100 ms.
                    m_thread.Join(1000);
                }
                catch (Exception)
                {
                    // Ignore it
                }
                m_thread = null;
            }
        }

        private void OnClickHelp(object sender, EventArgs e)
        {
            LayerUtilities.GoWebPage(Boot.WEBPAGE_FAQ_DRIVERPROBLEM);
        }

        private void OnClickRetry(object sender, EventArgs e)
        {
            SetStage(DriverInstallDialogStage.STAGE_INPROGRESS);
            StartThread();
        }

        private void OnClickNext(object sender, EventArgs e)
        {
            if (m_stage == DriverInstallDialogStage.STAGE_INTRO)
            {
                SetStage(DriverInstallDialogStage.STAGE_INPROGRESS);
                StartThread();
            }
            else if (m_stage == DriverInstallDialogStage.STAGE_INPROGRESS)
            {
                // StopThread sets m_thread to null, so the aborted worker sees it is no longer
                // current and does not post another stage.
                StopThread();
                SetStage(DriverInstallDialogStage.STAGE_FAILURE);
            }
            else if (m_stage == DriverInstallDialogStage.STAGE_SUCCESS ||
                m_stage == DriverInstallDialogStage.STAGE_FAILURE)
            {
                // Success shows "Close" and failure shows "Cancel"; either one ends the dialog.
                Close();
            }
        }

        private void SetStage(DriverInstallDialogStage stage)
        {
            // The worker thread calls this too; BeginInvoke queues it for the UI thread without
            // waiting, so a Cancel that joins the worker is not blocked by it.
            if (this.InvokeRequired)
            {
                SetStageDelegate d = new SetStageDelegate(this.SetStage);
                this.BeginInvoke(d, new object[] { stage });
            }
            else
            {
                m_stage = stage;
                m_intro.Visible = stage == DriverInstallDialogStage.STAGE_INTRO;
                m_inprogress.Visible = stage == DriverInstallDialogStage.STAGE_INPROGRESS;
                m_failure.Visible = stage == DriverInstallDialogStage.STAGE_FAILURE;
                // Retry appears only on the failure panel, next to Cancel.
                m_retry.Visible = stage == DriverInstallDialogStage.STAGE_FAILURE;
                m_success.Visible = stage == DriverInstallDialogStage.STAGE_SUCCESS;
                if (stage == DriverInstallDialogStage.STAGE_INTRO)
                {
                    m_next.Text = "Next >>";
                }
                else if (stage == DriverInstallDialogStage.STAGE_FAILURE ||
                    stage == DriverInstallDialogStage.STAGE_INPROGRESS)
                {
                    m_next.Text = "Cancel";
                }
                else if (stage == DriverInstallDialogStage.STAGE_SUCCESS)
                {
                    m_next.Text = "Close";
                }
            }
        }

        private void RunDriverInstall()
        {
            try
            {
                // Do driver installation
                //
                LayerViewDriverInstaller installer = new LayerViewDriverInstaller();
                // If the install cannot start, the dialog goes straight to failure without
                // polling.
                if (!installer.StartInstall())
                {
                    SetStage(DriverInstallDialogStage.STAGE_FAILURE);
                }
                else
                {
                    // The loop ends when the installer reports Complete or when Cancel, Retry or
                    // closing clears the flag.
                    while (m_bRunThread && !installer.Complete)
                    {
                        Thread.Sleep(100);
                    }
                    // If the flag is still set, the installer finished by itself, and Success
                    // picks the final panel.
                    if (m_bRunThread)
                    {
                        // Normal operation
                        SetStage(installer.Success ? DriverInstallDialogStage.STAGE_SUCCESS :
                            DriverInstallDialogStage.STAGE_FAILURE);
                    }
                    else
                    {
                        // Aborted; a worker that Retry has already replaced leaves the stage alone
                        installer.Stop();
                        if (m_thread == Thread.CurrentThread)
                            SetStage(DriverInstallDialogStage.STAGE_FAILURE);
                    }
                }
            }
            finally
            {
                // Clearing the field lets a later StopThread skip the join once this worker has
                // ended; a newer worker started by Retry keeps its own reference.
                if (m_thread == Thread.CurrentThread)
                    m_thread = null;
            }
        }
    }
}
