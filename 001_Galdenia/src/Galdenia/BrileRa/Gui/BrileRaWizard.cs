/*
 * Drives the setup wizard as a chain of page builders: each builder clears the page panel with
 * SetPage, adds its controls and stores in m_nextAction what the Next button does. Show records
 * the page as m_current, and OnNext pushes that onto m_history before running the next action, so
 * Back can rebuild the earlier page from scratch. After the choices, ShowProgress starts the
 * core's install, repair or removal, and m_busy blocks closing until ShowFinish or Fail clears it.
 * Progress is read by a 250 ms timer on the window's thread, while completion, rollback and error
 * events are posted over to that thread. Cancel during the work only requests a rollback through
 * the shared progress manager's phase.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Galdenia.BrileRa.Core;
using NorleNo.Common.Base.Controls;

namespace Galdenia.BrileRa.Gui
{
    /// <summary>
    /// The setup wizard. It asks the core which operation is due (VeltaVan.NextOperation), leads
    /// the user through the pages of that operation and runs it. Core events arrive on a worker
    /// thread and are handed to the window's thread with BeginInvoke.
    /// </summary>
    public class BrileRaWizard : Form
    {
        #region Private Members
        private VeltaVan m_core;
        /// <summary>
        /// Starts as CANCELLED, so closing the window before any outcome (for example with the
        /// title-bar button while idle) reports a cancel.
        /// </summary>
        private int m_exitCode = (int)BrileRaReturnCode.CANCELLED;
        /// <summary>
        /// Holds the placeholder _ZZZ_ until Choose stores the user's pick; ShowProgress dispatches
        /// on it.
        /// </summary>
        private CyInstallationType m_type = CyInstallationType._ZZZ_;
        /// <summary>
        /// True from the start of the work in ShowProgress until ShowFinish or Fail; while set,
        /// OnClosingWizard refuses to close and OnCancel requests a rollback instead of leaving.
        /// </summary>
        private bool m_busy = false;

        private Label m_title = new Label();
        private Label m_subTitle = new Label();
        private Panel m_page = new Panel();
        private Button m_back = new Button();
        private Button m_next = new Button();
        private Button m_cancel = new Button();
        private Label m_copyright = new Label();
        /// <summary>
        /// This is the Windows Forms timer, so OnPoll runs on the window's thread and can touch
        /// controls directly.
        /// </summary>
        private Timer m_poll = new Timer();
        /// <summary>
        /// The bar, status label and operation list are reused fields: SetPage removes them from
        /// the panel, and ShowProgress adds them back.
        /// </summary>
        private ProgressBar m_bar = new ProgressBar();
        private Label m_status = new Label();
        private ListBox m_operations = new ListBox();
        /// <summary>
        /// Filled by ShowFinish; each box carries its BrileRaCommand in Tag for the finish action.
        /// </summary>
        private List<CheckBox> m_finishBoxes = new List<CheckBox>();

        /// <summary>
        /// The pages shown so far, for Back; each entry shows its page again.
        /// </summary>
        private Stack<MethodInvoker> m_history = new Stack<MethodInvoker>();
        /// <summary>
        /// The builder of the page on screen; OnNext pushes it so that Back can run it again. Pages
        /// entered without Show, such as ShowProgress, leave it unchanged.
        /// </summary>
        private MethodInvoker m_current;
        /// <summary>
        /// What Next does on the current page; SetPage resets it to null, so each builder must
        /// assign it after calling SetPage, or Next does nothing.
        /// </summary>
        private MethodInvoker m_nextAction;
        #endregion

        #region Construction
        public BrileRaWizard(VeltaVan core)
        {
            m_core = core;
            // The product description supplies the title, images, option limits, program list and
            // finish commands used throughout.
            ICyInstProd product = core.ProductDetails;
            Text = product.InstallerDialogTitle;
            Icon = BrileRaGuiResource.BrileRa;
            ClientSize = new Size(560, 400);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;

            Panel header = new Panel();
            header.Dock = DockStyle.Top;
            header.Height = 56;
            header.BackColor = Color.White;
            m_title.Font = new Font(Font, FontStyle.Bold);
            m_title.SetBounds(12, 8, 530, 18);
            m_subTitle.SetBounds(24, 26, 520, 30);
            header.Controls.Add(m_title);
            header.Controls.Add(m_subTitle);

            Panel buttons = new Panel();
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 44;
            m_copyright.Text = "Copyright Galdenia";
            m_copyright.SetBounds(12, 14, 250, 18);
            m_back.Text = "< Back";
            m_back.SetBounds(300, 10, 75, 24);
            m_next.Text = "Next >";
            m_next.SetBounds(378, 10, 75, 24);
            m_cancel.Text = "Cancel";
            m_cancel.SetBounds(470, 10, 75, 24);
            buttons.Controls.AddRange(new Control[] { m_copyright, m_back, m_next, m_cancel });

            ICyWizardCustomizer_v1 customizer = product as ICyWizardCustomizer_v1;
            if (customizer != null)
            {
                if (customizer.CopyrightLabelText != null)
                {
                    m_copyright.Text = customizer.CopyrightLabelText;
                }
                m_copyright.ForeColor = customizer.CopyrightLabelForeColor;
            }

            // The fill panel is added before the docked header and button bar, so it is laid out
            // last and takes only the space those two leave.
            m_page.Dock = DockStyle.Fill;
            m_page.Padding = new Padding(12);
            Controls.Add(m_page);
            Controls.Add(header);
            Controls.Add(buttons);
            // Enter triggers the Next button.
            AcceptButton = m_next;

            m_back.Click += new EventHandler(OnBack);
            m_next.Click += new EventHandler(OnNext);
            m_cancel.Click += new EventHandler(OnCancel);
            FormClosing += new FormClosingEventHandler(OnClosingWizard);
            Load += new EventHandler(OnLoadWizard);

            m_poll.Interval = 250;
            m_poll.Tick += new EventHandler(OnPoll);
            // The error manager is a shared instance, so errors raised anywhere in the core,
            // including the INFORMATION messages from the msiexec runner, reach OnCoreError.
            CyCoreErrorMgr.GetInstance().ErrorEvent += new EventHandler<CyErrorEventArgs>(OnCoreError);
            m_core.CyInstallDownloadOpCompleteEvent += new EventHandler<EventArgs>(OnOpDone);
            m_core.BrileRaRollbackEvent += new EventHandler<CyRollbackEventArgs>(OnRollback);
            m_core.CyOperationCompleteEvent += new EventHandler<EventArgs>(OnAllDone);
        }

        /// <summary>
        /// 0 after a finished operation, -1 when the user cancelled, 1 after an error.
        /// </summary>
        public int ExitCode
        {
            get { return m_exitCode; }
        }
        #endregion

        #region Pages
        private void OnLoadWizard(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            // The execution mode must be set before CheckForValidOperation decides NextOperation;
            // any failure here ends the wizard with an error.
            CyErr err = m_core.SetFirstExecutionMode();
            Cursor = Cursors.Default;
            if (err.IsNotOk)
            {
                Fail(err.Message);
                return;
            }
            m_core.CheckForValidOperation();
            // Picks the first page from the operation the core found due; each page goes through
            // Show so that later pages can return to it with Back.
            switch (m_core.NextOperation)
            {
                case BrileRaOperation.FIRST_INSTALL_MODE:
                    Show(new MethodInvoker(ShowWelcome));
                    break;
                case BrileRaOperation.MAINTAINACE_MODE:
                case BrileRaOperation.UPDATE_MAITAINANCE_MODE:
                    Show(new MethodInvoker(ShowMaintenance));
                    break;
                case BrileRaOperation.PRODUCT_UPDATE_MODE:
                case BrileRaOperation.INSTALLER_MANDATORY_UPDATE:
                    Show(new MethodInvoker(ShowUpdate));
                    break;
                case BrileRaOperation.PRODUCT_UNINSTALL:
                    Show(new MethodInvoker(ShowRemove));
                    break;
                default:
                    Fail("Unsupported operation " + m_core.NextOperation);
                    break;
            }
        }

        private void ShowWelcome()
        {
            ICyInstProd product = m_core.ProductDetails;
            SetPage(product.InstallerDialogTitle, string.Empty);
            PictureBox picture = AddPicture(product.WelcomePageImage, DockStyle.Left);
            picture.Width = 164;
            Label welcome = AddLabel("Welcome to the " + product.BrileRaWelcomeString + " setup.", 12, 0);
            welcome.Left = 176;
            // Bulletins stack 46 px apart starting at 40, so the third shown bulletin sits at 132;
            // null entries are skipped without leaving a gap.
            int top = 40;
            foreach (Bitmap bulletin in product.MarkettingBulletins)
            {
                if (bulletin != null)
                {
                    PictureBox box = AddPicture(bulletin, DockStyle.None);
                    box.SetBounds(176, top, 340, 40);
                    top += 46;
                }
            }
            m_nextAction = new MethodInvoker(ShowOptions);
        }

        private void ShowOptions()
        {
            SetPage(BrileRaGuiResource.OptionPageTitle, BrileRaGuiResource.OptionsPageSubTitle);
            AddLabel(BrileRaGuiResource.TypicalDescText, 0, 40);
            RadioButton typical = AddOption("Typical", 50, true);
            // Complete is hidden when the product does not support it, and its description label
            // follows the option's visibility.
            RadioButton complete = AddOption("Complete", 80, !m_core.ProductDetails.NoCompleteSupport);
            AddLabel(BrileRaGuiResource.CompleteDescText, 100, 40).Visible = complete.Visible;
            RadioButton custom = AddOption(BrileRaGuiResource.Custom, 150, true);
            AddLabel(BrileRaGuiResource.CustomDescText, 170, 40);
            typical.Checked = true;
            m_nextAction = delegate
            {
                // Custom is checked first, then Complete; anything else, including an untouched
                // page, counts as Typical.
                Choose(custom.Checked ? CyInstallationType.CUSTOM : (complete.Checked ? CyInstallationType.COMPLETE : CyInstallationType.TYPICAL));
            };
        }

        private void ShowMaintenance()
        {
            bool catalog = m_core.CatalogInfoAvaialble;
            SetPage(BrileRaGuiResource.OptionPageTitle, BrileRaGuiResource.OptionsPageSubTitle);
            // Update is offered only when catalog information is available and the core is in
            // update-maintenance mode; Custom also needs the catalog, Repair needs repair support,
            // and Remove is always offered.
            RadioButton update = AddOption(BrileRaGuiResource.Update, 0, catalog && (m_core.NextOperation == BrileRaOperation.UPDATE_MAITAINANCE_MODE));
            AddLabel(BrileRaGuiResource.UpdateDescText, 20, 40).Visible = update.Visible;
            RadioButton custom = AddOption(BrileRaGuiResource.Custom, 60, catalog);
            AddLabel(BrileRaGuiResource.CustomDescText, 80, 40).Visible = custom.Visible;
            RadioButton repair = AddOption(BrileRaGuiResource.Repair, 120, !m_core.ProductDetails.NoRepairSupport);
            AddLabel(BrileRaGuiResource.RepairDescText, 140, 40).Visible = repair.Visible;
            RadioButton remove = AddOption(BrileRaGuiResource.Remove, 180, true);
            AddLabel(BrileRaGuiResource.RemoveDescText, 200, 40);
            // Preselects the first visible option in page order; for example, without catalog
            // information and with repair support, Repair is preselected.
            if (update.Visible)
            {
                update.Checked = true;
            }
            else if (custom.Visible)
            {
                custom.Checked = true;
            }
            else if (repair.Visible)
            {
                repair.Checked = true;
            }
            else
            {
                remove.Checked = true;
            }
            m_nextAction = delegate
            {
                if (update.Checked) Choose(CyInstallationType.UPDATE);
                else if (custom.Checked) Choose(CyInstallationType.CUSTOM);
                else if (repair.Checked) Choose(CyInstallationType.REPAIR);
                else Choose(CyInstallationType.REMOVE);
            };
        }

        private void ShowUpdate()
        {
            SetPage(BrileRaGuiResource.Update, BrileRaGuiResource.UpdateDescText);
            // When the core needs a newer installer, the page adds a note; the choice made is
            // UPDATE either way.
            if (m_core.InstallerUpdateRequired)
            {
                AddLabel("A newer installer is required; it is downloaded and started now.", 0, 40);
            }
            m_nextAction = delegate { Choose(CyInstallationType.UPDATE); };
        }

        private void ShowRemove()
        {
            SetPage(BrileRaGuiResource.Remove, BrileRaGuiResource.RemoveDescText);
            m_nextAction = delegate { Choose(CyInstallationType.REMOVE); };
        }

        private void Choose(CyInstallationType type)
        {
            List<string> programs = m_core.ProductDetails.ProductExeList;
            // A false result means one of the product's programs is running, the same reading the
            // msiexec runner uses before it reports a file-in-use error.
            if (!BrileRaUtils.GetUtils().CheckIfApplicationRunning(programs))
            {
                MessageBox.Show(this, "Close " + string.Join(", ", programs.ToArray()) + " first, then click Next again.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Undoes the push OnNext made just before this action, so the page stays current
                // and its history is unchanged for a retry.
                m_history.Pop();
                return;
            }
            m_type = type;
            if (type == CyInstallationType.CUSTOM)
            {
                // The custom page asks for its own tree each time it is shown.
                Show(new MethodInvoker(ShowCustom));
                return;
            }
            // For choices other than Custom, the type is passed to the core here; ShowCustom sets
            // it itself.
            m_core.SetInstallationType(type);
            // Removal and repair skip the license page and start at once.
            if ((type == CyInstallationType.REMOVE) || (type == CyInstallationType.REPAIR))
            {
                ShowProgress();
            }
            else
            {
                ShowLicense();
            }
        }

        private void ShowCustom()
        {
            // The operation and type are set before CustomPageDetails is read, so that the handler
            // reflects the custom mode.
            m_core.NextOperation = BrileRaOperation.CUSTOM_INSTALLATION;
            m_core.SetInstallationType(CyInstallationType.CUSTOM);
            CyCustomPageHandler handler = m_core.CustomPageDetails;
            SetPage(BrileRaGuiResource.CustomPageTitle, BrileRaGuiResource.CustomDescText);

            CyTreeListView tree = new CyTreeListView();
            tree.Dock = DockStyle.Fill;
            tree.Init(new CyHeaderColumn[] { new CyHeaderColumn("Release", 90), new CyHeaderColumn("Package", 300), new CyHeaderColumn("Install", 100) });
            foreach (CyTreeListViewNode node in handler.DisplayNodes)
            {
                tree.Nodes.Add(node);
            }
            tree.ExpandAllNodes();
            Label description = new Label();
            description.Dock = DockStyle.Bottom;
            description.Height = 48;
            tree.NodeSelectedHandler += delegate
            {
                // The description is shown as plain text through HtmlToText; a null description
                // becomes an empty label.
                description.Text = HtmlToText(handler.GetPackageDescription(tree.SelectedNode));
            };
            m_page.Controls.Add(tree);
            m_page.Controls.Add(description);
            AddLabel(string.Format("Installed: {0}    Latest: {1}", handler.InstalledRelease, handler.LatestReleaseName), 0, 0).Dock = DockStyle.Top;
            m_nextAction = delegate
            {
                // Gives the handler a new list holding the current display nodes as its selection,
                // then asks it to compute the operations before the license step.
                handler.SelectedNodes = new List<CyTreeListViewNode>(handler.DisplayNodes);
                handler.ComputeOperationList();
                ShowLicense();
            };
        }

        private void ShowLicense()
        {
            // Marks the license step in the core before it is asked which licenses apply.
            m_core.NextOperation = BrileRaOperation.LICENSE_MODE;
            List<string> files;
            CyErr err = m_core.GetRelevantLicenses(out files);
            if (err.IsNotOk)
            {
                Fail(err.Message);
                return;
            }
            // With no relevant license files, the page is skipped and the work starts directly.
            if (files.Count == 0)
            {
                ShowProgress();
                return;
            }
            // The page is built inside a delegate passed to Show, so Back from a later page
            // rebuilds it and reads the license files again.
            Show(delegate
            {
                SetPage(BrileRaGuiResource.LicenseTitle, BrileRaGuiResource.LicenseSubtitleText);
                TextBox text = new TextBox();
                text.Multiline = true;
                text.ReadOnly = true;
                text.ScrollBars = ScrollBars.Vertical;
                text.SetBounds(0, 0, 530, 200);
                m_page.Controls.Add(text);
                string licenses = string.Empty;
                foreach (string file in files)
                {
                    licenses += File.ReadAllText(file) + Environment.NewLine;
                }
                // Converts CRLF to LF first, so that those pairs are not doubled, then turns every
                // LF into the platform newline; for example, "a\r\nb\nc" gets two identical line
                // breaks.
                text.Text = licenses.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
                CheckBox accept = new CheckBox();
                accept.Text = BrileRaGuiResource.LicenseAcceptText;
                accept.SetBounds(0, 210, 200, 20);
                m_page.Controls.Add(accept);
                LinkLabel reject = new LinkLabel();
                reject.Text = BrileRaGuiResource.LicenseRejectText;
                reject.SetBounds(300, 212, 200, 20);
                // Rejecting behaves like the Cancel button, including its confirmation question.
                reject.LinkClicked += delegate { OnCancel(reject, EventArgs.Empty); };
                m_page.Controls.Add(reject);
                // SetPage has just enabled Next, so it is disabled again here and follows the
                // accept box from now on.
                m_next.Enabled = false;
                accept.CheckedChanged += delegate { m_next.Enabled = accept.Checked; };
                m_nextAction = new MethodInvoker(ShowProgress);
            });
        }

        private void ShowProgress()
        {
            // The operation list is requested after NextOperation is set to download-and-install.
            m_core.NextOperation = BrileRaOperation.DOWNLOAD_INSTALL;
            List<string> operations;
            CyErr err = m_core.GetOperationList(out operations);
            if (err.IsNotOk)
            {
                Fail(err.Message);
                return;
            }
            // Clearing the history before SetPage leaves Back disabled; there is no returning to
            // earlier pages once the work starts.
            m_history.Clear();
            SetPage(BrileRaGuiResource.InstallationPageTitle, string.Format("{0} packages to download, {1} bytes",
                m_core.NoOfPackagesToBeDownloaded, m_core.TotalDownloadPackageSize));
            m_status.SetBounds(0, 0, 530, 18);
            m_bar.SetBounds(0, 22, 530, 18);
            m_operations.SetBounds(0, 46, 530, 230);
            m_operations.DataSource = operations;
            m_page.Controls.AddRange(new Control[] { m_status, m_bar, m_operations });
            m_back.Enabled = false;
            m_next.Enabled = false;
            // Set before the core is started, so that closing is blocked from the first moment of
            // the work.
            m_busy = true;
            m_poll.Start();
            // Any type other than removal or repair, including Custom and Update, goes through
            // InstallProduct.
            if (m_type == CyInstallationType.REMOVE)
            {
                m_core.UninstallProduct();
            }
            else if (m_type == CyInstallationType.REPAIR)
            {
                m_core.RepairProduct();
            }
            else
            {
                m_core.InstallProduct();
            }
        }

        private void ShowFinish()
        {
            // Stopping the poll and clearing m_busy lets the later Close pass OnClosingWizard.
            m_poll.Stop();
            m_busy = false;
            m_core.NextOperation = BrileRaOperation.FINISH_PAGE;
            m_history.Clear();
            ICyInstProd product = m_core.ProductDetails;
            SetPage(BrileRaGuiResource.Complete, string.Empty);
            PictureBox picture = AddPicture(product.FinishPageImage, DockStyle.Left);
            picture.Width = 164;
            // After a rollback the page reports the cancellation, and no finish commands are
            // offered.
            Label text = AddLabel(m_core.RollbackMode ? "The installation was cancelled and has been rolled back." : BrileRaGuiResource.FinishDescText, 0, 0);
            text.SetBounds(176, 0, 350, 60);
            m_finishBoxes.Clear();
            // Command boxes stack 26 px apart from 70, so the third box sits at 122.
            int top = 70;
            if (!m_core.RollbackMode && (product.InstallerCommands != null))
            {
                foreach (BrileRaCommand command in product.InstallerCommands)
                {
                    CheckBox box = new CheckBox();
                    box.Text = command.CheckBoxName;
                    box.Checked = command.CheckBoxDefaultState;
                    box.Tag = command;
                    box.SetBounds(176, top, 350, 22);
                    m_page.Controls.Add(box);
                    m_finishBoxes.Add(box);
                    top += 26;
                }
            }
            m_next.Text = BrileRaGuiResource.Complete;
            m_next.Enabled = true;
            m_back.Enabled = false;
            // Nothing is left to cancel; the only way on is the Complete button.
            m_cancel.Enabled = false;
            m_nextAction = delegate
            {
                // Runs the checked commands in list order before the core gets the finish status
                // and the product its OnFinish call.
                foreach (CheckBox box in m_finishBoxes)
                {
                    if (box.Checked)
                    {
                        ((BrileRaCommand)box.Tag).Execute();
                    }
                }
                m_core.SendFinishStatus();
                product.OnFinish();
                // A finished rollback still ends with CANCELLED; only a normal finish gives
                // SUCCESS.
                m_exitCode = m_core.RollbackMode ? (int)BrileRaReturnCode.CANCELLED : (int)BrileRaReturnCode.SUCCESS;
                Close();
            };
        }
        #endregion

        #region Core events
        private void OnPoll(object sender, EventArgs e)
        {
            CyCoreProgressMgr progress = CyCoreProgressMgr.GetProgressMgr();
            m_bar.Style = progress.Marquee ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
            // Clamps the percentage to 0..100 before it reaches the bar, so 130 shows as 100 and
            // -5 as 0.
            m_bar.Value = Math.Max(0, Math.Min(100, progress.ProgressPercentage));
            if (progress.Currentphase == BrileRaPhase.DOWNLOAD_PHASE)
            {
                m_status.Text = string.Format("Downloading: {0} of {1} bytes", progress.PackageDownloaded, progress.PackageSize);
            }
            else if (progress.Currentphase == BrileRaPhase.INSTALL_PHASE)
            {
                m_status.Text = "Installing";
            }
            else
            {
                m_status.Text = "Rolling back";
            }
            // Cancel is allowed only during the install phase; during a download or rollback it
            // stays disabled.
            m_cancel.Enabled = (progress.Currentphase == BrileRaPhase.INSTALL_PHASE);
        }

        private void OnOpDone(object sender, EventArgs e)
        {
            BeginInvoke(new MethodInvoker(delegate
            {
                // Moves the highlight one operation further for each completed operation, never
                // past the last item; with three items and index 2, nothing changes.
                if (m_operations.SelectedIndex + 1 < m_operations.Items.Count)
                {
                    m_operations.SelectedIndex = m_operations.SelectedIndex + 1;
                }
            }));
        }

        private void OnRollback(object sender, CyRollbackEventArgs e)
        {
            BeginInvoke(new MethodInvoker(delegate
            {
                // From here on the list shows the rollback's operations, and OnAllDone and
                // ShowFinish treat the run as rolled back.
                m_core.RollbackMode = true;
                m_operations.DataSource = e.OperationList;
            }));
        }

        private void OnAllDone(object sender, EventArgs e)
        {
            BeginInvoke(new MethodInvoker(delegate
            {
                // A pass that ended before the rollback it led to reports completion too.
                if ((CyCoreProgressMgr.GetProgressMgr().Currentphase == BrileRaPhase.ROLLBACK_PHASE) && !m_core.RollbackMode)
                {
                    return;
                }
                ShowFinish();
            }));
        }

        private void OnCoreError(object sender, CyErrorEventArgs e)
        {
            // Blocking errors end the wizard, information messages only show a box, and other
            // message types are ignored here.
            if (e.MessageType == CyErrorMsgType.BLOCKING_ERROR_RETURN)
            {
                BeginInvoke(new MethodInvoker(delegate { Fail(e.ErrorMsg); }));
            }
            else if (e.MessageType == CyErrorMsgType.INFORMATION)
            {
                BeginInvoke(new MethodInvoker(delegate { MessageBox.Show(this, e.ErrorMsg, Text, MessageBoxButtons.OK, MessageBoxIcon.Information); }));
            }
        }
        #endregion

        #region Buttons
        private void OnNext(object sender, EventArgs e)
        {
            if (m_nextAction != null)
            {
                // The page on screen is pushed before the action runs, so a page the action builds
                // sees a non-empty history and enables Back.
                m_history.Push(m_current);
                m_nextAction();
            }
        }

        private void OnBack(object sender, EventArgs e)
        {
            if (m_history.Count > 0)
            {
                // The popped builder becomes current and rebuilds its page from scratch, so
                // choices made on it are reset.
                m_current = m_history.Pop();
                m_current();
            }
        }

        /// <summary>
        /// Before the work starts this leaves the wizard; while packages are installed it asks the
        /// core to roll back what it has done.
        /// </summary>
        private void OnCancel(object sender, EventArgs e)
        {
            if (MessageBox.Show(this, BrileRaGuiResource.ExitText.Trim(), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            // During the work, the shared phase becomes REQUEST_ROLLBACK_PHASE; the msiexec runner
            // checks it before its next package, switches to ROLLBACK_PHASE and reports error
            // 1602.
            if (m_busy)
            {
                CyCoreProgressMgr.GetProgressMgr().Currentphase = BrileRaPhase.REQUEST_ROLLBACK_PHASE;
                m_cancel.Enabled = false;
                return;
            }
            m_exitCode = (int)BrileRaReturnCode.CANCELLED;
            m_busy = false;
            Close();
        }

        private void OnClosingWizard(object sender, FormClosingEventArgs e)
        {
            if (m_busy)
            {
                // Every close attempt, including Alt+F4 and the title-bar button, is refused while
                // the work runs.
                e.Cancel = true;
                return;
            }
            // The core's CleanUp runs on every close that is allowed to proceed.
            m_core.CleanUp();
        }

        private void Fail(string message)
        {
            m_poll.Stop();
            // m_busy must be cleared before Close, or OnClosingWizard would cancel the close.
            m_busy = false;
            MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            m_exitCode = (int)BrileRaReturnCode.ERROR;
            Close();
        }
        #endregion

        #region Page helpers
        private void Show(MethodInvoker page)
        {
            m_current = page;
            page();
        }

        private void SetPage(string title, string subTitle)
        {
            m_page.Controls.Clear();
            m_title.Text = title;
            m_subTitle.Text = subTitle;
            m_next.Text = "Next >";
            m_next.Enabled = true;
            // Back is available whenever a page was pushed, which OnNext does before building the
            // new page.
            m_back.Enabled = (m_history.Count > 0);
            m_nextAction = null;
        }

        private Label AddLabel(string text, int top, int height)
        {
            Label label = new Label();
            label.Text = text;
            // A height of 0 means the default of 30 px.
            label.SetBounds(20, top, 500, (height == 0) ? 30 : height);
            m_page.Controls.Add(label);
            return label;
        }

        private RadioButton AddOption(string text, int top, bool visible)
        {
            RadioButton option = new RadioButton();
            option.Text = text;
            option.SetBounds(0, top, 300, 20);
            // Hidden options still exist on the page, so the Next actions can read their Checked
            // state, which stays false unless set.
            option.Visible = visible;
            m_page.Controls.Add(option);
            return option;
        }

        private PictureBox AddPicture(Image image, DockStyle dock)
        {
            PictureBox picture = new PictureBox();
            picture.Image = image;
            picture.SizeMode = PictureBoxSizeMode.StretchImage;
            picture.Dock = dock;
            m_page.Controls.Add(picture);
            return picture;
        }

        private static string HtmlToText(string html)
        {
            // Drops style blocks with their contents and every tag, putting a space in place of
            // each; Singleline lets a style block span lines. For example, "<p>Fast
            // <b>setup</b></p>" becomes "Fast  setup".
            return System.Text.RegularExpressions.Regex.Replace(html ?? string.Empty, "<style[^>]*>.*?</style>|<[^>]*>", " ", System.Text.RegularExpressions.RegexOptions.Singleline).Trim();
        }
        #endregion
    }
}
