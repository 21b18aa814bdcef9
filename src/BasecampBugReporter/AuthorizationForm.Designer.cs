namespace Valvanix.BasecampBugReporter {
    partial class AuthorizationForm {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            textBoxAuthToken = new System.Windows.Forms.TextBox();
            label3 = new System.Windows.Forms.Label();
            textBoxRefreshToken = new System.Windows.Forms.TextBox();
            buttonOk = new System.Windows.Forms.Button();
            buttonCancel = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // label1
            // 
            label1.Location = new System.Drawing.Point(12, 9);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(470, 30);
            label1.TabIndex = 0;
            label1.Text = "Sign in to Basecamp in the browser, then paste the access token and refresh token that the sign-in page shows.";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(12, 45);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(76, 13);
            label2.TabIndex = 1;
            label2.Text = "Access token:";
            // 
            // textBoxAuthToken
            // 
            textBoxAuthToken.Location = new System.Drawing.Point(12, 61);
            textBoxAuthToken.Name = "textBoxAuthToken";
            textBoxAuthToken.Size = new System.Drawing.Size(470, 20);
            textBoxAuthToken.TabIndex = 2;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(12, 90);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(76, 13);
            label3.TabIndex = 3;
            label3.Text = "Refresh token:";
            // 
            // textBoxRefreshToken
            // 
            textBoxRefreshToken.Location = new System.Drawing.Point(12, 106);
            textBoxRefreshToken.Name = "textBoxRefreshToken";
            textBoxRefreshToken.Size = new System.Drawing.Size(470, 20);
            textBoxRefreshToken.TabIndex = 4;
            // 
            // buttonOk
            // 
            buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            buttonOk.Location = new System.Drawing.Point(326, 140);
            buttonOk.Name = "buttonOk";
            buttonOk.Size = new System.Drawing.Size(75, 23);
            buttonOk.TabIndex = 5;
            buttonOk.Text = "OK";
            buttonOk.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(407, 140);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(75, 23);
            buttonCancel.TabIndex = 6;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // AuthorizationForm
            // 
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(494, 175);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOk);
            Controls.Add(textBoxRefreshToken);
            Controls.Add(label3);
            Controls.Add(textBoxAuthToken);
            Controls.Add(label2);
            Controls.Add(label1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            Name = "AuthorizationForm";
            Text = "Basecamp sign-in";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBoxAuthToken;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textBoxRefreshToken;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.Button buttonCancel;
    }
}
