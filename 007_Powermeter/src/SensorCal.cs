/*
 * Holds one sensor calibration entry for data binding. It stores author, serial number, date,
 * support point count, filter position, selection, state, its index, and a list of wavelength
 * correction tuples. The string and bool properties compare first and raise PropertyChanged only
 * on a real change, so setting the same value twice notifies once. The ushort properties and the
 * list raise nothing. The copy constructor builds a copy whose list is separate from the source's.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;

namespace Powermeter
{
    public class SensorCal : BindableBase
    {
        #region fields
        private string author = string.Empty;
        private string serialnumber = string.Empty;
        private string date = string.Empty;

        private bool selected = false;

        private bool state = false;
        #endregion fields

        #region properties
        // This is calibration adress specific information. All shown information and fct specific properties must be listed here.
        public string Author
        {
           get
            {
                return author;
            }
            set
            {
                // String equality compares content, so assigning an equal string raises no event;
                // assigning null over an empty string does count as a change.
                if (author == value)
                {
                    return;
                }

                author = value;
                RaisePropertyChanged("Author");
            }
        }

        public string Serialnumber
        {
            get
            {
                return serialnumber;
            }
            set
            {
                if (serialnumber == value)
                {
                    return;
                }

                serialnumber = value;
                RaisePropertyChanged("Serialnumber");
            }
        }

        public string Date
        {
            get
            {
                return date;
            }
            set
            {
                if (date == value)
                {
                    return;
                }

                date = value;
                RaisePropertyChanged("Date");
            }

        }

        /// <summary>
        /// Plain auto-properties: changing them raises no PropertyChanged, so bound controls are
        /// not told.
        /// </summary>
        public ushort SupportPoints { get; set; }
        public ushort FilterPosition { get; set; } = 1;

        /// <summary>
        /// Not taken over by the copy constructor, so a copy always starts unselected.
        /// </summary>
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                if (selected == value)
                {
                    return;
                }

                selected = value;
                RaisePropertyChanged("Selected");
            }
        }

        public bool State
        {
            get
            {
                return state;
            }
            set
            {
                if (state == value)
                {
                    return;
                }

                state = value;
                RaisePropertyChanged("State");
            }
        }

        /// <summary>
        /// This equals the index of the calib adress
        /// </summary>
        public ushort Index { get; set; }
        #endregion properties

        /// <summary>
        /// Tuple list, key, value, text, unit that holds all wavelenght compensation factors
        /// </summary>
        public List<Tuple<double, double, string, string>> WavelenghtCorrFcts { get; set; }

        #region construction destruction
        /// <summary>
        /// Creates the list so callers can add entries without a null check.
        /// </summary>
        public SensorCal()
        {
            this.WavelenghtCorrFcts = new List<Tuple<double, double, string, string>>();
        }
        /// <summary>
        /// Throws NullReferenceException if calData is null. It reads the source's private fields
        /// directly, which is allowed within the same class.
        /// </summary>
        public SensorCal(SensorCal calData)
        {
            // A new list, so adding or removing entries on either object leaves the other
            // unchanged.
            this.WavelenghtCorrFcts = new List<Tuple<double, double, string, string>>();

            this.Serialnumber = calData.serialnumber;
            this.Author = calData.author;
            this.Date = calData.date;
            this.SupportPoints = calData.SupportPoints;
            this.State = calData.state;
            this.FilterPosition = calData.FilterPosition;
            this.Index = calData.Index;

            foreach (Tuple<double, double, string, string> pair in calData.WavelenghtCorrFcts)
            {
                // Each entry is rebuilt from its doubles and strings, so the copy holds no
                // references to the source's tuples.
                this.WavelenghtCorrFcts.Add(new Tuple<double, double, string, string>(pair.Item1, pair.Item2, pair.Item3, pair.Item4));
            }
        }
        #endregion construction destruction
    }
}
