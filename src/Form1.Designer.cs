namespace ASCOM.MiroTo
{
    partial class Form1
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtpositiontarget;
        private System.Windows.Forms.TextBox txtpositionmechanical;
        private System.Windows.Forms.Button button1;

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtpositiontarget = new System.Windows.Forms.TextBox();
            this.txtpositionmechanical = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Size = new System.Drawing.Size(120, 20);
            this.label1.Text = "Position";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(12, 45);
            this.label2.Size = new System.Drawing.Size(120, 20);
            this.label2.Text = "Mechanical position";
            // 
            // txtpositiontarget
            // 
            this.txtpositiontarget.Location = new System.Drawing.Point(140, 12);
            this.txtpositiontarget.Name = "txtpositiontarget";
            this.txtpositiontarget.ReadOnly = true;
            this.txtpositiontarget.Size = new System.Drawing.Size(100, 20);
            // 
            // txtpositionmechanical
            // 
            this.txtpositionmechanical.Location = new System.Drawing.Point(140, 42);
            this.txtpositionmechanical.Name = "txtpositionmechanical";
            this.txtpositionmechanical.ReadOnly = true;
            this.txtpositionmechanical.Size = new System.Drawing.Size(100, 20);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(12, 75);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(228, 25);
            this.button1.Text = "Go to zero";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // Form1
            // 
            this.ClientSize = new System.Drawing.Size(252, 112);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtpositiontarget);
            this.Controls.Add(this.txtpositionmechanical);
            this.Controls.Add(this.button1);
            this.Name = "Form1";
            this.Text = "MiroTo Rotator";
            this.Load += new System.EventHandler(this.OnLoad);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
