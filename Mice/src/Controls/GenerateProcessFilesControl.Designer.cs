namespace Mice.Controls
{
    internal partial class GenerateProcessFilesControl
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
            this.SuspendLayout();
            // 
            // GenerateProcessFilesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "GenerateProcessFilesControl";
            this.Size = new System.Drawing.Size(1067, 706);
            this.ResumeLayout(false);
        }
    }
}
