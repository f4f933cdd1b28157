/*
 * Runs license activation as a dialog whose stages are four overlaid panels (intro, online,
 * manual, final), with SetStage deciding which one is visible. GetIDCode builds a machine identity
 * string, and KEY_TOSERVER encrypts it. RunActivate posts that encrypted text to the server on a
 * worker thread, or the manual panel shows it for the user to copy. Either way, the reply (read
 * from the HTTP response or pasted by the user) goes through ValidateServerResponse, and a match
 * makes ActivateKey store the license key as the activation key. SetError fills the text the final
 * panel shows, and calls from the worker thread reach the UI through Invoke.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Threading;

namespace LayerView
{
    public class ActivationDialog : Form
    {
        // key used for encrypting info sent up to server
        // This is the public key for the server's RSA key pair.
        // So, anything encrypted by this can only be decrypted by the server.
        private static readonly RSA KEY_TOSERVER = new RSA("65537", "abde85d44d1909808ff689fc7f9d01c1cf798742bdf442e4479753f5b62fc8475b1a4b5979dc6ce37307c9190be3a7c530978d92977abfd167ef7fed255d295910f0d43d3fbe6eb118dd0cd65a09019cccb08978c948ca7625b8427ce07724fea7b5cf31a1b92cc06d44ca278a9d4af1fa46689733ce515cf708bcd190f7ab3f");
        
        // key used for decrypting/signing requests against the server
        // This is the public key of the RSA key pair used by the server.
        // So, this can be used to determine whether messages from the server
        // came from the expected source.
        private static readonly RSA KEY_SERVERSIG  = new RSA("65537", "f6eb009e1f5d062dd3398d2b0524ebeacc282896d0ff3fde1e98877a457f72e2c3c225466183a2f0f4227e800f165ee5279fc9389625b5f7f5f8f8c747e54c499789c1cf896a881c88a53c02da55ec541a1dccfd0b92f2b6b7838e96ee8fcda2b8558fae3dad091cee737b2ab2f27c554c1cfa6a518569d28fbf1afa7916eb5f");

        /// <summary>
        /// Cached identity string, built once per process by GetIDCode. ValidateServerResponse
        /// reads it directly, so GetIDCode must have run first; the constructor sees to that.
        /// </summary>
        private static string g_idcode;
        private ActivationDialogStage m_stage;
        /// <summary>
        /// Worker running RunActivate. It is non-null only while a request is in flight, which
        /// stops SetStage from starting a second one.
        /// </summary>
        private Thread m_tActivate;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label m_title;
        private System.Windows.Forms.Button m_goOnline;
        private System.Windows.Forms.Button m_goManual;
        private System.Windows.Forms.LinkLabel m_activationEmail;
        private System.Windows.Forms.Label m_introContact;
        private System.Windows.Forms.Button m_cancel;
        private System.Windows.Forms.Label m_introTop;
        private System.Windows.Forms.Panel m_pIntro;
        private System.Windows.Forms.Panel m_pOnline;
        private System.Windows.Forms.ProgressBar m_progress;
        private System.Windows.Forms.Label m_pleaseWait;
        private System.Windows.Forms.Panel m_buttons;
        private System.Windows.Forms.Panel m_pTitle;
        private System.Windows.Forms.Panel m_pFinal;
        private System.Windows.Forms.Panel m_pManual;
        private System.Windows.Forms.Label m_finalResult;
        private System.Windows.Forms.Button m_tryAgain;
        private System.Windows.Forms.Button m_copy;
        private System.Windows.Forms.TextBox m_idKey;
        private System.Windows.Forms.LinkLabel m_activationPage;
        private System.Windows.Forms.Button m_next;
        private System.Windows.Forms.TextBox m_activationKey;
        private System.Windows.Forms.Button m_paste;

        /// <summary>
        /// These delegates let SetStage and SetError re-invoke themselves on the UI thread when
        /// RunActivate calls them from its worker thread.
        /// </summary>
        private delegate void SetStageDelegate(ActivationDialogStage stage);
        private delegate void SetErrorDelegate(String error, bool bShowTryAgainButton);

        public ActivationDialog()
        {
            this.InitializeComponent();

            this.SetStage(ActivationDialogStage.Intro);
            m_idKey.Text = KEY_TOSERVER.Encrypt(ActivationDialog.GetIDCode());
            
            // Whole days since the license date are subtracted from 30, and integer division
            // truncates. For example, 12.9 days elapsed gives 30 - 12 = 18 days left, while 30 or
            // more days gives 0 or less, which selects the "must now activate" text.
            int nDaysLeft = 30 - (int)((DateTime.Now.Ticks - Boot.PSettings.LicenseDate) / TimeSpan.TicksPerDay);
            m_introTop.Text = nDaysLeft <= 0 ? "You must now activate your license key to continue using LayerView." : "You must activate your new license key within " + nDaysLeft + " day" + (nDaysLeft == 1 ? "" : "s") + " to continue using LayerView.";
        }
        public ActivationDialogStage Stage { get { return m_stage; } set { this.SetStage(value); } }
        /// <summary>
        /// Shows only the panel matching the stage and relabels Cancel as Close on the final stage.
        /// Entering Online starts the activation worker unless one is already running.
        /// </summary>
        private void SetStage(ActivationDialogStage stage)
        {
            if (InvokeRequired)
            {
                Invoke(new SetStageDelegate(this.SetStage), stage);
                return;
            }

            m_stage = stage;

            m_pIntro.Visible = stage == ActivationDialogStage.Intro;
            m_pOnline.Visible = stage == ActivationDialogStage.Online;
            m_pManual.Visible = stage == ActivationDialogStage.Manual;
            m_next.Visible = stage == ActivationDialogStage.Manual;
            m_pFinal.Visible = stage == ActivationDialogStage.Final;
            m_cancel.Text = stage == ActivationDialogStage.Final ? "Close" : "Cancel";

            // RunActivate clears m_tActivate before it finishes, so Try Again followed by online
            // activation can start a fresh worker.
            if (stage == ActivationDialogStage.Online && m_tActivate == null)
            {
                m_tActivate = new Thread(RunActivate);
                m_tActivate.Start();
            }
        }
        private void SetError(String error)
        {
            this.SetError(error, true);
        }
        /// <summary>
        /// A null error shows the success message. Any other value shows the error, plus the Try
        /// Again button only when bShowTryAgainButton is true.
        /// </summary>
        private void SetError(String error, bool bShowTryAgainButton)
        {
            if (InvokeRequired)
            {
                Invoke(new SetErrorDelegate(this.SetError), error, bShowTryAgainButton);
                return;
            }

            m_tryAgain.Visible = error != null && bShowTryAgainButton;
            m_finalResult.Text = error == null ? "Your copy of " + Boot.AppName + " has been successfully activated." : "A problem occurred whilst activating your license key.\nError: " + error;
        }
        /// <summary>
        /// Runs on its own thread. It posts "e=" plus the encrypted identity as a form body, reads
        /// only the first line of the reply, and always ends on the final stage.
        /// </summary>
        private void RunActivate()
        {
            // Presets the success text, so the final panel shows success unless a later SetError
            // call replaces it.
            this.SetError(null);
            Stream requestStream = null;
            StreamReader sr = null;
            try
            {
                byte[] bytes = new System.Text.ASCIIEncoding().GetBytes("e=" + ActivationDialog.KEY_TOSERVER.Encrypt(GetIDCode()));
                // Process-wide setting: the request body is sent at once instead of waiting for a
                // 100-Continue reply.
                ServicePointManager.Expect100Continue = false;
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://licensing.example/crm/ActivateKey");
	            req.Method = "POST";
	            req.ContentLength = bytes.Length;
	            req.ContentType = "application/x-www-form-urlencoded";
                requestStream = req.GetRequestStream();
	            requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                sr = new StreamReader(resp.GetResponseStream());
                String sResponse = sr.ReadLine();// gets first line of response
                if (ValidateServerResponse(sResponse))
                {
                    this.ActivateKey();
                }
                else
                {
                    SetError("Sorry, your key could not be activated as it has been previously activated too many times. Please contact us for further assistance. If this copy of " + Boot.AppName + " is installed on multiple systems, you need to purchase a license key for each system.", false);
                }
            }
            catch (Exception ex)
            {
                this.SetError("A problem was encountered in communicating with the server.\n" + ex.Message);
            }
            finally
            {
                // Each close has its own try, so a stream that was never opened, or a failing
                // close, does not skip the rest of the cleanup.
                try { sr.Close(); } catch (Exception) { }
                try { requestStream.Close(); } catch (Exception) { }
                // Cleared before the stage change, because SetStage(Online) checks this field to
                // decide whether to start a new worker.
                m_tActivate = null;
                this.SetStage(ActivationDialogStage.Final);
            }
        }
        
        /// <summary>
        /// The result has the shape
        /// "k=&lt;key&gt;&amp;m=&lt;macs&gt;&amp;d=&lt;disks&gt;&amp;c=&lt;cds&gt;". The same
        /// cached string feeds the encryption and the hash that replies are checked against.
        /// </summary>
        private static String GetIDCode()
        {
            if (g_idcode == null)
            {
                String m = SysInfo.MacAddresses;
                String d = SysInfo.HDDSerialNumbers;
                String c = SysInfo.CDSerialNumbers;
                // Only the CD part has '&' replaced, keeping the "&"-separated fields intact.
                if (c != null)
                    c = c.Replace("&", "_");// make sure & doesn't exist to avoid breaking part of our request
                g_idcode = "k=" + Boot.LicenseKey.Key + "&m=" + m + "&d=" + d + "&c=" + c;
            }
            return g_idcode;
        }
        /// <summary>
        /// Accepts a reply only when the SHA1 of the cached identity string equals the value
        /// KEY_SERVERSIG.CheckSignature returns for that reply.
        /// </summary>
        private static bool ValidateServerResponse(String resp)
        {
            // A null reply becomes an empty string and is then checked like any other reply.
            resp = (resp == null ? "" : resp.Trim());
            // Both sides are parsed as base-16 BigInteger values; any exception while parsing or
            // comparing yields false.
            String stext = SHA.SHA1(g_idcode);
            String csum = KEY_SERVERSIG.CheckSignature(resp);
            try
            {
                // ensure they're valid hex strings because we can't assume
                // we didn't get some unexpected server error record
                return new BigInteger(stext, 16).Equals(new BigInteger(csum, 16));
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Writes the license key into the settings' ActivationKey and moves to the final stage.
        /// The caller has already set the success text.
        /// </summary>
        private void ActivateKey()
        {
            Boot.PSettings.ActivationKey = Boot.LicenseKey.Key;
            this.SetStage(ActivationDialogStage.Final);
        }
        private void OnClickGoOnline(object sender, EventArgs e)
        {
            this.SetStage(ActivationDialogStage.Online);
        }
        private void OnClickGoManual(object sender, EventArgs e)
        {
            this.SetStage(ActivationDialogStage.Manual);
        }
        private void OnClickPaste(object sender, EventArgs e)
        {
            if (Clipboard.ContainsText())
                m_activationKey.Text = Clipboard.GetText();
        }
        private void OnClickCopy(object sender, EventArgs e)
        {
            Clipboard.SetText(m_idKey.Text);
        }
        /// <summary>
        /// Manual route: the pasted code is validated like the online reply. Both outcomes end on
        /// the final stage with Try Again hidden.
        /// </summary>
        private void OnClickNext(object sender, EventArgs e)
        {
            this.SetError(null);
            String sResponse = m_activationKey.Text.Trim();
            if (ValidateServerResponse(sResponse))
            {
                this.ActivateKey();
            }
            else
            {
                SetError("Sorry, your key could not be activated. Either the code you entered is invalid (please check you copied and pasted it accurately from the web page), or it has been previously activated too many times. Please contact us for further assistance. If this copy of " + Boot.AppName + " is installed on multiple systems, you need to purchase a license key for each system.", false);
            }
            this.SetStage(ActivationDialogStage.Final);
        }
        /// <summary>
        /// Returns to the intro, where either route can be chosen again.
        /// </summary>
        private void OnClickTryAgain(object sender, EventArgs e)
        {
            this.SetStage(ActivationDialogStage.Intro);
        }
        private void OnClickCancel(object sender, EventArgs e)
        {
            this.Close();
        }
        private void OnClickActivationPage(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LayerUtilities.GoWebPage(Boot.WEBPAGE_LICENSEACTIVATE);
        }
        private void OnClickActivationEmail(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LayerUtilities.GoWebPage("mailto:activate@licensing.example");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// All four content panels dock Fill over the same area, and only their Visible flags
        /// decide which one shows. The title and button panels are added last, so WinForms docks
        /// them first and the Fill panels take the space that remains.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_title = new System.Windows.Forms.Label();
            this.m_goOnline = new System.Windows.Forms.Button();
            this.m_goManual = new System.Windows.Forms.Button();
            this.m_activationEmail = new System.Windows.Forms.LinkLabel();
            this.m_introContact = new System.Windows.Forms.Label();
            this.m_cancel = new System.Windows.Forms.Button();
            this.m_introTop = new System.Windows.Forms.Label();
            this.m_pIntro = new System.Windows.Forms.Panel();
            this.m_pOnline = new System.Windows.Forms.Panel();
            this.m_pleaseWait = new System.Windows.Forms.Label();
            this.m_progress = new System.Windows.Forms.ProgressBar();
            this.m_buttons = new System.Windows.Forms.Panel();
            this.m_next = new System.Windows.Forms.Button();
            this.m_pTitle = new System.Windows.Forms.Panel();
            this.m_pManual = new System.Windows.Forms.Panel();
            this.m_activationPage = new System.Windows.Forms.LinkLabel();
            this.m_paste = new System.Windows.Forms.Button();
            this.m_copy = new System.Windows.Forms.Button();
            this.m_activationKey = new System.Windows.Forms.TextBox();
            this.m_idKey = new System.Windows.Forms.TextBox();
            this.m_pFinal = new System.Windows.Forms.Panel();
            this.m_tryAgain = new System.Windows.Forms.Button();
            this.m_finalResult = new System.Windows.Forms.Label();
            System.Windows.Forms.Label manualInstruction1 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label manualLink = new System.Windows.Forms.Label();
            System.Windows.Forms.Label manualInstruction2 = new System.Windows.Forms.Label();
            this.m_pIntro.SuspendLayout();
            this.m_pOnline.SuspendLayout();
            this.m_buttons.SuspendLayout();
            this.m_pTitle.SuspendLayout();
            this.m_pManual.SuspendLayout();
            this.m_pFinal.SuspendLayout();
            this.SuspendLayout();
            // 
            // manualInstruction1
            // 
            manualInstruction1.Location = new System.Drawing.Point(12, 4);
            manualInstruction1.Name = "manualInstruction1";
            manualInstruction1.Size = new System.Drawing.Size(400, 29);
            manualInstruction1.TabIndex = 2;
            manualInstruction1.Text = "Copy and paste the following text into the web form in the link below. Alternatively, you can email the text to activate@licensing.example.";
            // 
            // manualLink
            // 
            manualLink.AutoSize = true;
            manualLink.Location = new System.Drawing.Point(12, 33);
            manualLink.Name = "manualLink";
            manualLink.Size = new System.Drawing.Size(30, 13);
            manualLink.TabIndex = 3;
            manualLink.Text = "Link:";
            // 
            // manualInstruction2
            // 
            manualInstruction2.AutoSize = true;
            manualInstruction2.Location = new System.Drawing.Point(10, 134);
            manualInstruction2.Name = "manualInstruction2";
            manualInstruction2.Size = new System.Drawing.Size(376, 13);
            manualInstruction2.TabIndex = 2;
            manualInstruction2.Text = "You will be given a code to enter. Please copy and paste it into the box below.";
            // 
            // m_title
            // 
            this.m_title.AutoSize = true;
            this.m_title.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_title.ForeColor = System.Drawing.Color.SteelBlue;
            this.m_title.Location = new System.Drawing.Point(14, 18);
            this.m_title.Name = "m_title";
            this.m_title.Size = new System.Drawing.Size(176, 20);
            this.m_title.TabIndex = 0;
            this.m_title.Text = "Activate LayerView now";
            // 
            // m_goOnline
            // 
            this.m_goOnline.FlatAppearance.BorderColor = System.Drawing.Color.Lime;
            this.m_goOnline.FlatAppearance.BorderSize = 4;
            this.m_goOnline.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.m_goOnline.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Navy;
            this.m_goOnline.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_goOnline.ForeColor = System.Drawing.Color.MidnightBlue;
            this.m_goOnline.Location = new System.Drawing.Point(13, 36);
            this.m_goOnline.Name = "m_goOnline";
            this.m_goOnline.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.m_goOnline.Size = new System.Drawing.Size(399, 55);
            this.m_goOnline.TabIndex = 1;
            this.m_goOnline.Text = "Activate LayerView automatically online now";
            this.m_goOnline.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_goOnline.UseVisualStyleBackColor = true;
            this.m_goOnline.Click += new System.EventHandler(this.OnClickGoOnline);
            // 
            // m_goManual
            // 
            this.m_goManual.FlatAppearance.BorderColor = System.Drawing.Color.Lime;
            this.m_goManual.FlatAppearance.BorderSize = 4;
            this.m_goManual.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.m_goManual.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Navy;
            this.m_goManual.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_goManual.ForeColor = System.Drawing.Color.MidnightBlue;
            this.m_goManual.Location = new System.Drawing.Point(13, 106);
            this.m_goManual.Name = "m_goManual";
            this.m_goManual.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.m_goManual.Size = new System.Drawing.Size(399, 55);
            this.m_goManual.TabIndex = 2;
            this.m_goManual.Text = "Activate LayerView manually by email or web";
            this.m_goManual.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_goManual.UseVisualStyleBackColor = true;
            this.m_goManual.Click += new System.EventHandler(this.OnClickGoManual);
            // 
            // m_activationEmail
            // 
            this.m_activationEmail.AutoSize = true;
            this.m_activationEmail.Location = new System.Drawing.Point(246, 192);
            this.m_activationEmail.Name = "m_activationEmail";
            this.m_activationEmail.Size = new System.Drawing.Size(100, 13);
            this.m_activationEmail.TabIndex = 3;
            this.m_activationEmail.TabStop = true;
            this.m_activationEmail.Text = "help@licensing.example";
            this.m_activationEmail.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnClickActivationEmail);
            // 
            // m_introContact
            // 
            this.m_introContact.AutoSize = true;
            this.m_introContact.Location = new System.Drawing.Point(14, 192);
            this.m_introContact.Name = "m_introContact";
            this.m_introContact.Size = new System.Drawing.Size(235, 13);
            this.m_introContact.TabIndex = 3;
            this.m_introContact.Text = "Contact us for other ways to activate LayerView:";
            // 
            // m_cancel
            // 
            this.m_cancel.Location = new System.Drawing.Point(337, 12);
            this.m_cancel.Name = "m_cancel";
            this.m_cancel.Size = new System.Drawing.Size(75, 23);
            this.m_cancel.TabIndex = 4;
            this.m_cancel.Text = "Cancel";
            this.m_cancel.UseVisualStyleBackColor = true;
            this.m_cancel.Click += new System.EventHandler(this.OnClickCancel);
            // 
            // m_introTop
            // 
            this.m_introTop.AutoSize = true;
            this.m_introTop.Location = new System.Drawing.Point(14, 3);
            this.m_introTop.Name = "m_introTop";
            this.m_introTop.Size = new System.Drawing.Size(403, 13);
            this.m_introTop.TabIndex = 5;
            this.m_introTop.Text = "You must activate your new license key within 30 days to continue using LayerView.";
            // 
            // m_pIntro
            // 
            this.m_pIntro.Controls.Add(this.m_introTop);
            this.m_pIntro.Controls.Add(this.m_goOnline);
            this.m_pIntro.Controls.Add(this.m_introContact);
            this.m_pIntro.Controls.Add(this.m_goManual);
            this.m_pIntro.Controls.Add(this.m_activationEmail);
            this.m_pIntro.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_pIntro.Location = new System.Drawing.Point(0, 58);
            this.m_pIntro.Name = "m_pIntro";
            this.m_pIntro.Size = new System.Drawing.Size(424, 241);
            this.m_pIntro.TabIndex = 7;
            // 
            // m_pOnline
            // 
            this.m_pOnline.Controls.Add(this.m_pleaseWait);
            this.m_pOnline.Controls.Add(this.m_progress);
            this.m_pOnline.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_pOnline.Location = new System.Drawing.Point(0, 58);
            this.m_pOnline.Name = "m_pOnline";
            this.m_pOnline.Size = new System.Drawing.Size(424, 241);
            this.m_pOnline.TabIndex = 6;
            // 
            // m_pleaseWait
            // 
            this.m_pleaseWait.AutoSize = true;
            this.m_pleaseWait.Location = new System.Drawing.Point(14, 3);
            this.m_pleaseWait.Name = "m_pleaseWait";
            this.m_pleaseWait.Size = new System.Drawing.Size(174, 13);
            this.m_pleaseWait.TabIndex = 0;
            this.m_pleaseWait.Text = "Please wait, activating LayerView...";
            // 
            // m_progress
            // 
            this.m_progress.Location = new System.Drawing.Point(18, 100);
            this.m_progress.MarqueeAnimationSpeed = 40;
            this.m_progress.Name = "m_progress";
            this.m_progress.Size = new System.Drawing.Size(390, 23);
            this.m_progress.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.m_progress.TabIndex = 7;
            // 
            // m_buttons
            // 
            this.m_buttons.Controls.Add(this.m_next);
            this.m_buttons.Controls.Add(this.m_cancel);
            this.m_buttons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_buttons.Location = new System.Drawing.Point(0, 299);
            this.m_buttons.Name = "m_buttons";
            this.m_buttons.Size = new System.Drawing.Size(424, 47);
            this.m_buttons.TabIndex = 8;
            // 
            // m_next
            // 
            this.m_next.Location = new System.Drawing.Point(256, 12);
            this.m_next.Name = "m_next";
            this.m_next.Size = new System.Drawing.Size(75, 23);
            this.m_next.TabIndex = 4;
            this.m_next.Text = "Next >";
            this.m_next.UseVisualStyleBackColor = true;
            this.m_next.Click += new System.EventHandler(this.OnClickNext);
            // 
            // m_pTitle
            // 
            this.m_pTitle.Controls.Add(this.m_title);
            this.m_pTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_pTitle.Location = new System.Drawing.Point(0, 0);
            this.m_pTitle.Name = "m_pTitle";
            this.m_pTitle.Size = new System.Drawing.Size(424, 58);
            this.m_pTitle.TabIndex = 6;
            // 
            // m_pManual
            // 
            this.m_pManual.Controls.Add(this.m_activationPage);
            this.m_pManual.Controls.Add(manualLink);
            this.m_pManual.Controls.Add(manualInstruction2);
            this.m_pManual.Controls.Add(manualInstruction1);
            this.m_pManual.Controls.Add(this.m_paste);
            this.m_pManual.Controls.Add(this.m_copy);
            this.m_pManual.Controls.Add(this.m_activationKey);
            this.m_pManual.Controls.Add(this.m_idKey);
            this.m_pManual.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_pManual.Location = new System.Drawing.Point(0, 58);
            this.m_pManual.Name = "m_pManual";
            this.m_pManual.Size = new System.Drawing.Size(424, 241);
            this.m_pManual.TabIndex = 6;
            // 
            // m_activationPage
            // 
            this.m_activationPage.AutoSize = true;
            this.m_activationPage.Location = new System.Drawing.Point(41, 33);
            this.m_activationPage.Name = "m_activationPage";
            this.m_activationPage.Size = new System.Drawing.Size(191, 13);
            this.m_activationPage.TabIndex = 4;
            this.m_activationPage.TabStop = true;
            this.m_activationPage.Text = "http://licensing.example/activate.php";
            this.m_activationPage.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnClickActivationPage);
            // 
            // m_paste
            // 
            this.m_paste.Location = new System.Drawing.Point(337, 194);
            this.m_paste.Name = "m_paste";
            this.m_paste.Size = new System.Drawing.Size(75, 23);
            this.m_paste.TabIndex = 1;
            this.m_paste.Text = "Paste Text";
            this.m_paste.UseVisualStyleBackColor = true;
            this.m_paste.Click += new System.EventHandler(this.OnClickPaste);
            // 
            // m_copy
            // 
            this.m_copy.Location = new System.Drawing.Point(337, 93);
            this.m_copy.Name = "m_copy";
            this.m_copy.Size = new System.Drawing.Size(75, 23);
            this.m_copy.TabIndex = 1;
            this.m_copy.Text = "Copy Text";
            this.m_copy.UseVisualStyleBackColor = true;
            this.m_copy.Click += new System.EventHandler(this.OnClickCopy);
            // 
            // m_activationKey
            // 
            this.m_activationKey.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_activationKey.Location = new System.Drawing.Point(13, 159);
            this.m_activationKey.Multiline = true;
            this.m_activationKey.Name = "m_activationKey";
            this.m_activationKey.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.m_activationKey.Size = new System.Drawing.Size(313, 58);
            this.m_activationKey.TabIndex = 0;
            // 
            // m_idKey
            // 
            this.m_idKey.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_idKey.Location = new System.Drawing.Point(13, 58);
            this.m_idKey.Multiline = true;
            this.m_idKey.Name = "m_idKey";
            this.m_idKey.ReadOnly = true;
            this.m_idKey.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.m_idKey.Size = new System.Drawing.Size(313, 58);
            this.m_idKey.TabIndex = 0;
            // 
            // m_pFinal
            // 
            this.m_pFinal.Controls.Add(this.m_tryAgain);
            this.m_pFinal.Controls.Add(this.m_finalResult);
            this.m_pFinal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_pFinal.Location = new System.Drawing.Point(0, 58);
            this.m_pFinal.Name = "m_pFinal";
            this.m_pFinal.Size = new System.Drawing.Size(424, 241);
            this.m_pFinal.TabIndex = 7;
            // 
            // m_tryAgain
            // 
            this.m_tryAgain.Location = new System.Drawing.Point(34, 108);
            this.m_tryAgain.Name = "m_tryAgain";
            this.m_tryAgain.Size = new System.Drawing.Size(75, 23);
            this.m_tryAgain.TabIndex = 1;
            this.m_tryAgain.Text = "Try Again";
            this.m_tryAgain.UseVisualStyleBackColor = true;
            this.m_tryAgain.Click += new System.EventHandler(this.OnClickTryAgain);
            // 
            // m_finalResult
            // 
            this.m_finalResult.Location = new System.Drawing.Point(31, 48);
            this.m_finalResult.Name = "m_finalResult";
            this.m_finalResult.Size = new System.Drawing.Size(367, 121);
            this.m_finalResult.TabIndex = 0;
            this.m_finalResult.Text = "There was an error activating your license key.\r\nError 222: The Internet connection could not be established.";
            // 
            // ActivationDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(424, 346);
            this.Controls.Add(this.m_pOnline);
            this.Controls.Add(this.m_pManual);
            this.Controls.Add(this.m_pFinal);
            this.Controls.Add(this.m_pIntro);
            this.Controls.Add(this.m_buttons);
            this.Controls.Add(this.m_pTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ActivationDialog";
            this.Text = "License Activation";
            this.m_pIntro.ResumeLayout(false);
            this.m_pIntro.PerformLayout();
            this.m_pOnline.ResumeLayout(false);
            this.m_pOnline.PerformLayout();
            this.m_buttons.ResumeLayout(false);
            this.m_pTitle.ResumeLayout(false);
            this.m_pTitle.PerformLayout();
            this.m_pManual.ResumeLayout(false);
            this.m_pManual.PerformLayout();
            this.m_pFinal.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
