/*
 * Keeps an observable list of event items in step with lists pushed by EventService. The
 * constructor subscribes to the service's EventsUpdated and seeds the list with a loading
 * placeholder. Each list that reaches the handler is merged by id: changed items are replaced in
 * place, unknown ones are inserted by start date, and items missing from the list are removed.
 */
using FormsControls.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App1
{
    internal class EventItemModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public System.Collections.ObjectModel.ObservableCollection<EventDataItem> EventCollection = new System.Collections.ObjectModel.ObservableCollection<EventDataItem>();
        public EventItemModel()
        {

            // The subscription is to a static event, so this model stays attached to the service
            // for as long as the service holds the handler.
            EventService.EventsUpdated += EventService_EventsUpdatedHandler;
            var loadingitem = new EventDataItem
            {
                backgroundcolor = Color.FromHex("#222222"),
                isloading = true
            };
            // The placeholder survives a later merge only if some incoming item has the same id.
            EventCollection.Add(loadingitem); //add temporary item

        }

        /// <summary>
        /// Only awaits the service; the collection changes in the handler, not here.
        /// </summary>
        public async System.Threading.Tasks.Task LoadItems()
        {
            await EventService.LoadEvents();
        }
        
        private void EventService_EventsUpdatedHandler(List<EventDataItem> events)
        {
            //on event model change update existing, add new and remove deleted items.
            UpdateModifiedEvents(events);
            AddNewEvents(events);
            // Removal runs last so the collection ends up holding only ids present in the incoming
            // list.
            RemoveDeletedEvents(events);
        }

        private string HexConverter(System.Drawing.Color c)
        {
            // Formats the color as #RRGGBB with alpha dropped, e.g. R=255, G=0, B=16 gives
            // "#FF0010".
            return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

        void UpdateModifiedEvents(List<EventDataItem> items)
        {
            for (int i = EventCollection.Count - 1; i >= 0; i--)
            {
                var eventitem = EventCollection[i];
                for (int j = 0; j < items.Count; j++)
                {
                    var item = items[j];

                    if (eventitem.id == item.id && eventitem.modified != item.modified)
                    {
                        //Event modified, replace
                        EventCollection.RemoveAt(i);
                        // The new item keeps the old position and is not re-sorted by DateStart.
                        EventCollection.Insert(i, item);
                    }
                }
            }
        }

        void AddNewEvents(List<EventDataItem> items)
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                var item = items[i];
                if (!EventCollection.Any(d => d.id == item.id))
                {
                    for (int j = 0; j < EventCollection.Count; j++)
                    {
                        //sort new event
                        if (item.DateStart < EventCollection[j].DateStart)
                        {
                            // Goes before the first item that starts later, e.g. starts 1,5 with a
                            // new 3 gives 1,3,5.
                            EventCollection.Insert(j, item);
                            break;
                        }
                    }
                    //not added yet or reached end of list
                    if (!EventCollection.Contains(item))
                        EventCollection.Add(item);
                }
            }
        }

        void RemoveDeletedEvents(List<EventDataItem> items)
        {
            // Walks backwards so RemoveAt does not shift items still to be checked.
            for (int i = EventCollection.Count - 1; i >= 0; i--)
            {
                var item = EventCollection[i];

                if (!items.Any(d => d.id == item.id))
                {
                    EventCollection.RemoveAt(i);
                }
            }
        }
    }
}
