/*
 * Keeps an observable list of tag view models, one for each key in the logic control's TagMapping
 * except ID 0. The constructor gets the logic control from LogicControlFactory and fills the list,
 * and RedrawTagList clears and refills it from the same mapping. AddTag and RemoveTag change only
 * this list, not the mapping, and both ignore the ID-0 tag.
 */
using seltaRenInterface.Logic;
using Logic;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace UI_CustomTag
{
    class TagListViewModel : INotifyPropertyChanged
    {
        //fields
        static ILogicControl MyLogicControl;
        ObservableCollection<TagViewModel> tagList;

        public void RedrawTagList()
        {
            // Clearing first keeps entries for removed tags from staying after a refill.
            this.tagList.Clear();
            foreach (int key in MyLogicControl.TagMapping.Keys)
            {
                TagViewModel model = new TagViewModel(key);
                // Mapping keys 0, 3 and 5 give list entries for 3 and 5 only.
                if (!model.IsDefault)
                    this.tagList.Add(new TagViewModel(key));
            }
        }
        public TagListViewModel()
        {
            MyLogicControl = LogicControlFactory.GetLogicControl();
            this.tagList = new ObservableCollection<TagViewModel>();
            foreach (int key in MyLogicControl.TagMapping.Keys)
            {
                TagViewModel model = new TagViewModel(key);
                if(!model.IsDefault)
                    this.tagList.Add(new TagViewModel(key));
            }

        }

        //properties
        public ObservableCollection<TagViewModel> TagList { get { return tagList; } }


        public void RemoveTag(TagViewModel model)
        {
            if (model.IsDefault)
                return;
            // TagViewModel does not override Equals, so this matches the same instance, not any
            // instance with an equal ID.
            tagList.Remove(model);
        }
        public void AddTag(TagViewModel model)
        {
            if (model.IsDefault)
                return;
            // Adds only when no listed tag has the same ID, so adding ID 3 twice leaves one entry.
            if (tagList.All(x => !(x.ID == model.ID)) == true)
                tagList.Add(model);
        }

        //event handler
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string property)
        {
            // With no subscribers there is nothing to notify.
            if (this.PropertyChanged == null)
            {
                return;
            }
            this.PropertyChanged(this, new PropertyChangedEventArgs(property));
        }


    }
}
