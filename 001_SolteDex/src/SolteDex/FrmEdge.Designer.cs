namespace SolteDex
{
    partial class FrmEdge
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            webBrowser = new Microsoft.Web.WebView2.WinForms.WebView2();
            panel2 = new System.Windows.Forms.Panel();
            cmdNaviga = new System.Windows.Forms.Button();
            txtUrl = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)webBrowser).BeginInit();
            panel2.SuspendLayout();
            SuspendLayout();
            // 
            // webBrowser
            // 
            webBrowser.AllowExternalDrop = true;
            webBrowser.CreationProperties = null;
            webBrowser.DefaultBackgroundColor = System.Drawing.Color.White;
            webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            webBrowser.Location = new System.Drawing.Point(0, 42);
            webBrowser.Name = "webBrowser";
            webBrowser.Size = new System.Drawing.Size(1192, 730);
            webBrowser.TabIndex = 4;
            webBrowser.ZoomFactor = 1D;
            // 
            // panel2
            // 
            panel2.Controls.Add(cmdNaviga);
            panel2.Controls.Add(txtUrl);
            panel2.Dock = System.Windows.Forms.DockStyle.Top;
            panel2.Location = new System.Drawing.Point(0, 0);
            panel2.Name = "panel2";
            panel2.Size = new System.Drawing.Size(1192, 42);
            panel2.TabIndex = 2;
            // 
            // cmdNaviga
            // 
            cmdNaviga.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            cmdNaviga.Location = new System.Drawing.Point(951, 6);
            cmdNaviga.Name = "cmdNaviga";
            cmdNaviga.Size = new System.Drawing.Size(75, 30);
            cmdNaviga.TabIndex = 1;
            cmdNaviga.Text = "Vai";
            cmdNaviga.UseVisualStyleBackColor = true;
            cmdNaviga.Click += cmdNaviga_Click;
            // 
            // txtUrl
            // 
            txtUrl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            txtUrl.Location = new System.Drawing.Point(12, 12);
            txtUrl.Name = "txtUrl";
            txtUrl.Size = new System.Drawing.Size(933, 20);
            txtUrl.TabIndex = 0;
            // 
            // FrmEdge
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1192, 772);
            Controls.Add(webBrowser);
            Controls.Add(panel2);
            Name = "FrmEdge";
            Text = "FrmEdge";
            ((System.ComponentModel.ISupportInitialize)webBrowser).EndInit();
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button cmdNaviga;
        private System.Windows.Forms.TextBox txtUrl;
        private Microsoft.Web.WebView2.WinForms.WebView2 webBrowser;
    }
}
