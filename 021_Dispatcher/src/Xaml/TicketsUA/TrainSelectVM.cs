/*
 * View model for the train selection page. It reads the train list once from a JSON variable and
 * shows a six-item window of it that the scroll methods move by one. Choosing a train writes its
 * name to UserVariables and sets HasSelectedTrain.
 */
using System.Collections.Generic;
using System.Linq;
using Garvifen.BusinessObjects.Tickets.UZ;
using Dispatcher.Controls;
using Newtonsoft.Json;

namespace Dispatcher.Xaml.TicketsUA
{
    class TrainSelectVM : PageVM
    {
        private Train[] trains;
        public Train[] Trains
        {
            get
            {
                // Deserialized only on first access and then cached for the life of this view
                // model.
                if (trains == null)
                {
                    var trainsJson = Variables.ValueFor<string>("trains_list_json");
                    trains = JsonConvert.DeserializeObject<Train[]>(trainsJson);
                }

                return trains;
            }
        }

        private Train selectedTrain;
        public Train SelectedTrain
        {
            get => selectedTrain;
            set
            {
                // Written on every set, even when the same train is chosen again; the change
                // notification below fires only for a new train.
                UserVariables["train_number"] = value.Name;
                if (selectedTrain != value)
                {
                    selectedTrain = value;
                    // Once set true it is not reset anywhere here.
                    HasSelectedTrain = true;
                    NotifyPropertyChanged("SelectedTrain");
                }
            }    
        }

        private bool hasSelectedTrain;
        public bool HasSelectedTrain
        {
            get => hasSelectedTrain;
            set
            {
                if (hasSelectedTrain != value)
                {
                    hasSelectedTrain = value;
                    NotifyPropertyChanged("HasSelectedTrain");
                }
            }
        }

        /// <summary>
        /// With 10 trains and offset 4 this yields trains 4 to 9.
        /// </summary>
        public IEnumerable<Train> CurrentItems => Trains.Skip(ItemOffset).Take(VisibleItemCount);

        private const int VisibleItemCount = 6;
        private int itemOffset;
        private int ItemOffset
        {
            get => itemOffset;
            set
            {
                // Each change re-raises the window and both scroll flags, because all three are
                // computed from the offset.
                itemOffset = value;
                NotifyPropertyChanged("CurrentItems");
                NotifyPropertyChanged("CanScrollDown");
                NotifyPropertyChanged("CanScrollUp");
            }
        }

        /// <summary>
        /// With 10 trains and offset 4, 4 + 6 &lt; 10 is false, so no further scroll down.
        /// </summary>
        public bool CanScrollDown => itemOffset + VisibleItemCount < Trains.Length;
        public bool CanScrollUp => itemOffset > 0;

        /// <summary>
        /// Moves the window by one train; the CanScrollUp and CanScrollDown properties tell when a
        /// move is allowed.
        /// </summary>
        public void ScrollUp()
        {
            ItemOffset--;
        }

        public void ScrollDown()
        {
            ItemOffset++;
        }    
    }
}
