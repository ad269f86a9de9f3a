namespace Talmevik.MultiThreadProgressDialog
{
    partial class frmProgressDlg
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btCancel;
        private ProgressCtrl progressCtrl1;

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
            this.btCancel = new System.Windows.Forms.Button();
            this.progressCtrl1 = new ProgressCtrl();
            this.SuspendLayout();
            // 
            // btCancel
            // 
            this.btCancel.Location = new System.Drawing.Point(358, 25);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(68, 23);
            this.btCancel.TabIndex = 3;
            this.btCancel.Text = "&Cancel";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // progressCtrl1
            // 
            this.progressCtrl1.Location = new System.Drawing.Point(3, 6);
            this.progressCtrl1.Name = "progressCtrl1";
            this.progressCtrl1.Padding = new System.Windows.Forms.Padding(3);
            this.progressCtrl1.Size = new System.Drawing.Size(354, 42);
            this.progressCtrl1.TabIndex = 4;
            // 
            // frmProgressDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(428, 55);
            this.ControlBox = false;
            this.Controls.Add(this.progressCtrl1);
            this.Controls.Add(this.btCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "frmProgressDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = " Progress Dialog";
            this.Load += new System.EventHandler(this.frmProgressDlg_Load);
            this.ResumeLayout(false);
        }
    }
}
