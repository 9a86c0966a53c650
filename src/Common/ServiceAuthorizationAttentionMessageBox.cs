/*
 * Confirmation box that shows a message line and a question above a command bar and reports which
 * button was pressed. The caller supplies the texts, the button style and the title through
 * SetUserData. BuildLayout resets the first element of Result to None, and a click stores the
 * outcome there before closing the box. Result is used as an object array whose first slot carries
 * the answer.
 */
namespace ATV32SystemServices.Common
{
    //Mscorlib
    //System Dlls
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using GUILibraryInterfaces.DialogBox;

    /// <summary>
    /// Confirmation Message box to be prompted while performing a service.
    /// </summary>
    public class ServiceAuthorizationAttentionMessageBox : PSDialogBoxGeneric
    {
        private System.ComponentModel.IContainer components;
        protected GUILibraryInterfaces.DialogBox.CommandBar commandBar;
        private System.Windows.Forms.Label question;
        private System.Windows.Forms.Label confirmationLabel;
        private System.Windows.Forms.PictureBox resultPictureBox;

        #region Constructor

        /// <summary>
        /// Creates an instance of the Confirmation Message box
        /// </summary>
        public ServiceAuthorizationAttentionMessageBox()
        {
            // The handler can be attached only after InitializeComponent, because commandBar is
            // created there.
            this.InitializeComponent();
            /**************************************************
             * Event Registration for Button Click Events
             */
            this.commandBar.ButtonClickedEvent += new CommandBar.CommandBarActionHandler(this.OnButtonClicked);
        }
        #endregion

        #region Override Methods

        /// <summary>
        /// Defines the layout of the DialogBox
        /// </summary>
        /// <param name="context"></param>
        public override void BuildLayout(string context)
        {
            // Resets the stored answer to None each time the layout is built, so no earlier click
            // is reported.
            base.BuildLayout(context);
            ((object[])this.Result)[0] = DialogBoxResult.None;
        }

        /// <summary>
        /// User Data to be displayed onto the Confirmation Message box
        /// </summary>
        /// <param name="userData"></param>
        public override void SetUserData(params object[] userData)
        {
            // Expects userData as an IList<string> with at least two entries, then a
            // DialogBoxStyle, then a title; the first string fills the confirmation label and the
            // second the question. A missing or shorter list throws.
            base.SetUserData(userData);
            IList<string> messageString = userData[0] as IList<string>;
            // The setter forwards the style to the command bar, which decides which buttons
            // appear.
            DialogBoxStyle = (DialogBoxStyle) userData[1];
            this.Title = userData[2].ToString();
            this.confirmationLabel.Text = messageString[0];
            this.question.Text = messageString[1];
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or Sets the Command Bar DialogBox Style defined for this 
        /// object
        /// </summary>
        /// <value>Dialog Box Style of the Command Bar</value>
        [Description("Predefined DialogResult Box")]
        public DialogBoxStyle DialogBoxStyle
        {
            get { return this.commandBar.DialogBoxStyle; }
            set { this.commandBar.DialogBoxStyle = value; }
        }
        #endregion

        #region Button Click Methods

        /// <summary>
        /// Raises the 'ButtonClickedEvent'.
        /// Invoked when the user has clicked the commandBar
        /// </summary>
        /// <param name="sender">Command bar</param>
        /// <param name="result">Dialog result as integer</param>
        protected void OnButtonClicked(object sender, int result)
        {
            ((object[])this.Result)[0] = result;
            // The raw integer is stored first; only a value of 1 is replaced by
            // DialogBoxResult.Ok, so other buttons leave their integer code in Result.
            if (result == 1)
            {
                this.ValidateDialog(DialogBoxResult.Ok);
            }
            this.CloseDialogBox();
        }

        protected void ValidateDialog(DialogBoxResult result)
        {
            ((object[])this.Result)[0] = result;
        }
        #endregion

        /// <summary>
        /// Disposes the designer components only on explicit disposal, then lets the base class
        /// release the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServiceAuthorizationAttentionMessageBox));
            this.question = new System.Windows.Forms.Label();
            this.confirmationLabel = new System.Windows.Forms.Label();
            this.resultPictureBox = new System.Windows.Forms.PictureBox();
            this.commandBar = new GUILibraryInterfaces.DialogBox.CommandBar();
            ((System.ComponentModel.ISupportInitialize)(this.resultPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // question
            // 
            resources.ApplyResources(this.question, "question");
            this.question.Name = "question";
            // 
            // confirmationLabel
            // 
            resources.ApplyResources(this.confirmationLabel, "confirmationLabel");
            this.confirmationLabel.Name = "confirmationLabel";
            // 
            // resultPictureBox
            // 
            this.resultPictureBox.BackColor = System.Drawing.Color.Transparent;
            this.resultPictureBox.ErrorImage = null;
            this.resultPictureBox.Image = global::ATV32SystemServices.Properties.Resources.info;
            resources.ApplyResources(this.resultPictureBox, "resultPictureBox");
            this.resultPictureBox.InitialImage = null;
            this.resultPictureBox.Name = "resultPictureBox";
            this.resultPictureBox.TabStop = false;
            // 
            // commandBar
            // 
            this.commandBar.BackColor = System.Drawing.SystemColors.Control;
            this.commandBar.DialogBoxStyle = GUILibraryInterfaces.DialogBox.DialogBoxStyle.Ok;
            resources.ApplyResources(this.commandBar, "commandBar");
            this.commandBar.Name = "commandBar";
            // 
            // ServiceAuthorizationAttentionMessageBox
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.resultPictureBox);
            this.Controls.Add(this.confirmationLabel);
            this.Controls.Add(this.question);
            this.Controls.Add(this.commandBar);
            this.Name = "ServiceAuthorizationAttentionMessageBox";
            this.PSBackColor.AttributeName = "";
            this.PSBackColor.AttributeType = "";
            this.PSBackColor.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.None;
            this.PSVisible.AttributeName = "";
            this.PSVisible.AttributeType = "";
            this.PSVisible.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.None;
            this.PSWidgetIdentifer.AttributeName = "";
            this.PSWidgetIdentifer.AttributeType = "";
            this.PSWidgetIdentifer.Operation = GUILibraryInterfaces.Common.PropertyModel.OperationValue.None;
            this.Title = "Command Mode";
            ((System.ComponentModel.ISupportInitialize)(this.resultPictureBox)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
