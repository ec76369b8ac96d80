// Stand-in for the XamForms.Controls calendar's day types: event args, special dates (colours,
// selectable, background pattern) and the pattern drawn over a day.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace XamForms.Controls
{
    public class DateTimeEventArgs : EventArgs
    {
        public DateTimeEventArgs(DateTime dateTime) => DateTime = dateTime;

        public DateTime DateTime { get; }
    }

    public class SpecialDate
    {
        public SpecialDate(DateTime date) => Date = date;

        public DateTime Date { get; set; }
        public Color BackgroundColor { get; set; } = Color.Default;
        public Color TextColor { get; set; } = Color.Default;
        /// <summary>Whether the day can be tapped; a special date that is not selectable is shown but disabled.</summary>
        public bool Selectable { get; set; }
        /// <summary>Font size of the day number; 0 keeps the calendar's size.</summary>
        public double FontSize { get; set; }
        public BackgroundPattern BackgroundPattern { get; set; }
    }

    public enum TemplateType
    {
        Background1
    }

    public enum TextAlign
    {
        Left,
        Center,
        Right
    }

    /// <summary>Cells drawn over a day, laid out in rows of the given number of columns.</summary>
    public class BackgroundPattern
    {
        public BackgroundPattern(int columns) => Columns = Math.Max(1, columns);

        /// <summary>A predefined layout; Background1 is a single column.</summary>
        public BackgroundPattern(TemplateType type) : this(1)
        {
        }

        internal int Columns { get; }

        public List<Pattern> Pattern { get; set; } = new List<Pattern>();
    }

    public class Pattern
    {
        public float WidthPercent { get; set; } = 1;
        public float HightPercent { get; set; } = 1;
        public Color Color { get; set; } = Color.Default;
        public Color TextColor { get; set; } = Color.Default;
        /// <summary>0 keeps the default size.</summary>
        public float TextSize { get; set; }
        public TextAlign TextAlign { get; set; } = TextAlign.Center;
        public string Text { get; set; }
    }
}
