namespace ATV32SystemServices.Common.DriveInFaultDialogBox
{
    using System;
    using System.Windows.Forms;
    using GUILibraryInterfaces.DialogBox;

    /// <summary>
    /// The question put to the user when the drive is in fault before an operation. The host shows
    /// it and returns the user's choice as a ResultDialogBox value in Result[0].
    /// </summary>
    public class DriveInFaultAskToContinueDialogBox : PSDialogBoxGeneric
    {
        public enum ResultDialogBox
        {
            Stop,
            ResetToFactorySettings,
            Continue
        }

        private System.Windows.Forms.Label question;
        private System.Windows.Forms.Button stopButton;
        private System.Windows.Forms.Button resetButton;
        private System.Windows.Forms.Button continueButton;

        /// <summary>
        /// Creates the dialog with its question and its three buttons
        /// </summary>
        public DriveInFaultAskToContinueDialogBox()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Defines the layout of the DialogBox
        /// </summary>
        /// <param name="context"></param>
        public override void BuildLayout(string context)
        {
            // A dialog closed without a button click answers Stop.
            base.BuildLayout(context);
            ((object[])this.Result)[0] = ResultDialogBox.Stop;
        }

        /// <summary>
        /// Puts the clicked button's ResultDialogBox into Result[0] and closes the dialog.
        /// </summary>
        /// <param name="sender">Button clicked</param>
        /// <param name="e">Event arguments</param>
        protected void OnButtonClicked(object sender, EventArgs e)
        {
            ((object[])this.Result)[0] = (ResultDialogBox)((Button)sender).Tag;
            this.CloseDialogBox();
        }

        private void InitializeComponent()
        {
            this.question = new System.Windows.Forms.Label();
            this.stopButton = new System.Windows.Forms.Button();
            this.resetButton = new System.Windows.Forms.Button();
            this.continueButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // question
            // 
            this.question.Location = new System.Drawing.Point(12, 12);
            this.question.Name = "question";
            this.question.Size = new System.Drawing.Size(376, 40);
            this.question.Text = "The drive is in fault. How do you want to go on?";
            // 
            // stopButton
            // 
            this.stopButton.Location = new System.Drawing.Point(12, 64);
            this.stopButton.Name = "stopButton";
            this.stopButton.Size = new System.Drawing.Size(80, 23);
            this.stopButton.Tag = ResultDialogBox.Stop;
            this.stopButton.Text = "Stop";
            this.stopButton.Click += new System.EventHandler(this.OnButtonClicked);
            // 
            // resetButton
            // 
            this.resetButton.Location = new System.Drawing.Point(104, 64);
            this.resetButton.Name = "resetButton";
            this.resetButton.Size = new System.Drawing.Size(192, 23);
            this.resetButton.Tag = ResultDialogBox.ResetToFactorySettings;
            this.resetButton.Text = "Reset to factory settings";
            this.resetButton.Click += new System.EventHandler(this.OnButtonClicked);
            // 
            // continueButton
            // 
            this.continueButton.Location = new System.Drawing.Point(308, 64);
            this.continueButton.Name = "continueButton";
            this.continueButton.Size = new System.Drawing.Size(80, 23);
            this.continueButton.Tag = ResultDialogBox.Continue;
            this.continueButton.Text = "Continue";
            this.continueButton.Click += new System.EventHandler(this.OnButtonClicked);
            // 
            // DriveInFaultAskToContinueDialogBox
            // 
            this.Controls.Add(this.question);
            this.Controls.Add(this.stopButton);
            this.Controls.Add(this.resetButton);
            this.Controls.Add(this.continueButton);
            this.Name = "DriveInFaultAskToContinueDialogBox";
            this.Size = new System.Drawing.Size(400, 100);
            this.Title = "Drive in fault";
            this.ResumeLayout(false);
        }
    }
}
