using System.ComponentModel;
using System.Threading;
using System.Windows;
using seltaRenInterface.Logic;
using Logic;

namespace UI_CustomTag
{
    /// <summary>
    /// Interaction logic for UI_EditTag.xaml, the tag pool window. One instance is shared
    /// through UI_EditTagFactory, so closing it only hides it.
    /// </summary>
    public partial class UI_EditTag : Window
    {
        static ILogicControl MyLogicControl;
        private TagListViewModel tagListViewModel;

        public UI_EditTag()
        {
            InitializeComponent();
            MyLogicControl = LogicControlFactory.GetLogicControl();
            tagListViewModel = new TagListViewModel();
            this.DataContext = tagListViewModel;
            MyLogicControl.OnTagUpdate += TagUpdateHandler;
            // The counts are read when the list is built, so it is rebuilt each time the pool is shown.
            IsVisibleChanged += (sender, e) => { if (IsVisible) tagListViewModel.RedrawTagList(); };
        }

        /// <summary>
        /// The redraw is queued on this window's dispatcher, because a sync raises the event on
        /// its own thread.
        /// </summary>
        void TagUpdateHandler(object sender, TagUpdateEvent e)
        {
            Dispatcher.BeginInvoke(new ThreadStart(() =>
                {
                    tagListViewModel.RedrawTagList();
                }));
        }

        private void OnAddButtonClicked(object sender, RoutedEventArgs e)
        {
            // A blank name is ignored, as when renaming.
            if (NewTagBox.Text.Trim().Length == 0)
                return;
            int id = MyLogicControl.AddTagType(NewTagBox.Text);
            tagListViewModel.AddTag(new TagViewModel(id));
            NewTagBox.Clear();
        }

        private void OnRemoveButtonClicked(object sender, RoutedEventArgs e)
        {
            TagViewModel model = TagListView.SelectedItem as TagViewModel;
            // The default tag is not listed, so it can never be removed here.
            if (model == null)
                return;
            // Items of the removed tag fall back to the default tag in the logic layer.
            MyLogicControl.RemoveTagType(model.ID);
            tagListViewModel.RemoveTag(model);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
