/*
 * Generic wrappers that expose one collection as Table, or two as Table and Table1, for JSON
 * responses shaped that way.
 */
using System.Collections.Generic;

namespace Framework.WebServices.Models.Shared
{
    public class TableContainer<T>
    {
        public ICollection<T> Table { get; set; }
    }

    public class TableContainer<T1,T2>
    {
        public ICollection<T1> Table { get; set; }
        public ICollection<T2> Table1 { get; set; }
    }
}
