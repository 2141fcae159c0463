/*
 * Collects text in two boxes and lets the user save it or dismiss the window. Callers fill the
 * boxes through the two append methods after creating the window. Save writes the first box under
 * a task banner and the second under an appointment banner into one file, opens that file, then
 * closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Forms;

namespace UI_ShowSummary
{
    /// <summary>
    /// showsummary.xaml 的交互逻辑
    /// </summary>
    public partial class ShowSummary : Window
    {

        public ShowSummary()
        {
            InitializeComponent();
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            this.Topmost = true;
            
        }

        //在第一个文本框中加入显示内容
        public void AddStringToText1(string s)
        {
            // Each call adds exactly one line, so passing "a" then "b" yields "a\r\nb\r\n".
            textBox1.AppendText(s + "\r\n");           
            
        }
        //在第二个文本框中加入显示内容
        public void AddStringToText2(string s)
        {
            textBox2.AppendText(s + "\r\n");      
        }

        //保存文件，save按钮
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {

            // Stays empty when the dialog is cancelled, which later skips opening any file.
            string path = "";
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "文本文件(*.txt)|*.txt|所有文件(*.*)|*.*";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                path = dialog.FileName;   
                if(string.IsNullOrEmpty(path))
                {
                    path = "summary.txt";
                }
                // FileMode.Create replaces any existing file at the path rather than appending to
                // it.
                StreamWriter sw = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write));
                sw.WriteLine("===============================================");
                sw.WriteLine("=             Show Task Part                  =");
                sw.WriteLine("===============================================");
                sw.WriteLine(this.textBox1.Text);
                sw.WriteLine();
                sw.WriteLine("===============================================");
                sw.WriteLine("=           Show Appointment Part             =");
                sw.WriteLine("===============================================");
                sw.WriteLine(this.textBox2.Text);
                sw.Close();
            }
            // A non-empty path is only reached after a save, so the file just written is the one
            // started.
            if (!string.IsNullOrEmpty(path))
            {
                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                proc.StartInfo.FileName = path;
                proc.Start();
            }
            // The window closes whether the user saved or cancelled the dialog.
            this.Close();
        }

        private void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes without writing anything, so the collected text is discarded.
            this.Close();
        }
    }
}
