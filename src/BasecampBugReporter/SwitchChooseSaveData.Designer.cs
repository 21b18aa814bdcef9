namespace Valvanix.BasecampBugReporter {
    partial class SwitchChooseSaveData {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            comboBoxSelectUserAccount = new System.Windows.Forms.ComboBox();
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            comboBoxShowSaves = new System.Windows.Forms.ComboBox();
            button1 = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // comboBoxSelectUserAccount
            // 
            comboBoxSelectUserAccount.DropDownStyle = System.Windows.Forms.ComboBoxStyle.Simple;
            comboBoxSelectUserAccount.FormattingEnabled = true;
            comboBoxSelectUserAccount.Location = new System.Drawing.Point(12, 29);
            comboBoxSelectUserAccount.Name = "comboBoxSelectUserAccount";
            comboBoxSelectUserAccount.Size = new System.Drawing.Size(470, 150);
            comboBoxSelectUserAccount.TabIndex = 0;
            comboBoxSelectUserAccount.SelectedIndexChanged += comboBoxSelectUserAccount_SelectedIndexChanged;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(12, 13);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(280, 13);
            label1.TabIndex = 1;
            label1.Text = "Choose the save data account to go along with this report";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(12, 195);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(281, 13);
            label2.TabIndex = 2;
            label2.Text = "Detected the following save files for the selected account:";
            // 
            // comboBoxShowSaves
            // 
            comboBoxShowSaves.DropDownStyle = System.Windows.Forms.ComboBoxStyle.Simple;
            comboBoxShowSaves.Enabled = false;
            comboBoxShowSaves.FormattingEnabled = true;
            comboBoxShowSaves.Location = new System.Drawing.Point(12, 211);
            comboBoxShowSaves.Name = "comboBoxShowSaves";
            comboBoxShowSaves.Size = new System.Drawing.Size(470, 150);
            comboBoxShowSaves.TabIndex = 3;
            // 
            // button1
            // 
            button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            button1.Location = new System.Drawing.Point(12, 367);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(470, 55);
            button1.TabIndex = 4;
            button1.Text = "Confirm";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // SwitchChooseSaveData
            // 
            AcceptButton = button1;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(504, 436);
            Controls.Add(button1);
            Controls.Add(comboBoxShowSaves);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(comboBoxSelectUserAccount);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            Name = "SwitchChooseSaveData";
            Text = "SwitchChooseSaveData";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ComboBox comboBoxSelectUserAccount;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox comboBoxShowSaves;
        private System.Windows.Forms.Button button1;
    }
}
