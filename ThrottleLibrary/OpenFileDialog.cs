using System;
using System.Windows.Forms;

namespace ThrottleConfig
{
    /// <summary>
    /// A file picker whose Filter is a comma list of patterns, such as "*.exe,*.lnk".
    /// </summary>
    public class OpenFileDialog
    {
        private System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();

        public String Filter
        {
            get { return dialog.Filter; }
            set
            {
                string patterns = value.Replace(",", ";");
                dialog.Filter = patterns + "|" + patterns;
            }
        }

        public String FileName
        {
            get { return dialog.FileName; }
            set { dialog.FileName = value; }
        }

        public DialogResult ShowDialog()
        {
            return dialog.ShowDialog();
        }
    }
}
