// Stand-in for the Syncfusion list view: it lays out one row per item of ItemsSource through
// ItemTemplate, under group headers (GroupHeaderTemplate, bound to a group with Key) when
// DataSource.GroupDescriptors holds a descriptor (the first one is used). Tapping a row (its
// TapGestureRecognizer, or TapItem) raises ItemTapped. It runs unlicensed and says so once.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using Xamarin.Forms;
using ListDataSource = Syncfusion.DataSource.DataSource;

namespace Syncfusion.ListView.XForms
{
    public enum AutoFitMode
    {
        None,
        Height,
        DynamicHeight
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData) => ItemData = itemData;

        public object ItemData { get; }
    }

    public class SfListView : ContentView
    {
        static bool _noticeShown;

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView),
                propertyChanged: (b, o, n) => ((SfListView)b).OnItemsSourceChanged(o as IEnumerable, n as IEnumerable));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView),
                propertyChanged: (b, o, n) => ((SfListView)b).Refresh());

        public static readonly BindableProperty GroupHeaderTemplateProperty =
            BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(SfListView),
                propertyChanged: (b, o, n) => ((SfListView)b).Refresh());

        public static readonly BindableProperty AutoFitModeProperty =
            BindableProperty.Create(nameof(AutoFitMode), typeof(AutoFitMode), typeof(SfListView), AutoFitMode.None);

        public static readonly BindableProperty SelectionBackgroundColorProperty =
            BindableProperty.Create(nameof(SelectionBackgroundColor), typeof(Color), typeof(SfListView), Color.FromHex("#E4E4E4"));

        readonly StackLayout _rows = new StackLayout { Spacing = 0 };
        View _selectedRow;
        Color _selectedRowColor;

        public SfListView()
        {
            if (!_noticeShown)
            {
                _noticeShown = true;
                Trace.WriteLine("SfListView runs unlicensed.", "Syncfusion");
            }
            DataSource.GroupDescriptors.CollectionChanged += (s, e) => Refresh();
            // Every item gets its own row in a plain StackLayout inside a ScrollView, and rows are
            // never reused. Syncfusion's SfListView, by contrast, virtualizes and recycles rows as
            // the list scrolls.
            Content = new ScrollView { Content = _rows };
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public DataTemplate GroupHeaderTemplate
        {
            get => (DataTemplate)GetValue(GroupHeaderTemplateProperty);
            set => SetValue(GroupHeaderTemplateProperty, value);
        }

        /// <summary>Rows always size to their content here, as with DynamicHeight.</summary>
        public AutoFitMode AutoFitMode
        {
            get => (AutoFitMode)GetValue(AutoFitModeProperty);
            set => SetValue(AutoFitModeProperty, value);
        }

        public Color SelectionBackgroundColor
        {
            get => (Color)GetValue(SelectionBackgroundColorProperty);
            set => SetValue(SelectionBackgroundColorProperty, value);
        }

        public ListDataSource DataSource { get; } = new ListDataSource();

        /// <summary>Selects the item's row and raises ItemTapped, as a tap on the row does.</summary>
        public void TapItem(object itemData)
        {
            var row = _rows.Children.FirstOrDefault(r => r.GestureRecognizers.Count > 0 && Equals(r.BindingContext, itemData));
            if (_selectedRow != null)
                _selectedRow.BackgroundColor = _selectedRowColor;
            _selectedRow = row;
            if (row != null)
            {
                _selectedRowColor = row.BackgroundColor;
                row.BackgroundColor = SelectionBackgroundColor;
            }
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(itemData));
        }

        void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            if (oldItems is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnCollectionChanged;
            if (newItems is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnCollectionChanged;
            Refresh();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Refresh();

        void Refresh()
        {
            _rows.Children.Clear();
            _selectedRow = null;
            var items = ItemsSource?.Cast<object>().ToList();
            if (items == null)
                return;
            var descriptor = DataSource.GroupDescriptors.FirstOrDefault();
            if (descriptor == null)
            {
                items.ForEach(AddRow);
                return;
            }
            foreach (var group in items.GroupBy(descriptor.KeyOf))
            {
                _rows.Children.Add(Create(GroupHeaderTemplate, group, group.Key));
                foreach (var item in group)
                    AddRow(item);
            }
        }

        void AddRow(object item)
        {
            var row = Create(ItemTemplate, item, item);
            row.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => TapItem(item)) });
            _rows.Children.Add(row);
        }

        View Create(DataTemplate template, object bindingContext, object fallback)
        {
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(bindingContext, this);
            var content = template?.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = fallback?.ToString() };
            view.BindingContext = bindingContext;
            return view;
        }
    }
}
