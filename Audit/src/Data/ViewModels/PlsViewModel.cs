/*
 * Splits measurements into four per-door observable lists for binding. MeasurementAddedFromDevice
 * has the CollectionChanged signature, so it is hooked to a measurement collection. Each added
 * measurement goes to a list chosen from its location name through
 * Utility.DoorLocationToDoorReturnByte. The lists only grow: removals, replacements, moves and
 * resets in the source are ignored.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using CalvoMex.EZAnything.Data;
using CalvoMex.EZAnything.Data.Models;

namespace Audit.Data.ViewModels
{
    public class PlsViewModel
    {
        public ObservableCollection<Measurement> LeftFrontMeasurements { get; private set; }
        public ObservableCollection<Measurement> RightFrontMeasurements { get; private set; }
        public ObservableCollection<Measurement> LeftRearMeasurements { get; private set; }
        public  ObservableCollection<Measurement> RightRearMeasurements { get; private set; }

        /// <summary>
        /// All four lists are created up front, so binding to them is possible before any
        /// measurement arrives.
        /// </summary>
        public PlsViewModel()
        {
            LeftFrontMeasurements = new ObservableCollection<Measurement>();
            RightFrontMeasurements = new ObservableCollection<Measurement>();
            LeftRearMeasurements = new ObservableCollection<Measurement>();
            RightRearMeasurements = new ObservableCollection<Measurement>();
        }

        public void MeasurementAddedFromDevice(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // A single Add event can carry several items, and each is routed on its own.
                    foreach (var measurement in e.NewItems.Cast<Measurement>())
                    {
                        switch (Utility.DoorLocationToDoorReturnByte(measurement.Location.Name))
                        {
                            case DoorReturnLocation.LeftFront:
                                LeftFrontMeasurements.Add(measurement);
                                break;
                            case DoorReturnLocation.LeftRear:
                                LeftRearMeasurements.Add(measurement);
                                break;
                            case DoorReturnLocation.RightFront:
                                RightFrontMeasurements.Add(measurement);
                                break;
                            case DoorReturnLocation.RightRear:
                                RightRearMeasurements.Add(measurement);
                                break;
                            // Any result other than the four side doors throws
                            // ArgumentOutOfRangeException back to the code that raised the
                            // collection change. Measurements routed before it in the same event
                            // stay in their lists.
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    break;
                // These actions leave the lists as they are, so a measurement removed from the
                // source remains listed here.
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
