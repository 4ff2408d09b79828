namespace Alleza.Net.VideoCapture
{
    partial class VideoCap
    {
        /// <summary> 
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region 元件設計工具產生的程式碼

        /// <summary> 
        /// 設計工具支援所需的方法 - 不要使用程式碼編輯器修改此方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.PopupDialog1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // PopupDialog1
            // 
            this.PopupDialog1.Enabled = true;
            // 
            // VideoCap
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.Name = "VideoCap";
            this.Size = new System.Drawing.Size(425, 394);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Timer PopupDialog1;
    }
}
