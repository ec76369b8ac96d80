// Stand-in for Syncfusion.DataSource: the group descriptors a list view groups its items by, and
// the ToObservableCollection extension.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Syncfusion.DataSource
{
    public class DataSource
    {
        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptor>();
    }

    public class GroupDescriptor
    {
        public string PropertyName { get; set; }

        /// <summary>Gives an item's group key; when null, the key is the item's PropertyName property.</summary>
        public Func<object, object> KeySelector { get; set; }

        internal object KeyOf(object item) =>
            KeySelector != null ? KeySelector(item) : item?.GetType().GetProperty(PropertyName ?? "")?.GetValue(item);
    }
}

namespace Syncfusion.DataSource.Extensions
{
    public static class DataSourceExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source) => new ObservableCollection<T>(source);
    }
}
