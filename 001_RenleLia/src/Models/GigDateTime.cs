/*
 * Holds a gig's date and start and end times as strings, raising PropertyChanged when they are set
 * through the PascalCase properties.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RenleLia.Models
{
    public class GigDateTime : INotifyPropertyChanged
    {
        public string gig_date_id { get; set; }
        public string date;
        /// <summary>
        /// Reads and writes the date field, so assigning date directly changes GigDate without any
        /// notification.
        /// </summary>
        public string GigDate { get { return date; } set { date = value; OnPropertyChanged(nameof(GigDate)); } }
        public string start_time { get; set; }
        /// <summary>
        /// Shares storage with start_time, as EndTime does with end_time.
        /// </summary>
        public string StartTime { get { return start_time; } set { start_time = value; OnPropertyChanged(nameof(StartTime)); } }
        public string end_time { get; set; }
        public string EndTime { get { return end_time; } set { end_time = value; OnPropertyChanged(nameof(EndTime)); } }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
