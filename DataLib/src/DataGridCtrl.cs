/*
 * Base of GridListCtrl: a user control holding one DataLib.DataGridView, m_DataGridView, docked
 * to fill it.
 */
using System.Windows.Forms;

namespace DataLib
{
    public class DataGridCtrl : UserControl
    {
        protected DataGridView m_DataGridView;

        public DataGridCtrl()
        {
            m_DataGridView = new DataGridView();
            m_DataGridView.Dock = DockStyle.Fill;
            Controls.Add(m_DataGridView);
        }
    }
}
