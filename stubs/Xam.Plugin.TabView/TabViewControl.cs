// Stand-in for Xam.Plugin.TabView (not served here), built from Xamarin.Forms primitives: a row of
// header Buttons, one per TabItem (its HeaderText and HeaderIcon), over the selected item's Content. Tapping a
// header shows that item's Content.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Xam.Plugin.TabView
{
    public class TabItem : BindableObject
    {
        public static readonly BindableProperty HeaderTextProperty =
            BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(TabItem), null);

        public static readonly BindableProperty HeaderIconProperty =
            BindableProperty.Create(nameof(HeaderIcon), typeof(ImageSource), typeof(TabItem), null);

        /// <summary>
        /// HeaderIconSize is stored here but no header reads it, so icons keep the Button's own
        /// size, unlike Xam.Plugin.TabView, which sizes each header icon by this value.
        /// </summary>
        public static readonly BindableProperty HeaderIconSizeProperty =
            BindableProperty.Create(nameof(HeaderIconSize), typeof(double), typeof(TabItem), 32d);

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(TabItem), null);

        public string HeaderText
        {
            get => (string)GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }

        public ImageSource HeaderIcon
        {
            get => (ImageSource)GetValue(HeaderIconProperty);
            set => SetValue(HeaderIconProperty, value);
        }

        public double HeaderIconSize
        {
            get => (double)GetValue(HeaderIconSizeProperty);
            set => SetValue(HeaderIconSizeProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }
    }

    public class TabViewControl : ContentView
    {
        public static readonly BindableProperty HeaderBackgroundColorProperty =
            BindableProperty.Create(nameof(HeaderBackgroundColor), typeof(Color), typeof(TabViewControl), Color.Default,
                propertyChanged: (b, o, n) => ((TabViewControl)b).BuildHeaders());

        /// <summary>
        /// This stub stores the underline colour and thickness but never draws an underline, so the
        /// selected header looks the same as the others. Xam.Plugin.TabView instead marks the
        /// selected tab with an underline of this colour and thickness.
        /// </summary>
        public static readonly BindableProperty HeaderSelectionUnderlineColorProperty =
            BindableProperty.Create(nameof(HeaderSelectionUnderlineColor), typeof(Color), typeof(TabViewControl), Color.Default);

        public static readonly BindableProperty HeaderSelectionUnderlineThicknessProperty =
            BindableProperty.Create("HeaderSelectionUnderlineThickness", typeof(double), typeof(TabViewControl), 5d);

        public static readonly BindableProperty HeaderTabTextColorProperty =
            BindableProperty.Create(nameof(HeaderTabTextColor), typeof(Color), typeof(TabViewControl), Color.Default,
                propertyChanged: (b, o, n) => ((TabViewControl)b).BuildHeaders());

        public static readonly BindableProperty HeaderTabTextFontSizeProperty =
            BindableProperty.Create(nameof(HeaderTabTextFontSize), typeof(double), typeof(TabViewControl), 14d,
                propertyChanged: (b, o, n) => ((TabViewControl)b).BuildHeaders());

        private readonly StackLayout _headers = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
        private readonly ContentView _body = new ContentView();
        private TabItem _selected;

        public TabViewControl()
        {
            ItemSource.CollectionChanged += ItemsChanged;
            Content = new StackLayout { Spacing = 0, Children = { _headers, _body } };
        }

        public ObservableCollection<TabItem> ItemSource { get; } = new ObservableCollection<TabItem>();

        public Color HeaderBackgroundColor
        {
            get => (Color)GetValue(HeaderBackgroundColorProperty);
            set => SetValue(HeaderBackgroundColorProperty, value);
        }

        public Color HeaderSelectionUnderlineColor
        {
            get => (Color)GetValue(HeaderSelectionUnderlineColorProperty);
            set => SetValue(HeaderSelectionUnderlineColorProperty, value);
        }

        public Color HeaderTabTextColor
        {
            get => (Color)GetValue(HeaderTabTextColorProperty);
            set => SetValue(HeaderTabTextColorProperty, value);
        }

        public double HeaderTabTextFontSize
        {
            get => (double)GetValue(HeaderTabTextFontSizeProperty);
            set => SetValue(HeaderTabTextFontSizeProperty, value);
        }

        private void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (TabItem item in e.OldItems)
                    item.PropertyChanged -= ItemPropertyChanged;
            if (e.NewItems != null)
                foreach (TabItem item in e.NewItems)
                    item.PropertyChanged += ItemPropertyChanged;
            if (_selected == null || !ItemSource.Contains(_selected))
                Select(ItemSource.FirstOrDefault());
            BuildHeaders();
        }

        private void ItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TabItem.Content) && sender == _selected)
                _body.Content = _selected.Content;
            else if (e.PropertyName == nameof(TabItem.HeaderText))
                BuildHeaders();
        }

        private void Select(TabItem item)
        {
            _selected = item;
            _body.Content = item?.Content;
        }

        private void BuildHeaders()
        {
            _headers.Children.Clear();
            foreach (var item in ItemSource)
            {
                var header = new Button
                {
                    Text = item.HeaderText,
                    ImageSource = item.HeaderIcon,
                    FontSize = HeaderTabTextFontSize,
                    TextColor = HeaderTabTextColor,
                    BackgroundColor = HeaderBackgroundColor,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                header.Clicked += (s, e) => Select(item);
                _headers.Children.Add(header);
            }
        }
    }
}
