/*
 * A dialog built on FilterDialog that adds a second label and text box beside the inherited first
 * ones, so two numeric bounds can be typed in. Input2 reads and writes the second box's text
 * directly. Captions and layout come from resources applied in InitializeComponent.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace DataLib
{
    internal class BetweenNumbersDlg : DataLib.FilterDialog
    {
        private IContainer components = null;

        private Label m_Label2;
        private TextBox textBox2;

        public BetweenNumbersDlg()
        {
            m_Label2 = new System.Windows.Forms.Label();
            textBox2 = new System.Windows.Forms.TextBox();
        }

        public override string Label1 { set {} }

        public override string Input2 
        {
            get { return textBox2.Text; }
            set { textBox2.Text = value; }
        }

        /// <summary>
        /// Only the components container is released here; the base form disposes itself and its
        /// child controls.
        /// </summary>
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
        protected override void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BetweenNumbersDlg));
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOk
            // 
            resources.ApplyResources(this.buttonOk, "buttonOk");
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.UseVisualStyleBackColor = true;
            // 
            // m_Label1
            // 
            resources.ApplyResources(this.m_Label1, "m_Label1");
            this.m_Label1.Name = "m_Label1";
            // 
            // m_Label2
            // 
            resources.ApplyResources(this.m_Label2, "m_Label2");
            this.m_Label2.Name = "m_Label2";
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            // 
            // textBox2
            // 
            resources.ApplyResources(this.textBox2, "textBox2");
            this.textBox2.Name = "textBox2";
            // 
            // BetweenNumbersDlg
            // 
            this.AcceptButton = this.buttonOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.m_Label2);
            this.Controls.Add(this.m_Label1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BetweenNumbersDlg";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
