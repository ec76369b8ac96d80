/*
 * Shows the rows of one report one at a time, on a page built entirely in code.
 * InitializeComponent creates every control, registers its name and stacks the sections inside a
 * scroll view. The constructor then calls BindRow, which fills the sections from the first row.
 * The Previous and Next buttons both go through ButtonClicked, which moves a shared index and
 * calls BindRow again. When there are no rows, BindRow hides every section and shows only the
 * empty-state label.
 */
using System;
using System.Collections.ObjectModel;
using Framework.Business;
using BrabeBex.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardOnReportDetailPage : ContentPage
    {
        ScrollView scrollView;
        StackLayout stackMain;
        Grid gridReason, gridClass, gridSubject, gridAdditionalComment, gridConclusiveComment, gridTeacher, gridTeacherComment,
            gridBehaviourRating, gridSignedBy, gridBtn;
        Label lblReason, lblReasonDef, lblClass, lblClassDef, lblSubject, lblSubjectDef, lblAdditionalComment, lblAdditionalCommentDef,
            lblConclusiveComment, lblConclusiveCommentDef, lblTeacher, lblTeacherDef, lblTeacherComment, lblTeacherCommentDef,
            lblBehaviourRating, lblSignedBy, lblSignedByDef, lblEmpty;
        Image ratingStar1, ratingStar2, ratingStar3, ratingStar4, ratingStar5;
        Button btnPrev, btnNext;

        /// <summary>
        /// The rows of one report, newest first; Previous/Next step through them.
        /// </summary>
        readonly ObservableCollection<OnReportModel> _reportRows;
        /// <summary>
        /// Position of the shown row in _reportRows. It starts at 0, and ButtonClicked clamps each
        /// move so Previous stops at the first row and Next stops at the last.
        /// </summary>
        int _index;

        public DashboardOnReportDetailPage(ObservableCollection<OnReportModel> reportRows)
        {
            InitializeComponent();
            // A null argument becomes an empty collection, so BindRow takes the empty-state path
            // instead of failing on Count.
            _reportRows = reportRows ?? new ObservableCollection<OnReportModel>();
            BindRow();
        }

        void ButtonClicked(object sender, EventArgs e)
        {
            // ConfigureNavigationButton sets this parameter. "Prev" steps back and any other value
            // steps forward; with three rows at index 2, Next gives Math.Min(2, 3), so the index
            // stays at 2.
            if ((string)((Button)sender).CommandParameter == "Prev")
                _index = Math.Max(0, _index - 1);
            else
                _index = Math.Min(_reportRows.Count - 1, _index + 1);
            BindRow();
        }

        void BindRow()
        {
            bool hasRows = _reportRows.Count > 0;
            // lblEmpty sits in the same stack, so this loop hides it too; the line after the loop
            // must run afterwards to set its visibility back.
            foreach (var view in stackMain.Children)
                view.IsVisible = hasRows;
            lblEmpty.IsVisible = !hasRows;
            if (!hasRows)
                return;

            var row = _reportRows[_index];
            Title = row.Date.ToString("dd/MM/yyyy");
            lblReason.Text = "Reason";
            lblReasonDef.Text = row.Reason;
            lblClass.Text = "Class";
            lblClassDef.Text = row.Class;
            lblSubject.Text = "Subject";
            lblSubjectDef.Text = row.Subject;
            lblAdditionalComment.Text = "Additional Comment";
            lblAdditionalCommentDef.Text = row.AdditionalComment;
            lblConclusiveComment.Text = "Conclusive Comment";
            lblConclusiveCommentDef.Text = row.ConclusiveComment;
            lblTeacher.Text = "Teacher";
            lblTeacherDef.Text = row.Teacher;
            lblTeacherComment.Text = "Teacher Comment";
            lblTeacherCommentDef.Text = row.TeacherComment;
            lblBehaviourRating.Text = "Behaviour Rating";
            // Each star's index i is compared with the rating. A rating of 3 fills stars one to
            // three and leaves four and five empty, and a rating of 0 or less leaves all five
            // empty.
            Image[] stars = { ratingStar1, ratingStar2, ratingStar3, ratingStar4, ratingStar5 };
            for (int i = 0; i < stars.Length; i++)
                stars[i].Source = i < row.BehaviourRating ? "StarFilled.png" : "StarEmpty.png";
            lblSignedBy.Text = "Signed By";
            lblSignedByDef.Text = row.SignedBy;
            // Disabling the buttons at the ends matches the clamping in ButtonClicked, so a single
            // row leaves both buttons disabled.
            btnPrev.IsEnabled = _index > 0;
            btnNext.IsEnabled = _index < _reportRows.Count - 1;
        }

        /// <summary>
        /// Controls are added to stackMain in call order, which sets their order on screen: seven
        /// text sections, then the rating, signed-by, the buttons and the empty label. StyleId is
        /// filled from the registered name only where none is already set.
        /// </summary>
        private void InitializeComponent()
        {
            scrollView = new ScrollView();
            stackMain = new StackLayout();
            gridReason = new Grid();
            lblReason = new Label();
            lblReasonDef = new Label();
            gridClass = new Grid();
            lblClass = new Label();
            lblClassDef = new Label();
            gridSubject = new Grid();
            lblSubject = new Label();
            lblSubjectDef = new Label();
            gridAdditionalComment = new Grid();
            lblAdditionalComment = new Label();
            lblAdditionalCommentDef = new Label();
            gridConclusiveComment = new Grid();
            lblConclusiveComment = new Label();
            lblConclusiveCommentDef = new Label();
            gridTeacher = new Grid();
            lblTeacher = new Label();
            lblTeacherDef = new Label();
            gridTeacherComment = new Grid();
            lblTeacherComment = new Label();
            lblTeacherCommentDef = new Label();
            gridBehaviourRating = new Grid();
            lblBehaviourRating = new Label();
            ratingStar1 = new Image();
            ratingStar2 = new Image();
            ratingStar3 = new Image();
            ratingStar4 = new Image();
            ratingStar5 = new Image();
            gridSignedBy = new Grid();
            lblSignedBy = new Label();
            lblSignedByDef = new Label();
            gridBtn = new Grid();
            btnPrev = new Button();
            btnNext = new Button();
            lblEmpty = new Label();

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            var namedElements = new (string Name, Element Element)[]
            {
                (nameof(scrollView), scrollView),
                (nameof(stackMain), stackMain),
                (nameof(gridReason), gridReason),
                (nameof(lblReason), lblReason),
                (nameof(lblReasonDef), lblReasonDef),
                (nameof(gridClass), gridClass),
                (nameof(lblClass), lblClass),
                (nameof(lblClassDef), lblClassDef),
                (nameof(gridSubject), gridSubject),
                (nameof(lblSubject), lblSubject),
                (nameof(lblSubjectDef), lblSubjectDef),
                (nameof(gridAdditionalComment), gridAdditionalComment),
                (nameof(lblAdditionalComment), lblAdditionalComment),
                (nameof(lblAdditionalCommentDef), lblAdditionalCommentDef),
                (nameof(gridConclusiveComment), gridConclusiveComment),
                (nameof(lblConclusiveComment), lblConclusiveComment),
                (nameof(lblConclusiveCommentDef), lblConclusiveCommentDef),
                (nameof(gridTeacher), gridTeacher),
                (nameof(lblTeacher), lblTeacher),
                (nameof(lblTeacherDef), lblTeacherDef),
                (nameof(gridTeacherComment), gridTeacherComment),
                (nameof(lblTeacherComment), lblTeacherComment),
                (nameof(lblTeacherCommentDef), lblTeacherCommentDef),
                (nameof(gridBehaviourRating), gridBehaviourRating),
                (nameof(lblBehaviourRating), lblBehaviourRating),
                (nameof(ratingStar1), ratingStar1),
                (nameof(ratingStar2), ratingStar2),
                (nameof(ratingStar3), ratingStar3),
                (nameof(ratingStar4), ratingStar4),
                (nameof(ratingStar5), ratingStar5),
                (nameof(gridSignedBy), gridSignedBy),
                (nameof(lblSignedBy), lblSignedBy),
                (nameof(lblSignedByDef), lblSignedByDef),
                (nameof(gridBtn), gridBtn),
                (nameof(btnPrev), btnPrev),
                (nameof(btnNext), btnNext),
                (nameof(lblEmpty), lblEmpty),
            };
            foreach (var namedElement in namedElements)
            {
                nameScope.RegisterName(namedElement.Name, namedElement.Element);
                if (namedElement.Element.StyleId == null)
                {
                    namedElement.Element.StyleId = namedElement.Name;
                }
            }

            string fontSemiBold = GetFontSemiBold();

            BuildSection(gridReason, lblReason, lblReasonDef, fontSemiBold);
            BuildSection(gridClass, lblClass, lblClassDef, fontSemiBold);
            BuildSection(gridSubject, lblSubject, lblSubjectDef, fontSemiBold);
            BuildSection(gridAdditionalComment, lblAdditionalComment, lblAdditionalCommentDef, fontSemiBold);
            BuildSection(gridConclusiveComment, lblConclusiveComment, lblConclusiveCommentDef, fontSemiBold);
            BuildSection(gridTeacher, lblTeacher, lblTeacherDef, fontSemiBold);
            BuildSection(gridTeacherComment, lblTeacherComment, lblTeacherCommentDef, fontSemiBold);

            gridBehaviourRating.Margin = new Thickness(20, 0, 0, 0);
            gridBehaviourRating.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridBehaviourRating.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            gridBehaviourRating.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            lblBehaviourRating.FontFamily = fontSemiBold;
            lblBehaviourRating.Margin = new Thickness(0, 20, 0, 0);
            lblBehaviourRating.FontAttributes = FontAttributes.Bold;
            lblBehaviourRating.TextColor = Color.LightGray;
            lblBehaviourRating.HorizontalTextAlignment = TextAlignment.Start;
            lblBehaviourRating.VerticalTextAlignment = TextAlignment.Center;
            gridBehaviourRating.Children.Add(lblBehaviourRating, 0, 0);
            Grid.SetColumnSpan(lblBehaviourRating, 4);

            var starsGrid = new Grid();
            Image[] stars = { ratingStar1, ratingStar2, ratingStar3, ratingStar4, ratingStar5 };
            foreach (var star in stars)
            {
                starsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }
            for (int column = 0; column < stars.Length; column++)
            {
                stars[column].HeightRequest = 20;
                stars[column].WidthRequest = 20;
                stars[column].VerticalOptions = LayoutOptions.Center;
                stars[column].HorizontalOptions = LayoutOptions.Start;
                starsGrid.Children.Add(stars[column], column, 0);
            }
            gridBehaviourRating.Children.Add(starsGrid, 0, 1);

            var ratingSeparator = CreateSeparator(new Thickness(0, 5, 20, 0));
            gridBehaviourRating.Children.Add(ratingSeparator, 0, 2);
            Grid.SetColumnSpan(ratingSeparator, 4);
            stackMain.Children.Add(gridBehaviourRating);

            BuildSection(gridSignedBy, lblSignedBy, lblSignedByDef, fontSemiBold);

            gridBtn.Margin = OnPlatformValue(new Thickness(20, 0, 20, 70), new Thickness(20, 0, 20, 20));
            gridBtn.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gridBtn.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ConfigureNavigationButton(btnPrev, "Previous", "Prev", LayoutOptions.Start, fontSemiBold);
            gridBtn.Children.Add(btnPrev, 0, 0);
            ConfigureNavigationButton(btnNext, "Next", "Next", LayoutOptions.End, fontSemiBold);
            gridBtn.Children.Add(btnNext, 1, 0);
            stackMain.Children.Add(gridBtn);

            lblEmpty.HorizontalOptions = LayoutOptions.Center;
            lblEmpty.VerticalOptions = LayoutOptions.Center;
            lblEmpty.HorizontalTextAlignment = TextAlignment.Center;
            lblEmpty.IsVisible = false;
            lblEmpty.Text = "No data Availale";
            stackMain.Children.Add(lblEmpty);

            scrollView.Content = stackMain;
            Content = scrollView;
        }

        /// <summary>
        /// Gives the grid three auto rows for the title, the value and a separator, then appends it
        /// to stackMain, so sections appear in the order this method is called.
        /// </summary>
        private void BuildSection(Grid grid, Label titleLabel, Label valueLabel, string fontSemiBold)
        {
            for (int row = 0; row < 3; row++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            titleLabel.FontFamily = fontSemiBold;
            titleLabel.Margin = new Thickness(20, 20, 0, 0);
            titleLabel.FontAttributes = FontAttributes.Bold;
            titleLabel.TextColor = Color.LightGray;
            titleLabel.HorizontalTextAlignment = TextAlignment.Start;
            titleLabel.VerticalTextAlignment = TextAlignment.Center;
            grid.Children.Add(titleLabel, 0, 0);

            valueLabel.FontFamily = fontSemiBold;
            valueLabel.LineBreakMode = LineBreakMode.WordWrap;
            valueLabel.Margin = new Thickness(20, 0, 0, 20);
            valueLabel.TextColor = Color.Black;
            valueLabel.HorizontalTextAlignment = TextAlignment.Start;
            valueLabel.VerticalTextAlignment = TextAlignment.Center;
            grid.Children.Add(valueLabel, 0, 1);

            grid.Children.Add(CreateSeparator(new Thickness(20, 0, 20, 0)), 0, 2);
            stackMain.Children.Add(grid);
        }

        private static BoxView CreateSeparator(Thickness margin)
        {
            return new BoxView
            {
                Margin = margin,
                BackgroundColor = Color.LightGray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1
            };
        }

        private void ConfigureNavigationButton(Button button, string text, string commandParameter, LayoutOptions horizontalOptions, string fontSemiBold)
        {
            button.WidthRequest = 100;
            button.BackgroundColor = Color.FromRgb(57, 174, 226);
            button.Text = text;
            button.TextColor = Color.White;
            button.VerticalOptions = LayoutOptions.Center;
            button.HorizontalOptions = horizontalOptions;
            // ButtonClicked reads this value to pick the direction. Each call to this method adds
            // one Clicked handler.
            button.CommandParameter = commandParameter;
            button.Clicked += ButtonClicked;
            button.SetValue(Button.BorderRadiusProperty, 25);
            button.FontFamily = fontSemiBold;
            button.HeightRequest = OnPlatformValue(50d, 40d);
        }

        /// <summary>
        /// Platforms other than iOS and Android get default(T), which is a zero Thickness for
        /// margins and 0 for the button height.
        /// </summary>
        private static T OnPlatformValue<T>(T iOSValue, T androidValue)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOSValue;
                case Device.Android:
                    return androidValue;
                default:
                    return default(T);
            }
        }

        /// <summary>
        /// Looks in the page's resources first, then in the application's. An
        /// OnPlatform&lt;string&gt; value is converted to the current platform's string, and a
        /// value that is neither type gives null.
        /// </summary>
        private string GetFontSemiBold()
        {
            object value = null;
            if (!Resources.TryGetValue("FontSemiBold", out value))
            {
                Application.Current?.Resources?.TryGetValue("FontSemiBold", out value);
            }
            return value is OnPlatform<string> platformValue ? (string)platformValue : value as string;
        }
    }
}
