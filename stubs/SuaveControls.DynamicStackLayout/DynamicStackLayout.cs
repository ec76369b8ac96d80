// Stand-in for SuaveControls' DynamicStackLayout: a StackLayout whose children are made from
// ItemsSource through ItemTemplate (a DataTemplateSelector picks the template per item) when ItemsSource is set.
// Later changes to the collection leave the rows as they are: the callers remove a row themselves
// (the basket) or set ItemsSource again to redraw.
using System.Collections;
using Xamarin.Forms;

namespace SuaveControls.DynamicStackLayout
{
    public class DynamicStackLayout : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(DynamicStackLayout),
                propertyChanged: (b, o, n) => ((DynamicStackLayout)b).Rebuild());

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(DynamicStackLayout),
                propertyChanged: (b, o, n) => ((DynamicStackLayout)b).Rebuild());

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

        void Rebuild()
        {
            Children.Clear();
            if (ItemsSource == null)
                return;
            foreach (var item in ItemsSource)
                Children.Add(CreateChild(item));
        }

        View CreateChild(object item)
        {
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            var content = template?.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            return view;
        }
    }
}
