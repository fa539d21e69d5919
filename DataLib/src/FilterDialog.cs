/*
 * The dialog DataGridView opens for a condition filter: a label naming the condition and one text
 * box for its value, with OK and Cancel. The controls are made in the constructor, but layout and
 * captions are applied by InitializeComponent when the dialog loads, so a derived dialog can make
 * its own controls first and lay them out in its override.
 */
using System;
using System.Windows.Forms;

namespace DataLib
{
    public class FilterDialog : Form
    {
        protected Button buttonOk;
        protected Button buttonCancel;
        protected Label m_Label1;
        protected TextBox textBox1;

        public FilterDialog()
        {
            buttonOk = new Button();
            buttonCancel = new Button();
            m_Label1 = new Label();
            textBox1 = new TextBox();
        }

        public virtual string Label1 { set { m_Label1.Text = value; } }

        public string Input1 { get { return textBox1.Text; } }

        public virtual string Input2 { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            // A dialog shown again keeps the layout it already has.
            if (!Controls.Contains(buttonOk))
                InitializeComponent();
            base.OnLoad(e);
        }

        protected virtual void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilterDialog));
            this.SuspendLayout();
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            resources.ApplyResources(this.buttonOk, "buttonOk");
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOk.Name = "buttonOk";
            resources.ApplyResources(this.m_Label1, "m_Label1");
            this.m_Label1.Name = "m_Label1";
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            this.AcceptButton = this.buttonOk;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.m_Label1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FilterDialog";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
