/*
 * Builds the homework detail page in code: thirteen captioned sections stacked down a scroll view,
 * each an auto-sized three-row grid. The static helpers create the grid, caption, value label and
 * divider with fixed row indexes, and AddSection joins them. The value labels and the resource
 * stack are kept in fields so they stay reachable after InitializeComponent returns.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    public partial class DashboardHomeworkDetailPage : ContentPage
    {
        /// <summary>
        /// One grid per section; the names are used as they stand, including gridRescource.
        /// </summary>
        Grid gridhomeworkType, gridTitle, gridStatus, gridClass, gridDescription, gridAssignedDate, gridDueDate, gridRescource,
            gridAssignedBy, gridScore, gridSubmittedWork, gridTeacherComment, gridStudentComment;
        /// <summary>
        /// Names ending in Def hold the displayed values and the others are captions; lblResource
        /// has no Def label because its value is stackLayoutResourceDef.
        /// </summary>
        Label lblHomeworkTypeTitle, lblHomeworkTypeTitleDef, lblTitle, lblTitleDef, lblStatus, lblStatusDef, lblClass, lblClassDef,
            lblDescription, lblDescriptionDef, lblAssignedDate, lblAssignedDateDef, lblDueDate, lblDueDateDef, lblResource,
            lblAssignedBy, lblAssignedByDef, lblScore, lblScoreDef, lblSubmittedWork, lblSubmittedWorkDef,
            lblTeacherComment, lblTeacherCommentDef, lblStudentComment, lblStudentCommentDef;
        /// <summary>
        /// It sits in row 1 of gridRescource with the same margin as the value labels, so it lines
        /// up with the other values.
        /// </summary>
        StackLayout stackLayoutResourceDef;

        /// <summary>
        /// Builds the page in code: each field is a three-row grid holding a caption (row 0), its
        /// value (row 1) and a divider (row 2), stacked inside a ScrollView so long content
        /// scrolls.
        /// </summary>
        private void InitializeComponent()
        {
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            var stackLayout = new StackLayout();

            gridhomeworkType = CreateSectionGrid();
            lblHomeworkTypeTitle = CreateHeaderLabel("Assignment Type");
            lblHomeworkTypeTitleDef = CreateValueLabel();
            AddSection(stackLayout, gridhomeworkType, lblHomeworkTypeTitle, lblHomeworkTypeTitleDef);

            gridTitle = CreateSectionGrid();
            lblTitle = CreateHeaderLabel("Title");
            lblTitleDef = CreateValueLabel();
            AddSection(stackLayout, gridTitle, lblTitle, lblTitleDef);

            gridStatus = CreateSectionGrid();
            lblStatus = CreateHeaderLabel("Status");
            lblStatusDef = CreateValueLabel();
            AddSection(stackLayout, gridStatus, lblStatus, lblStatusDef);

            gridClass = CreateSectionGrid();
            lblClass = CreateHeaderLabel("Class");
            lblClassDef = CreateValueLabel();
            AddSection(stackLayout, gridClass, lblClass, lblClassDef);

            gridDescription = CreateSectionGrid();
            lblDescription = CreateHeaderLabel("Description");
            lblDescriptionDef = CreateValueLabel();
            lblDescriptionDef.TextType = TextType.Html;
            AddSection(stackLayout, gridDescription, lblDescription, lblDescriptionDef);

            gridAssignedDate = CreateSectionGrid();
            lblAssignedDate = CreateHeaderLabel("Assigned Date");
            lblAssignedDateDef = CreateValueLabel();
            AddSection(stackLayout, gridAssignedDate, lblAssignedDate, lblAssignedDateDef);

            gridDueDate = CreateSectionGrid();
            lblDueDate = CreateHeaderLabel("Due Date");
            lblDueDateDef = CreateValueLabel();
            AddSection(stackLayout, gridDueDate, lblDueDate, lblDueDateDef);

            gridRescource = CreateSectionGrid();
            lblResource = CreateHeaderLabel("Resource");
            stackLayoutResourceDef = new StackLayout
            {
                Margin = new Thickness(20, 0, 0, 20)
            };
            Grid.SetRow(stackLayoutResourceDef, 1);
            Grid.SetColumn(stackLayoutResourceDef, 0);
            AddSection(stackLayout, gridRescource, lblResource, stackLayoutResourceDef);

            gridAssignedBy = CreateSectionGrid();
            lblAssignedBy = CreateHeaderLabel("Assigned");
            lblAssignedByDef = CreateValueLabel();
            AddSection(stackLayout, gridAssignedBy, lblAssignedBy, lblAssignedByDef);

            gridScore = CreateSectionGrid();
            lblScore = CreateHeaderLabel("Score");
            lblScoreDef = CreateValueLabel();
            AddSection(stackLayout, gridScore, lblScore, lblScoreDef);

            gridSubmittedWork = CreateSectionGrid();
            lblSubmittedWork = CreateHeaderLabel("Submitted Work");
            lblSubmittedWorkDef = CreateValueLabel();
            AddSection(stackLayout, gridSubmittedWork, lblSubmittedWork, lblSubmittedWorkDef);

            gridTeacherComment = CreateSectionGrid();
            lblTeacherComment = CreateHeaderLabel("Teacher Comment");
            lblTeacherCommentDef = CreateValueLabel();
            AddSection(stackLayout, gridTeacherComment, lblTeacherComment, lblTeacherCommentDef);

            gridStudentComment = CreateSectionGrid();
            lblStudentComment = CreateHeaderLabel("Student Comment");
            lblStudentCommentDef = CreateValueLabel();
            AddSection(stackLayout, gridStudentComment, lblStudentComment, lblStudentCommentDef);

            Content = new ScrollView
            {
                Content = stackLayout
            };
        }

        private static Grid CreateSectionGrid()
        {
            var grid = new Grid();
            // Auto rows let a section grow with its wrapped value text and shrink with short text.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            return grid;
        }

        private static Label CreateHeaderLabel(string text)
        {
            var label = new Label
            {
                FontFamily = (string)Application.Current.Resources["FontSemiBold"],
                Margin = new Thickness(20, 20, 0, 0),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.LightGray,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = text
            };
            // Row 0 is the caption row; CreateValueLabel and CreateSeparator rely on rows 1 and 2,
            // so changing one row index means changing the others.
            Grid.SetRow(label, 0);
            Grid.SetColumn(label, 0);
            return label;
        }

        private static Label CreateValueLabel()
        {
            var label = new Label
            {
                FontFamily = (string)Application.Current.Resources["FontSemiBold"],
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new Thickness(20, 0, 0, 20),
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            // Row 1 places the value under the caption; with WordWrap, long text adds lines and
            // the auto row grows to fit them.
            Grid.SetRow(label, 1);
            Grid.SetColumn(label, 0);
            return label;
        }

        /// <summary>
        /// A new separator is made per section because a view can only have one parent.
        /// </summary>
        private static BoxView CreateSeparator()
        {
            // With HeightRequest 1 it draws a thin line inset 20 on both sides, while the labels
            // are inset only on the left.
            var separator = new BoxView
            {
                Margin = new Thickness(20, 0, 20, 0),
                BackgroundColor = Color.LightGray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1
            };
            Grid.SetRow(separator, 2);
            Grid.SetColumn(separator, 0);
            return separator;
        }

        /// <summary>
        /// The value is any View so the resource section can pass a StackLayout; callers must set
        /// its row to 1 first.
        /// </summary>
        private static void AddSection(StackLayout parent, Grid grid, Label header, View value)
        {
            // Adding order does not decide placement; each child's Grid.Row does, which is why
            // every helper sets it.
            grid.Children.Add(header);
            grid.Children.Add(value);
            grid.Children.Add(CreateSeparator());
            // Sections appear top to bottom in the order InitializeComponent calls AddSection.
            parent.Children.Add(grid);
        }
    }
}
