/*
 * Converts the mail files listed in arr_Selected_Folders_Updated into one of three outputs: a
 * single PST, a separate PST per source, or one MSG, EML, EMLX or HTML file per message. Mbox
 * files are read message by message with MboxrdStorageReader, and .eml/.emlx files are loaded
 * whole. btnBrowse_Click sets OutputLocation and the log directory. btnConvertNow_Click then
 * checks that location against the chosen mode, creates the log file, stores the choices in
 * Program's static settings and starts exactly one worker method on thread1. The workers share
 * totalMess, lst and logFile, and report progress through showCount and showFileName, which pass
 * the update to the UI thread when needed.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Text;
using Aspose.Email.Storage.Pst;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Mapi;
using System.Linq.Expressions;
using System.Linq;
using System.Collections.Generic;
using Aspose.Email;

namespace MBoxToPstConverter
{
    /// <summary>
    /// Convert Form
    /// </summary>
    public class ConvertForm : System.Windows.Forms.Form
    {
        private static StringBuilder SB = new StringBuilder();
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtOutput;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Button btnConvertNow;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.ProgressBar progressBar2;
        private System.Windows.Forms.RadioButton rdEML;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.TextBox lblMBOX;
        private System.Windows.Forms.TextBox lblTotalMails;
        private System.Windows.Forms.RadioButton rdMSG;
        private System.Windows.Forms.RadioButton rdEMLx;
        private System.Windows.Forms.RadioButton rdMultiple;
        private System.Windows.Forms.RadioButton rdSingle;
        private OpenFileDialog openFileDialog1;
        private Timer timer1;
        private GroupBox groupBox3;
        private RadioButton rdHTML;
        private CheckBox chkAttachment;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only managed disposal releases the designer container; the base call runs in both
            // cases.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// The six radio buttons all sit in groupBox3, so exactly one is checked at a time,
        /// starting with rdSingle. rdHTML's click enables chkAttachment, while the other five share
        /// rdMSG_Click, which disables it. progressBar2 occupies the same spot as progressBar1 and
        /// is the marquee shown while a conversion runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConvertForm));
            this.label1 = new System.Windows.Forms.Label();
            this.txtOutput = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.btnConvertNow = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.progressBar2 = new System.Windows.Forms.ProgressBar();
            this.rdMSG = new System.Windows.Forms.RadioButton();
            this.rdEMLx = new System.Windows.Forms.RadioButton();
            this.rdEML = new System.Windows.Forms.RadioButton();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.lblMBOX = new System.Windows.Forms.TextBox();
            this.lblTotalMails = new System.Windows.Forms.TextBox();
            this.rdMultiple = new System.Windows.Forms.RadioButton();
            this.rdSingle = new System.Windows.Forms.RadioButton();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.rdHTML = new System.Windows.Forms.RadioButton();
            this.chkAttachment = new System.Windows.Forms.CheckBox();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(351, 19);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(141, 16);
            this.label1.TabIndex = 11;
            this.label1.Text = "Select Output Location";
            // 
            // txtOutput
            // 
            this.txtOutput.BackColor = System.Drawing.Color.White;
            this.txtOutput.Location = new System.Drawing.Point(355, 44);
            this.txtOutput.Margin = new System.Windows.Forms.Padding(4);
            this.txtOutput.Name = "txtOutput";
            this.txtOutput.ReadOnly = true;
            this.txtOutput.Size = new System.Drawing.Size(422, 22);
            this.txtOutput.TabIndex = 12;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Image = ((System.Drawing.Image)(resources.GetObject("btnBrowse.Image")));
            this.btnBrowse.Location = new System.Drawing.Point(645, 74);
            this.btnBrowse.Margin = new System.Windows.Forms.Padding(4);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(135, 37);
            this.btnBrowse.TabIndex = 13;
            this.btnBrowse.Text = "Browse";
            this.btnBrowse.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnBrowse.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // btnConvertNow
            // 
            this.btnConvertNow.Image = ((System.Drawing.Image)(resources.GetObject("btnConvertNow.Image")));
            this.btnConvertNow.Location = new System.Drawing.Point(496, 272);
            this.btnConvertNow.Margin = new System.Windows.Forms.Padding(4);
            this.btnConvertNow.Name = "btnConvertNow";
            this.btnConvertNow.Size = new System.Drawing.Size(135, 37);
            this.btnConvertNow.TabIndex = 15;
            this.btnConvertNow.Text = "Convert Now";
            this.btnConvertNow.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnConvertNow.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnConvertNow.UseVisualStyleBackColor = true;
            this.btnConvertNow.Click += new System.EventHandler(this.btnConvertNow_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(367, 243);
            this.progressBar1.Margin = new System.Windows.Forms.Padding(4);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(372, 16);
            this.progressBar1.TabIndex = 16;
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.Filter = "Personal Storage File(*.pst)|*.pst";
            // 
            // progressBar2
            // 
            this.progressBar2.Location = new System.Drawing.Point(367, 243);
            this.progressBar2.Margin = new System.Windows.Forms.Padding(4);
            this.progressBar2.MarqueeAnimationSpeed = 1;
            this.progressBar2.Maximum = 1;
            this.progressBar2.Name = "progressBar2";
            this.progressBar2.Size = new System.Drawing.Size(372, 16);
            this.progressBar2.Step = 1;
            this.progressBar2.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar2.TabIndex = 48;
            this.progressBar2.Visible = false;
            // 
            // rdMSG
            // 
            this.rdMSG.AutoSize = true;
            this.rdMSG.Location = new System.Drawing.Point(8, 194);
            this.rdMSG.Margin = new System.Windows.Forms.Padding(4);
            this.rdMSG.Name = "rdMSG";
            this.rdMSG.Size = new System.Drawing.Size(131, 20);
            this.rdMSG.TabIndex = 57;
            this.rdMSG.Text = "Extract MSG Files";
            this.rdMSG.UseVisualStyleBackColor = true;
            this.rdMSG.Click += new System.EventHandler(this.rdMSG_Click);
            // 
            // rdEMLx
            // 
            this.rdEMLx.AutoSize = true;
            this.rdEMLx.Location = new System.Drawing.Point(8, 112);
            this.rdEMLx.Margin = new System.Windows.Forms.Padding(4);
            this.rdEMLx.Name = "rdEMLx";
            this.rdEMLx.Size = new System.Drawing.Size(134, 20);
            this.rdEMLx.TabIndex = 56;
            this.rdEMLx.Text = "Extract EMLx Files";
            this.rdEMLx.UseVisualStyleBackColor = true;
            this.rdEMLx.Click += new System.EventHandler(this.rdMSG_Click);
            // 
            // rdEML
            // 
            this.rdEML.AutoSize = true;
            this.rdEML.Location = new System.Drawing.Point(8, 153);
            this.rdEML.Margin = new System.Windows.Forms.Padding(4);
            this.rdEML.Name = "rdEML";
            this.rdEML.Size = new System.Drawing.Size(128, 20);
            this.rdEML.TabIndex = 55;
            this.rdEML.Text = "Extract EML Files";
            this.rdEML.UseVisualStyleBackColor = true;
            this.rdEML.Click += new System.EventHandler(this.rdMSG_Click);
            // 
            // lblMBOX
            // 
            this.lblMBOX.BackColor = System.Drawing.Color.GhostWhite;
            this.lblMBOX.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblMBOX.Enabled = false;
            this.lblMBOX.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMBOX.Location = new System.Drawing.Point(367, 136);
            this.lblMBOX.Margin = new System.Windows.Forms.Padding(4);
            this.lblMBOX.Multiline = true;
            this.lblMBOX.Name = "lblMBOX";
            this.lblMBOX.Size = new System.Drawing.Size(385, 32);
            this.lblMBOX.TabIndex = 55;
            this.lblMBOX.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblTotalMails
            // 
            this.lblTotalMails.BackColor = System.Drawing.Color.GhostWhite;
            this.lblTotalMails.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblTotalMails.Enabled = false;
            this.lblTotalMails.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTotalMails.Location = new System.Drawing.Point(367, 177);
            this.lblTotalMails.Margin = new System.Windows.Forms.Padding(4);
            this.lblTotalMails.Multiline = true;
            this.lblTotalMails.Name = "lblTotalMails";
            this.lblTotalMails.Size = new System.Drawing.Size(385, 35);
            this.lblTotalMails.TabIndex = 56;
            this.lblTotalMails.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // rdMultiple
            // 
            this.rdMultiple.AutoSize = true;
            this.rdMultiple.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.rdMultiple.Location = new System.Drawing.Point(8, 71);
            this.rdMultiple.Margin = new System.Windows.Forms.Padding(4);
            this.rdMultiple.Name = "rdMultiple";
            this.rdMultiple.Size = new System.Drawing.Size(221, 20);
            this.rdMultiple.TabIndex = 59;
            this.rdMultiple.Text = "Multiple PST For Each MBox File";
            this.rdMultiple.UseVisualStyleBackColor = true;
            this.rdMultiple.Click += new System.EventHandler(this.rdMSG_Click);
            // 
            // rdSingle
            // 
            this.rdSingle.AutoSize = true;
            this.rdSingle.Checked = true;
            this.rdSingle.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.rdSingle.Location = new System.Drawing.Point(8, 30);
            this.rdSingle.Margin = new System.Windows.Forms.Padding(4);
            this.rdSingle.Name = "rdSingle";
            this.rdSingle.Size = new System.Drawing.Size(119, 20);
            this.rdSingle.TabIndex = 57;
            this.rdSingle.TabStop = true;
            this.rdSingle.Text = "Single PST File";
            this.rdSingle.UseVisualStyleBackColor = true;
            this.rdSingle.Click += new System.EventHandler(this.rdMSG_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.Filter = "Personal Storage File(*.pst)|*.pst";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.rdHTML);
            this.groupBox3.Controls.Add(this.chkAttachment);
            this.groupBox3.Controls.Add(this.rdMSG);
            this.groupBox3.Controls.Add(this.rdMultiple);
            this.groupBox3.Controls.Add(this.rdEMLx);
            this.groupBox3.Controls.Add(this.rdSingle);
            this.groupBox3.Controls.Add(this.rdEML);
            this.groupBox3.Location = new System.Drawing.Point(13, 21);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(328, 310);
            this.groupBox3.TabIndex = 58;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Convertion Options";
            // 
            // rdHTML
            // 
            this.rdHTML.AutoSize = true;
            this.rdHTML.Location = new System.Drawing.Point(8, 234);
            this.rdHTML.Margin = new System.Windows.Forms.Padding(4);
            this.rdHTML.Name = "rdHTML";
            this.rdHTML.Size = new System.Drawing.Size(138, 20);
            this.rdHTML.TabIndex = 67;
            this.rdHTML.Text = "Extract HTML Files";
            this.rdHTML.UseVisualStyleBackColor = true;
            this.rdHTML.Click += new System.EventHandler(this.rdHTML_Click);
            // 
            // chkAttachment
            // 
            this.chkAttachment.AutoSize = true;
            this.chkAttachment.BackColor = System.Drawing.Color.Transparent;
            this.chkAttachment.Checked = true;
            this.chkAttachment.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkAttachment.Enabled = false;
            this.chkAttachment.Font = new System.Drawing.Font("Times New Roman", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkAttachment.ForeColor = System.Drawing.Color.Teal;
            this.chkAttachment.Location = new System.Drawing.Point(8, 267);
            this.chkAttachment.Name = "chkAttachment";
            this.chkAttachment.Size = new System.Drawing.Size(314, 21);
            this.chkAttachment.TabIndex = 66;
            this.chkAttachment.Text = "Save Attachments and provide link in HTML File";
            this.chkAttachment.UseVisualStyleBackColor = false;
            // 
            // ConvertForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.GhostWhite;
            this.ClientSize = new System.Drawing.Size(785, 343);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.lblTotalMails);
            this.Controls.Add(this.lblMBOX);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btnConvertNow);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.txtOutput);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progressBar2);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.ShowIcon = false;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConvertForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Export Options";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConvertForm_FormClosing);
            this.Load += new System.EventHandler(this.ConvertForm_Load);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        /// <summary>
        /// Lowercases first, so already capitalised words are normalised as well: "my INBOX"
        /// becomes "My Inbox".
        /// </summary>
        private string UpperFirst(string text)
        {
            return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(text.ToLower());
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The list of source paths the workers iterate. This form only reads it, and entries may
        /// be mbox files, .eml or .emlx files, or .dat/.msf files that the single-PST workers skip.
        /// </summary>
        public System.Collections.Generic.List<string> arr_Selected_Folders_Updated = new System.Collections.Generic.List<string>();
        /// <summary>
        /// In single-PST mode this is the .pst file path; in every other mode it is the output
        /// folder, and btnConvertNow_Click checks the extension accordingly.
        /// </summary>
        private string OutputLocation = string.Empty;
        private string DFolder = string.Empty;
        /// <summary>
        /// Holds the PST folder that Create_New_Existing_PST is currently filling.
        /// </summary>
        private FolderInfo info_SingleMBox = null;
        /// <summary>
        /// The single worker thread started by btnConvertNow_Click and aborted when the form
        /// closes.
        /// </summary>
        System.Threading.Thread thread1 = null;
        /// <summary>
        /// Running count of messages handled in the current run; it is reset at the start of a run
        /// and shown through showCount.
        /// </summary>
        private int totalMess = 0;
        /// <summary>
        /// Path of this run's log file, built in btnConvertNow_Click. Every caught exception is
        /// appended to it inside its own try, so a failed log write never stops a conversion.
        /// </summary>
        private string logFile = string.Empty;
        private string OutputLocationLogs = string.Empty;
        /// <summary>
        /// Records one entry per .eml/.emlx file seen, keyed by its directory. Counting matching
        /// entries enforces the per-directory limit, so the list is cleared before each run or PST.
        /// </summary>
        private List<string> lst = new List<string>();
        /// <summary>
        /// Constructor
        /// </summary>
        public ConvertForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            Application.DoEvents();
        }
        /// <summary>
        /// In single-PST mode the save dialog picks a .pst file; in the other modes the folder
        /// browser picks a directory. Any exception from the dialogs or path handling is swallowed.
        /// </summary>
        private void btnBrowse_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (rdSingle.Checked == true)
                {
                    DialogResult result = saveFileDialog1.ShowDialog();
                    if (result != DialogResult.Cancel)
                    {
                        txtOutput.Text = saveFileDialog1.FileName;
                        OutputLocation = saveFileDialog1.FileName;
                    }
                    // The log directory is taken from the dialog's FileName whether or not the
                    // user cancelled, so a cancel keeps the directory of any earlier choice.
                    OutputLocationLogs = Path.GetDirectoryName(saveFileDialog1.FileName);
                }
                else
                {
                    DialogResult result;
                    result = folderBrowserDialog1.ShowDialog();
                    if (result != DialogResult.Cancel)
                    {
                        txtOutput.Text = folderBrowserDialog1.SelectedPath;
                        OutputLocation = folderBrowserDialog1.SelectedPath;
                        OutputLocationLogs = folderBrowserDialog1.SelectedPath;
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Adds messages from one source into a PST folder and updates totalMess. An .eml/.emlx
        /// file yields at most one message; an mbox file yields all of its messages up to the read
        /// cap. Exceptions outside the per-message handlers are appended to the log.
        /// </summary>
        private void CreateSingleMBox(string mboxName, FolderInfo info)
        {
            try
            {
                if (mboxName.ToLower().EndsWith(".eml") || mboxName.ToLower().EndsWith(".emlx"))
                {
                    // The directory is lowercased and trimmed before it is counted, so paths
                    // differing only in case share one limit.
                    string fDir = Path.GetDirectoryName(mboxName).ToLower().Trim();
                    lst.Add(fDir);
                    IEnumerable<string> c = from pa in lst where pa == fDir select pa;
                    int j = 0;
                    foreach (string ii in c) { j++; }
                    // j includes the current file, so only the first 25 .eml/.emlx files of a
                    // directory are added; the 26th and later are skipped silently. A load or add
                    // failure is swallowed and not counted.
                    if (j < 26)
                    {
                        try
                        {
                            MailMessage mess = MailMessage.Load(mboxName, new Aspose.Email.EmlLoadOptions());
                            info.AddMessage(MapiMessage.FromMailMessage(mess));
                            totalMess = totalMess + 1;
                            showCount(totalMess);
                        }
                        catch
                        {

                        }
                    }
                    return;
                }
                FileStream file = new FileStream(mboxName, FileMode.Open, FileAccess.Read);
                MboxrdStorageReader reader = new MboxrdStorageReader(file, false);
                MailMessage message = null;
                try
                {
                    message = reader.ReadNextMessage();
                    // An mbox whose first read returns null is treated as empty: the stream is
                    // closed and nothing is counted.
                    if (message == null)
                    {
                        file.Close();
                        return;
                    }
                    info.AddMessage(MapiMessage.FromMailMessage(message));
                }
                catch
                {

                }
                // This runs even when the first read or add threw, because the catch above falls
                // through.
                totalMess = totalMess + 1;
                showCount(totalMess);
                int i = 0;
                // i advances only on successful reads, so at most 24000 further messages follow
                // the first. A read that throws is skipped without advancing i, and a null read
                // ends the file.
                while (i < 24000)
                {
                    try
                    {
                        message = reader.ReadNextMessage();
                        if (message != null)
                        {
                            info.AddMessage(MapiMessage.FromMailMessage(message));
                            totalMess = totalMess + 1;
                            showCount(totalMess);
                            i++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }
                file.Close();
            }
            catch(Exception ex)
            {
                try
                {
                    File.AppendAllText(logFile, Environment.NewLine + ex.ToString());
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Worker for the MSG, EML, EMLX and HTML modes. It writes each message as its own file
        /// through Create_Eml_Msg, then signals completion with showCount(-1) and shows
        /// Program.MESS.
        /// </summary>
        private void ReadMBox()
        {
            try
            {
                totalMess = 0;
                showCount(0);
                lst.Clear();
                for (int i = 0; i < arr_Selected_Folders_Updated.Count; i++)
                {
                    try
                    {
                        string mboxName = arr_Selected_Folders_Updated[i].Trim();
                        if (mboxName.ToLower().EndsWith(".eml") || mboxName.ToLower().EndsWith(".emlx"))
                        {
                            // Unlike CreateSingleMBox, the directory is kept in its original case,
                            // so case variants of one directory are counted separately here.
                            string fDir = Path.GetDirectoryName(mboxName);
                            lst.Add(fDir);
                            IEnumerable<string> c = from pa in lst where pa == fDir select pa;
                            int j = 0;
                            foreach (string ii in c) { j++; }
                            // As in CreateSingleMBox, only the first 25 files per directory are
                            // written. j, which runs 1 to 25, becomes the file-name number, so the
                            // third .eml in a folder with no subject is saved as 3 plus the
                            // extension.
                            if (j < 26)
                            {
                                MailMessage mes = MailMessage.Load(mboxName, new Aspose.Email.EmlLoadOptions());
                                Create_Eml_Msg(mes, j, fDir);
                                totalMess = totalMess + 1;
                                showCount(totalMess);
                            }
                            continue;
                        }

                        string onlyFileName = Path.GetFileName(mboxName);
                        FileStream file = new FileStream(mboxName, FileMode.Open, FileAccess.Read);
                        MboxrdStorageReader reader = new MboxrdStorageReader(file, false);
                        MailMessage message = reader.ReadNextMessage();
                        int counter = 0;
                        if (message == null)
                        {
                            file.Close();
                            continue;
                        }
                        // In folder mode the full path is passed so Create_Eml_Msg can rebuild the
                        // source tree under the output folder; otherwise each mbox gets a
                        // subfolder named after its file name.
                        if (Program.isFolderType == false)
                        {
                            Create_Eml_Msg(message, counter++, onlyFileName);
                        }
                        else
                        {
                            Create_Eml_Msg(message, counter++, mboxName);
                        }
                        totalMess = totalMess + 1;
                        showCount(totalMess);
                        showFileName("Processing..." + onlyFileName);
                        int k = 0;
                        // counter starts at 0, so an mbox's messages are numbered 0, 1, 2 and so
                        // on in their file names. Reading stops at a null message or after 24000
                        // successful reads beyond the first, and failed reads are logged and
                        // skipped.
                        while (k < 24000)
                        {
                            try
                            {
                                message = reader.ReadNextMessage();
                                if (message != null)
                                {
                                    Create_Eml_Msg(message, counter++, Program.isFolderType == false ? onlyFileName : mboxName);
                                    totalMess = totalMess + 1;
                                    showCount(totalMess);
                                    k++;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                try
                                {
                                    File.AppendAllText(logFile, Environment.NewLine + ex.ToString());
                                }
                                catch
                                {
                                }
                                continue;
                            }
                        }
                        file.Close();
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            File.AppendAllText(logFile, Environment.NewLine + ex.ToString());
                        }
                        catch
                        {
                        }
                    }
                }
                showFileName(string.Empty);
                showCount(-1);
                MessageBox.Show(Program.MESS);
            }
            catch(Exception ex)
            {
                try
                {
                    File.AppendAllText(logFile, Environment.NewLine + ex.ToString());
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Writes one message to a file under OutputLocation in the format named by
        /// Program.OutputType. mbox names the subfolder and count makes the file name unique within
        /// it.
        /// </summary>
        private void Create_Eml_Msg(MailMessage message, int count, string mbox)
        {
            try
            {
                string outPath = OutputLocation + "\\";
                string fPath = mbox.Replace("/", "\\");
                // Collapses doubled separators, for example "a//b" becoming "a\\\\b" and then
                // "a\\b".
                fPath = fPath.Replace("\\\\", "\\");
                if (Program.isFolderType == true)
                {
                    // The FolderPATH prefix is removed case-insensitively by lowercasing both
                    // strings, so the rebuilt relative path, and the folders created from it, are
                    // lowercase.
                    fPath = fPath.ToLower().Replace(Program.FolderPATH.ToLower(), string.Empty);
                }
                if (Directory.Exists(outPath + fPath) == false)
                {
                    Directory.CreateDirectory(outPath + fPath);
                }
                string fname = string.Empty;
                string path = string.Empty;
                if (message.Subject != null && message.Subject != string.Empty)
                {
                    // The file name is at most the first 30 characters of the subject, with
                    // invalid characters removed, plus "_" and the count. For example, subject
                    // "Hello" with count 3 and type "eml" gives "Hello_3.eml", and an empty
                    // subject gives "3.eml".
                    fname = message.Subject.Length <= 30 ? message.Subject : message.Subject.Substring(0, 30);
                    fname = returnValidFileName(fname);
                    path = outPath + "\\" + fPath + "\\" + fname + "_" + count.ToString() + "." + Program.OutputType;
                }
                else
                {
                    path = outPath + "\\" + fPath + "\\" + count.ToString() + "." + Program.OutputType;
                }
                // HTML output keeps attachments in an Attachments folder beside the message files,
                // which is shared by every message in that subfolder.
                string attachmentsFolder = outPath + "\\" + fPath + "\\Attachments";
                if (Program.OutputType == "html")
                {
                    try
                    {
                        if (Directory.Exists(attachmentsFolder) == false)
                        {
                            Directory.CreateDirectory(attachmentsFolder);
                        }
                    }
                    catch
                    {
                    }
                }
                // Any OutputType other than "msg", "html" or "eml" falls through to the EMLX
                // branch.
                if (Program.OutputType == "msg")
                {

                    message.Save(path, Aspose.Email.SaveOptions.DefaultMsgUnicode);
                }
                else if (Program.OutputType == "html")
                {
                    SaveHTML(attachmentsFolder, message, path);
                    return;
                }
                else if (Program.OutputType == "eml")
                {
                    Aspose.Email.EmlSaveOptions emlSaveOpt = new Aspose.Email.EmlSaveOptions(MailMessageSaveType.EmlFormat);
                    message.Save(path, emlSaveOpt);
                }
                else
                {
                    Aspose.Email.EmlSaveOptions emlxSaveOpt = new Aspose.Email.EmlSaveOptions(MailMessageSaveType.EmlxFormat);
                    message.Save(path, emlxSaveOpt);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    File.AppendAllText(logFile, Environment.NewLine + ex.ToString());
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Worker for the multiple-PST mode, with two passes. The first gives every mbox file its
        /// own PST directly under the output folder. The second groups .eml/.emlx files by
        /// directory and gives each directory its own PST. Completion is signalled at the end even
        /// if a pass failed.
        /// </summary>
        private void Create_PST_New_File_For_Each_Mbox()
        {
            try
            {
                string pth;
                showCount(0);
                for (int i = 0; i < arr_Selected_Folders_Updated.Count; i++)
                {
                    try
                    {
                        string s = arr_Selected_Folders_Updated[i];
                        if (s.ToLower().EndsWith(".eml") || s.ToLower().EndsWith(".emlx"))
                        {
                            continue;
                        }
                        showFileName("Processing..." + Path.GetFileName(s));
                        string outPath = OutputLocation + "\\";
                        if (Directory.Exists(outPath) == false)
                        {
                            Directory.CreateDirectory(outPath);
                        }
                        string fName = Path.GetFileNameWithoutExtension(s);
                        fName = UpperFirst(fName);
                        // Three GUID characters keep names from colliding: inbox.mbox becomes
                        // "Inbox_" followed by three hex characters and ".pst". The PST's top
                        // folder uses the same name without the extension.
                        fName = fName + "_" + Guid.NewGuid().ToString().Substring(0, 3).Trim() + ".pst";
                        string path = outPath + "\\" + fName;
                        PersonalStorage pst = null;
                        try
                        {
                            pst = Aspose.Email.Storage.Pst.PersonalStorage.Create(path, FileFormatVersion.Unicode);
                        }
                        catch
                        {
                        }
                        FolderInfo folder = null;
                        string folderName = Path.GetFileNameWithoutExtension(path);
                        folderName = UpperFirst(folderName);
                        folder = pst.RootFolder.GetSubFolder(folderName);
                        folder = folder != null ? folder : pst.RootFolder.AddSubFolder(folderName);
                        // Cleared per mbox so the per-directory .eml limit in CreateSingleMBox
                        // starts fresh; it has no effect on mbox reading itself.
                        lst.Clear();
                        CreateSingleMBox(s, folder);
                        // Disposing closes each per-mbox PST before the next one is created.
                        pst.Dispose();
                        showFileName(string.Empty);
                    }
                    catch(Exception ex)
                    {
                        try
                        {
                            File.AppendAllText(logFile, Environment.NewLine + ex.ToString());
                        }
                        catch
                        {
                        }
                    }
                }
                lst.Clear();
                // A case-insensitive sort places files from the same directory next to each other,
                // so a directory change below can start a new PST.
                List<string> NewList = arr_Selected_Folders_Updated.OrderBy(o => o.ToLower()).ToList();
                List<string> lstPST = new List<string>();
                string previousDirectory = string.Empty;
                bool IsNew = false;
                string pathOldPST = string.Empty;

                PersonalStorage pstOld = null;
                for (int i = 0; i < NewList.Count; i++)
                {
                    try
                    {

                        string s = NewList[i];
                        if (s.ToLower().EndsWith(".eml") == false && s.ToLower().EndsWith(".emlx") == false)
                        {
                            continue;
                        }
                        showFileName("Processing..." + Path.GetFileName(s));
                        pth = Path.GetDirectoryName(s);
                        string fName = Path.GetFileNameWithoutExtension(pth);
                        fName = UpperFirst(fName);
                        IsNew = false;
                        // A new PST starts whenever the directory differs from the previous
                        // .eml/.emlx file's directory. The comparison is case-sensitive, and the
                        // PST is named after the directory's last segment plus three GUID
                        // characters.
                        if (i == 0 || pth != previousDirectory)
                        {
                            previousDirectory = pth;
                            fName = fName + "_" + Guid.NewGuid().ToString().Substring(0, 3).Trim() + ".pst";
                            IsNew = true;
                        }
                        if (IsNew == true)
                        {
                            // The previous directory's PST is closed before the next one is
                            // opened, so at most one is held open at a time.
                            pstOld?.Dispose();
                        }
                        if (IsNew == true)
                        {
                            string outPath = OutputLocation + "\\";
                            string FilePath = pth.Replace("/", "\\");
                            FilePath = FilePath.Replace("\\\\", "\\");
                            // In folder mode the PST goes into a lowercase relative copy of the
                            // source directory under the output folder.
                            if (Program.isFolderType == true)
                            {
                                FilePath = FilePath.ToLower().Replace(Program.FolderPATH.ToLower(), string.Empty);
                            }
                            if (Directory.Exists(outPath + FilePath) == false)
                            {
                                Directory.CreateDirectory(outPath + FilePath);
                            }
                            pathOldPST = outPath + FilePath + "\\" + fName;
                            try
                            {
                                pstOld = Aspose.Email.Storage.Pst.PersonalStorage.Create(pathOldPST, FileFormatVersion.Unicode);
                            }
                            catch
                            {
                            }
                        }
                        FolderInfo folder = null;
                        string folderName = Path.GetFileNameWithoutExtension(pth);
                        folderName = UpperFirst(folderName);
                        folder = pstOld.RootFolder.GetSubFolder(folderName);
                        folder = folder != null ? folder : pstOld.RootFolder.AddSubFolder(folderName);
                        lstPST.Add(pth);
                        IEnumerable<string> c = from pa in lstPST where pa == pth select pa;
                        int j = 0;
                        foreach (string ii in c) { j++; }
                        // lstPST counts files per directory, but CreateSingleMBox also applies its
                        // own 25-file limit through lst, which was cleared before this pass.
                        if (j < 26000)
                        {
                            CreateSingleMBox(s, folder);
                        }
                    }
                    catch(Exception ex)
                    {
                        try
                        {
                            File.AppendAllText(logFile, Environment.NewLine + ex.ToString());
                        }
                        catch
                        {
                        }
                    }

                }
                try
                {
                    // Closes the last directory's PST. Any exception, including when no PST was
                    // opened, is swallowed.
                    pstOld.Dispose();
                }
                catch
                {
                }
                showFileName(string.Empty);
            }
            catch(Exception ex)
            {
                try
                {
                    File.AppendAllText(logFile, Environment.NewLine + ex.ToString());
                }
                catch
                {
                }
            }
            // These run outside the try, so the UI is always restored and the message shown even
            // after a failure.
            showCount(-1);
            showFileName(string.Empty);
            MessageBox.Show(Program.MESS);
        }
        /// <summary>
        /// Delegate used to re-enter showCount on the UI thread.
        /// </summary>
        delegate void _showCount(int Index);
        /// <summary>
        /// Index is a small protocol: 0 starts a run (marquee shown, Convert button disabled), -1
        /// ends it (bar restored, button enabled, "End Logs" appended to the log), and any other
        /// value is shown as the processed count.
        /// </summary>
        private void showCount(int Index)
        {
            try
            {
                // When called from the worker, Control.Invoke runs this same method on the UI
                // thread and blocks until it returns.
                if (lblTotalMails.InvokeRequired)
                {
                    _showCount callback = new _showCount(showCount);
                    this.Invoke(callback, new object[] { Index });
                }
                else
                {
                    switch (Index)
                    {
                        // A real count of zero is never passed, because the workers raise
                        // totalMess before reporting it.
                        case 0:
                            progressBar1.Visible = false;
                            progressBar2.Visible = true;
                            lblTotalMails.Visible = true;
                            lblTotalMails.Text = "Processing... please wait...";
                            btnConvertNow.Enabled = false;
                            break;
                        case -1:
                            progressBar1.Visible = true;
                            progressBar2.Visible = false;
                            lblTotalMails.Text = "Required File(s) successfully created.";
                            btnConvertNow.Enabled = true;
                            try
                            {
                                File.AppendAllText(logFile, Environment.NewLine + "End Logs");
                            }
                            catch
                            {
                            }
                            break;
                        default:
                            lblTotalMails.Text = Index.ToString() + " messages processed";
                            break;
                    }
                }
            }
            catch
            {
            }
        }
        delegate void _showFileName(string mess);
        /// <summary>
        /// Shows a status line such as "Processing..." plus a file name, switching to the UI thread
        /// the same way showCount does.
        /// </summary>
        private void showFileName(string mess)
        {
            try
            {
                if (lblMBOX.InvokeRequired)
                {
                    _showFileName callback = new _showFileName(showFileName);
                    this.Invoke(callback, new object[] { mess });
                }
                else
                {
                    lblMBOX.Text = mess;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Worker for single-PST mode with flat sources. It creates the PST at OutputLocation and
        /// puts each source's messages into a root subfolder named after its file name, extension
        /// included.
        /// </summary>
        private void Create_New_Existing_PST()
        {
            try
            {
                PersonalStorage pst = Aspose.Email.Storage.Pst.PersonalStorage.Create(OutputLocation, FileFormatVersion.Unicode);
                showCount(0);
                lst.Clear();
                for (int j = 0; j < arr_Selected_Folders_Updated.Count; j++)
                {
                    try
                    {
                        string mboxName = arr_Selected_Folders_Updated[j];


                        // .dat and .msf files are skipped.
                        if (mboxName.ToLower().EndsWith(".dat") || mboxName.ToLower().EndsWith(".msf"))
                        {
                            continue;
                        }
                        string onlyFileName = Path.GetFileName(mboxName);

                        showFileName("Processing..." + onlyFileName);

                        // Reusing an existing subfolder merges sources that share a file name into
                        // one folder.
                        FolderInfo folder = pst.RootFolder.GetSubFolder(onlyFileName);
                        if (folder == null)
                        {
                            info_SingleMBox = pst.RootFolder.AddSubFolder(onlyFileName);
                        }
                        else
                        {
                            info_SingleMBox = folder;
                        }
                        CreateSingleMBox(mboxName, info_SingleMBox);
                    }
                    catch(Exception ex)
                    {
                        try
                        {
                            File.AppendAllText(logFile, Environment.NewLine + ex.ToString());
                        }
                        catch
                        {
                        }
                    }
                }
                // Completion is signalled before the PST is disposed, so the button is re-enabled
                // while the file is still being closed.
                showCount(-1);
                pst.Dispose();
                showFileName(string.Empty);
                MessageBox.Show(Program.MESS);
            }
            catch(Exception ex)
            {
                try
                {
                    File.AppendAllText(logFile, Environment.NewLine + ex.ToString());
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Worker for single-PST mode when sources keep a folder tree, either Thunderbird or folder
        /// type. It recreates each source's relative path as nested PST folders and fills the
        /// deepest one. Program.TypePST chooses between creating a new PST and opening an existing
        /// one for writing.
        /// </summary>
        private void Create_New_Existing_PST_Folder()
        {
            try
            {
                PersonalStorage pst = null;
                if (Program.TypePST == "new")
                {
                    pst = Aspose.Email.Storage.Pst.PersonalStorage.Create(OutputLocation, FileFormatVersion.Unicode);
                }
                else
                {
                    pst = Aspose.Email.Storage.Pst.PersonalStorage.FromFile(OutputLocation, true);
                }
                showCount(0);
                lst.Clear();
                for (int j = 0; j < arr_Selected_Folders_Updated.Count; j++)
                {
                    try
                    {
                        string mboxName = arr_Selected_Folders_Updated[j];
                        if (mboxName.ToLower().EndsWith(".dat") || mboxName.ToLower().EndsWith(".msf"))
                        {
                            continue;
                        }
                        string onlyFileName = Path.GetFileName(mboxName);
                        showFileName("Processing..." + onlyFileName);
                        // This prefix removal is case-sensitive and includes the trailing
                        // separator. For example, FolderPATH "C:\\Mail" and source
                        // "C:\\Mail\\Work\\Inbox" give "Work\\Inbox".
                        string s = mboxName.Trim().Replace(Program.FolderPATH + "\\", string.Empty);
                        if (s.ToLower().EndsWith(".eml") || s.ToLower().EndsWith(".emlx"))
                        {
                            // An .eml/.emlx file goes into the folder for its directory, so
                            // "Work\\a.eml" is placed in Work.
                            s = Path.GetDirectoryName(s);
                        }
                        string[] directories = s.Split('\\');
                        FolderInfo subFolder = null;
                        FolderInfo folder = pst.RootFolder;
                        // Walks the path from the root, reusing a folder where it exists and
                        // adding it otherwise, so "Work\\Inbox" ends at the Inbox subfolder of
                        // Work.
                        for (int i = 0; i < directories.Length; i++)
                        {
                            if (subFolder == null)
                            {
                                subFolder = folder;
                            }
                            FolderInfo existing = subFolder.GetSubFolder(directories[i]);
                            subFolder = existing != null ? existing : subFolder.AddSubFolder(directories[i]);
                        }
                        CreateSingleMBox(mboxName, subFolder);
                    }
                    catch(Exception ex)
                    {
                        try
                        {
                            File.AppendAllText(logFile, Environment.NewLine + ex.ToString());
                        }
                        catch
                        {
                        }
                    }
                }
                showCount(-1);
                pst.Dispose();
                showFileName(string.Empty);
                MessageBox.Show(Program.MESS);
            }
            catch(Exception ex)
            {
                try
                {
                    File.AppendAllText(logFile, Environment.NewLine + ex.ToString());
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Validates the output, creates this run's log, records the options in Program's static
        /// fields and starts the matching worker on thread1. Nothing here waits for the worker.
        /// </summary>
        private void btnConvertNow_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (OutputLocation.Trim() == string.Empty)
                {
                    MessageBox.Show("Please select output location.");
                    return;
                }
                if (rdSingle.Checked == true)
                {
                    // Single mode requires a .pst file path; every other mode requires a location
                    // that does not end in .pst.
                    if (!OutputLocation.ToLower().EndsWith(".pst"))
                    {
                        MessageBox.Show("Please select correct output file.");
                        return;
                    }
                }
                else
                {
                    if (OutputLocation.ToLower().EndsWith(".pst"))
                    {
                        MessageBox.Show("Please select correct output location.");
                        return;
                    }
                }
                // Read in every mode, but returnHTML is the only place that uses it.
                Program.IsSaveAttachments = chkAttachment.Checked;
                // The log is named "LogFile" plus three GUID characters and ".txt", placed in the
                // log directory.
                logFile = OutputLocationLogs + "\\LogFile" + Guid.NewGuid().ToString().Substring(0, 3) + ".txt";
                // Collapses the doubled separator that appears when the log directory is a drive
                // root such as "C:\\".
                logFile = logFile.Replace("\\\\", "\\");
                try
                {
                    File.WriteAllText(logFile, "Start Logging...");
                }
                catch
                {
                }
                totalMess = 0;
                if (rdSingle.Checked == true)
                {
                    // TypePST is set here only for single mode; in other modes it keeps whatever
                    // value it already had.
                    Program.TypePST = "new";
                }
                if (rdEML.Checked == true)
                {
                    Program.OutputType = "eml";
                }
                else if (rdEMLx.Checked == true)
                {
                    Program.OutputType = "emlx";
                }
                else if (rdMSG.Checked == true)
                {
                    Program.OutputType = "msg";
                }
                else if (rdHTML.Checked == true)
                {
                    Program.OutputType = "html";
                }
                // The radio buttons are mutually exclusive, so exactly one of these branches
                // starts a thread.
                if (rdEML.Checked == true || rdEMLx.Checked == true || rdMSG.Checked == true || rdHTML.Checked == true)
                {
                    thread1 = new System.Threading.Thread(new System.Threading.ThreadStart(ReadMBox));
                    thread1.Start();
                }
                else if (rdMultiple.Checked == true)
                {
                    thread1 = new System.Threading.Thread(new System.Threading.ThreadStart(Create_PST_New_File_For_Each_Mbox));
                    thread1.Start();
                }
                else if (rdSingle.Checked == true)
                {
                    // Thunderbird and folder-type sources both use the nested-folder worker; other
                    // sources use the flat worker.
                    if (Program.isThunderbird == true)
                    {
                        thread1 = new System.Threading.Thread(new System.Threading.ThreadStart(Create_New_Existing_PST_Folder));
                        thread1.Start();
                    }
                    else if (Program.isFolderType == false)
                    {
                        thread1 = new System.Threading.Thread(new System.Threading.ThreadStart(Create_New_Existing_PST));
                        thread1.Start();
                    }
                    else
                    {
                        thread1 = new System.Threading.Thread(new System.Threading.ThreadStart(Create_New_Existing_PST_Folder));
                        thread1.Start();
                    }
                }
            }
            catch(Exception ex)
            {
                try
                {
                    File.AppendAllText(logFile, Environment.NewLine + ex.ToString());
                }
                catch
                {
                }
            }
        }

        private void ConvertForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Aborts any running conversion when the form closes. The exception raised when no
                // thread was ever started is swallowed.
                thread1.Abort();
            }
            catch
            {
            }
        }

        private void ConvertForm_Load(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Creates or overwrites fileName with the HTML that returnHTML builds; any failure is
        /// swallowed.
        /// </summary>
        private void SaveHTML(string AttFolder, MailMessage mailMessage, string fileName)
        {
            try
            {
                FileStream fs = new FileStream(fileName, FileMode.Create);
                StreamWriter wr = new StreamWriter(fs);
                string html = returnHTML(mailMessage, AttFolder);
                wr.WriteLine(html);
                wr.Close();
                fs.Close();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Removes every character that is invalid in a file name or path, for example "Re: a/b?"
        /// becomes "Re ab". The empty string is returned only if an exception occurs.
        /// </summary>
        private string returnValidFileName(string filename)
        {
            try
            {
                string invalidChars = new string(Path.GetInvalidFileNameChars())
                                + new string(Path.GetInvalidPathChars());
                char[] chars = invalidChars.ToCharArray();
                for (int i = 0; i < chars.Length; i++)
                {
                    filename = filename.Replace(chars[i].ToString(), "");
                }
                return filename;
            }
            catch
            {
            }
            return string.Empty;
        }
        /// <summary>
        /// Convert.ToString turns a null value into an empty string before encoding, so header
        /// fields that are missing render as blank.
        /// </summary>
        private static string HtmlText(object value)
        {
            return System.Net.WebUtility.HtmlEncode(Convert.ToString(value));
        }
        /// <summary>
        /// Builds one HTML page: encoded Subject, From, Date, To and CC lines, then an optional
        /// list of saved attachments, a rule, and the body. Failures in each section are logged and
        /// the page built so far is still returned.
        /// </summary>
        private string returnHTML(MailMessage mailMessage,string AttFolder)
        {
            try
            {
                StringBuilder HTMLBuilder = new StringBuilder();
                HTMLBuilder.AppendLine("<!DOCTYPE html><html lang=\"en\"><head><html><head>");
                HTMLBuilder.AppendLine("</head><body><span style='line-height:150%;font-size:16px;font-weight:bold;font-family:verdana;margin-bottom:10px'>Subject:  </span><span style='line-height:150%;font-size:18px;font-weight:300;font-family:verdana;margin-bottom:10px'>" + HtmlText(mailMessage.Subject) + "</span><br />");
                HTMLBuilder.AppendLine("<span style='line-height:150%;font-size:16px;font-weight:bold;font-family:verdana;margin-bottom:10px'>From:  </span><span style='line-height:150%;font-size:18px;font-weight:300;font-family:verdana;margin-bottom:10px'>" + HtmlText(mailMessage.From) + "</span><br />");
                HTMLBuilder.AppendLine("<span style='line-height:150%;font-size:16px;font-weight:bold;font-family:verdana;margin-bottom:10px'>Date:  </span><span style='line-height:150%;font-size:18px;font-weight:300;font-family:verdana;margin-bottom:10px'>" + HtmlText(mailMessage.Date) + "</span><br />");
                HTMLBuilder.AppendLine("<span style='line-height:150%;font-size:16px;font-weight:bold;font-family:verdana;margin-bottom:10px'>To:  </span><span style='line-height:150%;font-size:18px;font-weight:300;font-family:verdana;margin-bottom:10px'>" + HtmlText(mailMessage.To) + "</span><br />");
                HTMLBuilder.AppendLine("<span style='line-height:150%;font-size:16px;font-weight:bold;font-family:verdana;margin-bottom:10px'>CC:  </span><span style='line-height:150%;font-size:18px;font-weight:300;font-family:verdana;margin-bottom:10px'>" + HtmlText(mailMessage.CC) + "</span><br /><br />");

                if (Program.IsSaveAttachments)
                {
                    try
                    {
                        if (mailMessage.Attachments.Count > 0)
                        {
                            HTMLBuilder.Append("<span style='line-height:150%;font-size:16px;font-weight:bold;font-family:verdana;margin-bottom:10px'>Attachments:  </span>");
                        }
                        foreach (Aspose.Email.Attachment attachment in mailMessage.Attachments)
                        {
                            // Attachments whose names become empty after cleaning are neither
                            // listed nor saved.
                            string fileName = returnValidFileName(attachment.Name);
                            if (fileName.Trim() == string.Empty)
                            {
                                continue;
                            }
                            string fLocation = AttFolder + "\\" + fileName;
                            // Finds a free name by numbering: if "a.pdf" already exists in the
                            // folder, it tries "a_1.pdf", then "a_2.pdf", and so on.
                            for (int i = 1; ;)
                            {
                                if (File.Exists(fLocation) == false)
                                {
                                    break;
                                }
                                fileName = returnValidFileName(Path.GetFileNameWithoutExtension(attachment.Name)) + "_" + i + Path.GetExtension(attachment.Name);
                                fLocation = AttFolder + "\\" + fileName;
                                i = i + 1;
                            }
                            try
                            {
                                // Only the encoded file name is written into the page, followed by
                                // a blank line.
                                HTMLBuilder.Append(HtmlText(fileName));
                            }
                            catch (Exception ex)
                            {
                                File.AppendAllText(logFile, ex.ToString());
                            }
                            try
                            {
                                attachment.Save(fLocation);
                            }
                            catch (Exception)
                            {

                            }
                            HTMLBuilder.AppendLine("<br /><br />");
                        }
                    }
                    catch (Exception ex)
                    {
                        File.AppendAllText(logFile, ex.ToString());
                    }
                }
                try
                {
                    HTMLBuilder.AppendLine("<hr />");
                    string body = string.Empty;
                    try
                    {
                        // The HTML body is inserted as is; the fallbacks, first HtmlBodyText and
                        // then the plain Body, are encoded. Any exception in this chain is logged
                        // and leaves body at whatever was assigned last.
                        body = mailMessage.HtmlBody;
                        if (body.Trim() == string.Empty)
                        {
                            body = HtmlText(mailMessage.HtmlBodyText);
                        }
                        if (body.Trim() == string.Empty)
                        {
                            body = HtmlText(mailMessage.Body);
                        }
                    }
                    catch (Exception ex)
                    {
                        File.AppendAllText(logFile, ex.ToString());
                    }
                    HTMLBuilder.Append(body);
                    HTMLBuilder.Append("</body></html>");
                }
                catch (Exception ex)
                {
                    File.AppendAllText(logFile, ex.ToString());
                }
                return HTMLBuilder.ToString();
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Shared by the single, multiple, EML, EMLX and MSG radio buttons. It disables the
        /// attachment checkbox without clearing its checked state.
        /// </summary>
        private void rdMSG_Click(object sender, EventArgs e)
        {
            chkAttachment.Enabled = false;
        }

        /// <summary>
        /// Only HTML output can save attachments, so the checkbox is enabled just for this choice.
        /// </summary>
        private void rdHTML_Click(object sender, EventArgs e)
        {
            chkAttachment.Enabled = true;
        }
    }
}
