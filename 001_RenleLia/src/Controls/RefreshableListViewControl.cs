/*
 * Pull-to-refresh ListView with bindable colour properties. It recycles its row cells and sizes
 * each row to its content. Background and separator colour are pushed onto the ListView as they
 * change. GigsListColor and IsUpcomingList are only stored, for bindings and templates to read.
 */
using Xamarin.Forms;

namespace RenleLia.Controls
{
    /// <summary>
    /// The gigs list: a pull-to-refresh ListView whose background and separator colours can follow
    /// the app theme. GigsListColor is the colour of the list's text.
    /// </summary>
    public class RefreshableListViewControl : ListView
    {
        /// <summary>
        /// Stored only: nothing in this class reads it or changes behaviour by it.
        /// </summary>
        public static readonly BindableProperty IsUpcomingListProperty =
            BindableProperty.Create(nameof(IsUpcomingList), typeof(bool), typeof(RefreshableListViewControl), false);

        /// <summary>
        /// Copies each new value straight to BackgroundColor; a later direct set of BackgroundColor
        /// is not reflected back here.
        /// </summary>
        public static readonly BindableProperty ListBackgroundColorProperty =
            BindableProperty.Create(nameof(ListBackgroundColor), typeof(Color), typeof(RefreshableListViewControl), Color.Default,
                propertyChanged: (b, o, n) => ((ListView)b).BackgroundColor = (Color)n);

        /// <summary>
        /// No change callback, so setting it recolours nothing by itself; row templates must bind
        /// to it.
        /// </summary>
        public static readonly BindableProperty GigsListColorProperty =
            BindableProperty.Create(nameof(GigsListColor), typeof(Color), typeof(RefreshableListViewControl), Color.Default);

        /// <summary>
        /// Copies each new value straight to SeparatorColor, as ListBackgroundColor does for the
        /// background.
        /// </summary>
        public static readonly BindableProperty ListSeparatorColorProperty =
            BindableProperty.Create(nameof(ListSeparatorColor), typeof(Color), typeof(RefreshableListViewControl), Color.Default,
                propertyChanged: (b, o, n) => ((ListView)b).SeparatorColor = (Color)n);

        /// <summary>
        /// RecycleElement reuses cells while scrolling, so row content must come from bindings, not
        /// from state set once per cell. A pull only does something once the page handles
        /// Refreshing or sets RefreshCommand, and IsRefreshing must be set back to false to end the
        /// spinner.
        /// </summary>
        public RefreshableListViewControl() : base(ListViewCachingStrategy.RecycleElement)
        {
            HasUnevenRows = true;
            IsPullToRefreshEnabled = true;
        }

        public bool IsUpcomingList
        {
            get => (bool)GetValue(IsUpcomingListProperty);
            set => SetValue(IsUpcomingListProperty, value);
        }

        public Color ListBackgroundColor
        {
            get => (Color)GetValue(ListBackgroundColorProperty);
            set => SetValue(ListBackgroundColorProperty, value);
        }

        public Color GigsListColor
        {
            get => (Color)GetValue(GigsListColorProperty);
            set => SetValue(GigsListColorProperty, value);
        }

        public Color ListSeparatorColor
        {
            get => (Color)GetValue(ListSeparatorColorProperty);
            set => SetValue(ListSeparatorColorProperty, value);
        }
    }
}
