using System;
using System.Collections.Generic;

namespace BrabeBex.Models.DataCollection
{
    /// <summary>
    /// One of the school's custom ("user defined") fields. FieldType: 1 yes/no, 2 date, 8 one
    /// option of LookupData, 9 several options of LookupData, anything else free text in Value.
    /// SelectedLookupData, SelectedDate and IsCheckboxSelected hold the edited answer.
    /// </summary>
    public class UDF
    {
        public int UdfInstanceId { get; set; }
        public string Title { get; set; }
        public bool Required { get; set; }
        public int FieldType { get; set; }
        public string Value { get; set; }
        public List<LookupData> LookupData { get; set; }
        public LookupData SelectedLookupData { get; set; }
        public DateTime? SelectedDate { get; set; }
        public bool IsCheckboxSelected { get; set; }
        public string SelectedItemTitle { get; set; }
    }

    public class LookupData
    {
        public int UserDefinedFieldOptionID { get; set; }
        public string UserDefinedFieldText { get; set; }
        public bool IsSelected { get; set; }
    }
}
