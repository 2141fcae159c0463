/*
 * Lets the user choose which accounts and whether the source are displayed, using checkboxes built
 * from the logic control's AccountDisplay map. The constructor fetches that map and fills listBox1
 * with one checkbox per key; button1 reads the checkboxes back by position, updates the map and
 * passes it to SetAccountDisplay; button2 closes without saving.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using seltaRenInterface.Logic;
using Logic;

namespace UI_Filter
{
    /// <summary>
    /// Interaction logic for filter.xaml
    /// </summary>
    public partial class Filter : Window
    {
        public static ILogicControl MyLogicControl { get; set; }
        /// <summary>
        /// Label shown in place of the "default" key; on save, any checkbox with this label maps
        /// back to "default".
        /// </summary>
        public static string localAccountDisplay = "my account";
        public static Dictionary<string, bool> accountdisplay { get; set; }
        public Filter()
        {
            InitializeComponent();
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            accountdisplay = new Dictionary<string, bool>();
            MyLogicControl = LogicControlFactory.GetLogicControl();

            // Replaces the empty dictionary created above; a null result leaves the list empty.
            accountdisplay = MyLogicControl.AccountDisplay;
            Filter_INIT_UI();
        }
        private void Filter_INIT_UI()
        {
            resourceCheckbox.IsChecked = LogicControlFactory.GetLogicControl().IsSourceDisplay;
            if (accountdisplay == null)
                return;
            foreach (var name in accountdisplay.Keys)
            {
                CheckBox cb = new CheckBox();
                if (name == "default") 
                    cb.Content =  Filter.localAccountDisplay;
                else
                    cb.Content = name;
                   
                if (accountdisplay[name])
                    cb.IsChecked = true;
                else
                    cb.IsChecked = false;
                this.listBox1.Items.Add(cb);
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Item i matches the i-th key because the checkboxes were added in key order.
            for (int i = 0; i < accountdisplay.Count; i++)
            {
                CheckBox cb = (CheckBox)listBox1.Items[i];
                string name = (string)cb.Content == localAccountDisplay ? "default" : (string)cb.Content; 
                // Labels with no matching key are skipped rather than added.
                if (accountdisplay.ContainsKey(name))
                    accountdisplay[name] = cb.IsChecked.Value;
            }

           Close();
            MyLogicControl.SetAccountDisplay(accountdisplay, resourceCheckbox.IsChecked.Value);
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            // Closes without writing any changes.
            Close();
        }
    }
}
