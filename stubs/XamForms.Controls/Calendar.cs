// Stand-in for the XamForms.Controls Calendar: lays out one month as a title (month name between
// left/right arrow buttons) and a grid of day buttons whose text is the day number. It honours
// Min/MaxDate, DisableAllDates, special dates and single or multiple selection; tapping a day
// selects it and raises DateClicked.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace XamForms.Controls
{
    public class Calendar : ContentView
    {
        Color _borderColor = Color.LightGray, _selectedBackgroundColor = Color.Default, _selectedTextColor = Color.Default,
            _selectedBorderColor = Color.Default, _disabledBackgroundColor = Color.Default, _disabledTextColor = Color.Gray,
            _datesTextColor = Color.Default, _leftArrowTextColor = Color.Default, _leftArrowBorderColor = Color.Default,
            _rightArrowTextColor = Color.Default, _rightArrowBorderColor = Color.Default;
        FileImageSource _leftArrowImage, _rightArrowImage;
        bool _leftArrowIsVisible = true, _rightArrowIsVisible = true, _monthNavigationShow = true, _disableAllDates,
            _disableDatesLimitToMaxMinRange, _multiSelectDates;
        int _borderWidth = 1, _selectedBorderWidth = 1;
        double _selectedFontSize;
        DateTime? _minDate, _maxDate, _selectedDate;
        DateTime _startDate = DateTime.Today;

        public Calendar() => ForceRedraw();

        public event EventHandler<DateTimeEventArgs> DateClicked;
        public event EventHandler<DateTimeEventArgs> LeftArrowClicked;
        public event EventHandler<DateTimeEventArgs> RightArrowClicked;

        public Color BorderColor { get => _borderColor; set => Set(ref _borderColor, value); }
        public int BorderWidth { get => _borderWidth; set => Set(ref _borderWidth, value); }
        public Color SelectedBackgroundColor { get => _selectedBackgroundColor; set => Set(ref _selectedBackgroundColor, value); }
        public Color SelectedTextColor { get => _selectedTextColor; set => Set(ref _selectedTextColor, value); }
        public Color SelectedBorderColor { get => _selectedBorderColor; set => Set(ref _selectedBorderColor, value); }
        public int SelectedBorderWidth { get => _selectedBorderWidth; set => Set(ref _selectedBorderWidth, value); }
        /// <summary>Font size of selected day numbers; 0 keeps the default size.</summary>
        public double SelectedFontSize { get => _selectedFontSize; set => Set(ref _selectedFontSize, value); }
        public Color DisabledBackgroundColor { get => _disabledBackgroundColor; set => Set(ref _disabledBackgroundColor, value); }
        public Color DisabledTextColor { get => _disabledTextColor; set => Set(ref _disabledTextColor, value); }
        public Color DatesTextColor { get => _datesTextColor; set => Set(ref _datesTextColor, value); }
        public Color TitleLeftArrowTextColor { get => _leftArrowTextColor; set => Set(ref _leftArrowTextColor, value); }
        public Color TitleLeftArrowBorderColor { get => _leftArrowBorderColor; set => Set(ref _leftArrowBorderColor, value); }
        public Color TitleRightArrowTextColor { get => _rightArrowTextColor; set => Set(ref _rightArrowTextColor, value); }
        public Color TitleRightArrowBorderColor { get => _rightArrowBorderColor; set => Set(ref _rightArrowBorderColor, value); }
        public FileImageSource TitleLeftArrowImage { get => _leftArrowImage; set => Set(ref _leftArrowImage, value); }
        public FileImageSource TitleRightArrowImage { get => _rightArrowImage; set => Set(ref _rightArrowImage, value); }
        public bool TitleLeftArrowIsVisible { get => _leftArrowIsVisible; set => Set(ref _leftArrowIsVisible, value); }
        public bool TitleRightArrowIsVisible { get => _rightArrowIsVisible; set => Set(ref _rightArrowIsVisible, value); }
        /// <summary>Shows the month arrows (each also needs its TitleXArrowIsVisible).</summary>
        public bool MonthNavigationShow { get => _monthNavigationShow; set => Set(ref _monthNavigationShow, value); }
        /// <summary>Disables every day except selectable special dates.</summary>
        public bool DisableAllDates { get => _disableAllDates; set => Set(ref _disableAllDates, value); }
        /// <summary>Disables the days before MinDate and after MaxDate (the arrows never leave that range).</summary>
        public bool DisableDatesLimitToMaxMinRange { get => _disableDatesLimitToMaxMinRange; set => Set(ref _disableDatesLimitToMaxMinRange, value); }
        /// <summary>A tap toggles the day in SelectedDates instead of replacing SelectedDate.</summary>
        public bool MultiSelectDates { get => _multiSelectDates; set => Set(ref _multiSelectDates, value); }
        public DateTime? MinDate { get => _minDate; set => Set(ref _minDate, value); }
        public DateTime? MaxDate { get => _maxDate; set => Set(ref _maxDate, value); }
        /// <summary>A day of the month shown.</summary>
        public DateTime StartDate { get => _startDate; set => Set(ref _startDate, value); }
        public DateTime? SelectedDate { get => _selectedDate; set => Set(ref _selectedDate, value); }
        public List<DateTime> SelectedDates { get; } = new List<DateTime>();
        public List<SpecialDate> SpecialDates { get; } = new List<SpecialDate>();

        public void RaiseSpecialDatesChanged() => ForceRedraw();

        public void ForceRedraw()
        {
            var month = new DateTime(StartDate.Year, StartDate.Month, 1);
            var title = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition(), new ColumnDefinition { Width = GridLength.Auto } }
            };
            title.Children.Add(ArrowButton("<", TitleLeftArrowImage, TitleLeftArrowTextColor, TitleLeftArrowBorderColor, TitleLeftArrowIsVisible, -1), 0, 0);
            title.Children.Add(new Label
            {
                Text = month.ToString("MMMM yyyy", CultureInfo.CurrentCulture),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            }, 1, 0);
            title.Children.Add(ArrowButton(">", TitleRightArrowImage, TitleRightArrowTextColor, TitleRightArrowBorderColor, TitleRightArrowIsVisible, 1), 2, 0);

            var days = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            var format = CultureInfo.CurrentCulture.DateTimeFormat;
            for (var column = 0; column < 7; column++)
            {
                days.ColumnDefinitions.Add(new ColumnDefinition());
                days.Children.Add(new Label
                {
                    Text = format.AbbreviatedDayNames[((int)format.FirstDayOfWeek + column) % 7],
                    HorizontalTextAlignment = TextAlignment.Center
                }, column, 0);
            }
            var offset = ((int)month.DayOfWeek - (int)format.FirstDayOfWeek + 7) % 7;
            // Only the days of the shown month get buttons here; the library's Calendar also fills
            // the leading and trailing cells of its weeks with days of the adjacent months.
            for (var day = 0; day < DateTime.DaysInMonth(month.Year, month.Month); day++)
                days.Children.Add(DayView(month.AddDays(day)), (offset + day) % 7, 1 + (offset + day) / 7);

            Content = new StackLayout { Spacing = 0, Children = { title, days } };
        }

        /// <summary>
        /// Every property in this stub is a plain CLR property that redraws on each set, even when
        /// the value is unchanged; the library's Calendar exposes these as bindable properties
        /// instead.
        /// </summary>
        void Set<T>(ref T field, T value)
        {
            field = value;
            ForceRedraw();
        }

        bool InRange(DateTime date) => (MinDate == null || date >= MinDate.Value.Date) && (MaxDate == null || date <= MaxDate.Value.Date);

        bool IsSelected(DateTime date) => SelectedDate?.Date == date || SelectedDates.Any(d => d.Date == date);

        View ArrowButton(string text, FileImageSource image, Color textColor, Color borderColor, bool visible, int months)
        {
            var target = new DateTime(StartDate.Year, StartDate.Month, 1).AddMonths(months);
            var button = new Button
            {
                Text = text,
                ImageSource = image,
                TextColor = textColor,
                BorderColor = borderColor,
                BackgroundColor = Color.Transparent,
                IsVisible = visible && MonthNavigationShow,
                IsEnabled = (MinDate == null || target.AddMonths(1) > MinDate.Value.Date) && (MaxDate == null || target <= MaxDate.Value.Date)
            };
            button.Clicked += (s, e) =>
            {
                _startDate = target;
                ForceRedraw();
                (months < 0 ? LeftArrowClicked : RightArrowClicked)?.Invoke(this, new DateTimeEventArgs(target));
            };
            return button;
        }

        View DayView(DateTime date)
        {
            var special = SpecialDates.LastOrDefault(s => s != null && s.Date.Date == date);
            var enabled = (special?.Selectable ?? !DisableAllDates) && (!DisableDatesLimitToMaxMinRange || InRange(date));
            var selected = IsSelected(date);
            var button = new Button
            {
                Text = date.Day.ToString(CultureInfo.InvariantCulture),
                Padding = 0,
                IsEnabled = enabled,
                BorderColor = selected ? SelectedBorderColor : BorderColor,
                BorderWidth = selected ? SelectedBorderWidth : BorderWidth,
                BackgroundColor = Color.Transparent,
                TextColor = DatesTextColor
            };
            if (special == null && !enabled)
            {
                button.BackgroundColor = DisabledBackgroundColor;
                button.TextColor = DisabledTextColor;
            }
            if (special != null)
            {
                if (special.BackgroundColor != Color.Default)
                    button.BackgroundColor = special.BackgroundColor;
                if (special.TextColor != Color.Default)
                    button.TextColor = special.TextColor;
                if (special.FontSize > 0)
                    button.FontSize = special.FontSize;
            }
            if (selected)
            {
                button.BackgroundColor = SelectedBackgroundColor;
                button.TextColor = SelectedTextColor;
                if (SelectedFontSize > 0)
                    button.FontSize = SelectedFontSize;
            }
            button.Clicked += (s, e) => OnDayClicked(date);

            var patterns = special?.BackgroundPattern?.Pattern?.Where(p => p != null).ToList();
            if (patterns == null || patterns.Count == 0)
                return button;
            var columns = special.BackgroundPattern.Columns;
            var overlay = new Grid { RowSpacing = 0, ColumnSpacing = 0, InputTransparent = true };
            for (var i = 0; i < patterns.Count; i++)
            {
                var pattern = patterns[i];
                if (i < columns)
                    overlay.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(pattern.WidthPercent, GridUnitType.Star) });
                if (i % columns == 0)
                    overlay.RowDefinitions.Add(new RowDefinition { Height = new GridLength(pattern.HightPercent, GridUnitType.Star) });
                var label = new Label
                {
                    Text = pattern.Text,
                    TextColor = pattern.TextColor,
                    BackgroundColor = selected ? Color.Transparent : pattern.Color,
                    HorizontalTextAlignment = pattern.TextAlign == TextAlign.Left ? TextAlignment.Start : pattern.TextAlign == TextAlign.Right ? TextAlignment.End : TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                if (pattern.TextSize > 0)
                    label.FontSize = pattern.TextSize;
                overlay.Children.Add(label, i % columns, i / columns);
            }
            return new Grid { Children = { button, overlay } };
        }

        void OnDayClicked(DateTime date)
        {
            if (!MultiSelectDates)
                _selectedDate = date;
            else if (SelectedDates.RemoveAll(d => d.Date == date) == 0)
            {
                SelectedDates.Add(date);
                _selectedDate = date;
            }
            else if (_selectedDate?.Date == date)
                _selectedDate = null;
            ForceRedraw();
            DateClicked?.Invoke(this, new DateTimeEventArgs(date));
        }
    }
}
