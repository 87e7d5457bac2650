namespace DalteVik.Console
{
    partial class FormSchedule
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSchedule));
            this.radioButtonNotScheduled = new System.Windows.Forms.RadioButton();
            this.radioButtonRunOnStartup = new System.Windows.Forms.RadioButton();
            this.radioButtonRunEvery = new System.Windows.Forms.RadioButton();
            this.buttonOk = new System.Windows.Forms.Button();
            this.listBoxRunEveryInterval = new System.Windows.Forms.ListBox();
            this.numericUpDownRunEveryValue = new System.Windows.Forms.NumericUpDown();
            this.dateTimePickerStartTime = new System.Windows.Forms.DateTimePicker();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.radioButtonRunOnce = new System.Windows.Forms.RadioButton();
            this.radioButtonRunAfterReboot = new System.Windows.Forms.RadioButton();
            this.labelStartTime = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRunEveryValue)).BeginInit();
            this.SuspendLayout();
            // 
            // radioButtonNotScheduled
            // 
            this.radioButtonNotScheduled.AutoSize = true;
            this.radioButtonNotScheduled.Location = new System.Drawing.Point(149, 12);
            this.radioButtonNotScheduled.Name = "radioButtonNotScheduled";
            this.radioButtonNotScheduled.Size = new System.Drawing.Size(96, 17);
            this.radioButtonNotScheduled.TabIndex = 0;
            this.radioButtonNotScheduled.TabStop = true;
            this.radioButtonNotScheduled.Text = "Not Scheduled";
            this.radioButtonNotScheduled.UseVisualStyleBackColor = true;
            // 
            // radioButtonRunOnStartup
            // 
            this.radioButtonRunOnStartup.AutoSize = true;
            this.radioButtonRunOnStartup.Location = new System.Drawing.Point(149, 35);
            this.radioButtonRunOnStartup.Name = "radioButtonRunOnStartup";
            this.radioButtonRunOnStartup.Size = new System.Drawing.Size(99, 17);
            this.radioButtonRunOnStartup.TabIndex = 1;
            this.radioButtonRunOnStartup.TabStop = true;
            this.radioButtonRunOnStartup.Text = "Run On Startup";
            this.radioButtonRunOnStartup.UseVisualStyleBackColor = true;
            // 
            // radioButtonRunEvery
            // 
            this.radioButtonRunEvery.AutoSize = true;
            this.radioButtonRunEvery.Location = new System.Drawing.Point(149, 58);
            this.radioButtonRunEvery.Name = "radioButtonRunEvery";
            this.radioButtonRunEvery.Size = new System.Drawing.Size(78, 17);
            this.radioButtonRunEvery.TabIndex = 2;
            this.radioButtonRunEvery.TabStop = true;
            this.radioButtonRunEvery.Text = "Run Every:";
            this.radioButtonRunEvery.UseVisualStyleBackColor = true;
            // 
            // buttonOk
            // 
            this.buttonOk.Location = new System.Drawing.Point(169, 333);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(75, 23);
            this.buttonOk.TabIndex = 7;
            this.buttonOk.Text = "OK";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // listBoxRunEveryInterval
            // 
            this.listBoxRunEveryInterval.BackColor = System.Drawing.SystemColors.Window;
            this.listBoxRunEveryInterval.FormattingEnabled = true;
            this.listBoxRunEveryInterval.Items.AddRange(new object[] {
            "Seconds",
            "Minutes",
            "Hours",
            "Days",
            "Weeks"});
            this.listBoxRunEveryInterval.Location = new System.Drawing.Point(286, 58);
            this.listBoxRunEveryInterval.Name = "listBoxRunEveryInterval";
            this.listBoxRunEveryInterval.Size = new System.Drawing.Size(59, 69);
            this.listBoxRunEveryInterval.TabIndex = 4;
            // 
            // numericUpDownRunEveryValue
            // 
            this.numericUpDownRunEveryValue.Location = new System.Drawing.Point(233, 58);
            this.numericUpDownRunEveryValue.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.numericUpDownRunEveryValue.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownRunEveryValue.Name = "numericUpDownRunEveryValue";
            this.numericUpDownRunEveryValue.Size = new System.Drawing.Size(47, 20);
            this.numericUpDownRunEveryValue.TabIndex = 3;
            this.numericUpDownRunEveryValue.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            // 
            // dateTimePickerStartTime
            // 
            this.dateTimePickerStartTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dateTimePickerStartTime.Location = new System.Drawing.Point(250, 199);
            this.dateTimePickerStartTime.Name = "dateTimePickerStartTime";
            this.dateTimePickerStartTime.ShowUpDown = true;
            this.dateTimePickerStartTime.Size = new System.Drawing.Size(95, 20);
            this.dateTimePickerStartTime.TabIndex = 6;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(250, 333);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 8;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // radioButtonRunOnce
            // 
            this.radioButtonRunOnce.AutoSize = true;
            this.radioButtonRunOnce.Location = new System.Drawing.Point(149, 133);
            this.radioButtonRunOnce.Name = "radioButtonRunOnce";
            this.radioButtonRunOnce.Size = new System.Drawing.Size(74, 17);
            this.radioButtonRunOnce.TabIndex = 9;
            this.radioButtonRunOnce.TabStop = true;
            this.radioButtonRunOnce.Text = "Run Once";
            this.radioButtonRunOnce.UseVisualStyleBackColor = true;
            // 
            // radioButtonRunAfterReboot
            // 
            this.radioButtonRunAfterReboot.AutoSize = true;
            this.radioButtonRunAfterReboot.Location = new System.Drawing.Point(149, 156);
            this.radioButtonRunAfterReboot.Name = "radioButtonRunAfterReboot";
            this.radioButtonRunAfterReboot.Size = new System.Drawing.Size(137, 17);
            this.radioButtonRunAfterReboot.TabIndex = 10;
            this.radioButtonRunAfterReboot.TabStop = true;
            this.radioButtonRunAfterReboot.Text = "Run Once After Reboot";
            this.radioButtonRunAfterReboot.UseVisualStyleBackColor = true;
            // 
            // labelStartTime
            // 
            this.labelStartTime.AutoSize = true;
            this.labelStartTime.Location = new System.Drawing.Point(149, 203);
            this.labelStartTime.Name = "labelStartTime";
            this.labelStartTime.Size = new System.Drawing.Size(55, 13);
            this.labelStartTime.TabIndex = 11;
            this.labelStartTime.Text = "Start Time";
            // 
            // FormSchedule
            // 
            this.AcceptButton = this.buttonOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(494, 368);
            this.Controls.Add(this.labelStartTime);
            this.Controls.Add(this.radioButtonRunAfterReboot);
            this.Controls.Add(this.radioButtonRunOnce);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.dateTimePickerStartTime);
            this.Controls.Add(this.numericUpDownRunEveryValue);
            this.Controls.Add(this.listBoxRunEveryInterval);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.radioButtonRunEvery);
            this.Controls.Add(this.radioButtonRunOnStartup);
            this.Controls.Add(this.radioButtonNotScheduled);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSchedule";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Maintain Schedule";
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRunEveryValue)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.RadioButton radioButtonNotScheduled;
        private System.Windows.Forms.RadioButton radioButtonRunOnStartup;
        private System.Windows.Forms.RadioButton radioButtonRunEvery;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.ListBox listBoxRunEveryInterval;
        private System.Windows.Forms.NumericUpDown numericUpDownRunEveryValue;
        private System.Windows.Forms.DateTimePicker dateTimePickerStartTime;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.RadioButton radioButtonRunOnce;
        private System.Windows.Forms.RadioButton radioButtonRunAfterReboot;
        private System.Windows.Forms.Label labelStartTime;
    }
}
