/*
 * Backs a Xamarin.Forms page that shows one club or trip: its details, an instalment schedule, a
 * running-balance key and buttons for basket, enrolment, waiting list, deposit and full amount.
 * The runtime initializer loads the page's XAML and copies each named element into a field, so it
 * must run before any code reads those fields. Instalment rows are built in code by a nested
 * template class. Each row is a ViewCell holding a three-column grid of labels bound to the row
 * item's title, due date and amount, with the font taken from page or application resources.
 */
using IO.Swagger.Api;
using IO.Swagger.Model;
using BrabeBex.AppIntegration;
using BrabeBex.Business;
using BrabeBex.Constants;
using Syncfusion.SfListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.ClubsAndTrips
{
    public partial class WaitingListClubsAndTripsContentPage : ContentPage
    {
        /// <summary>
        /// Builds the visual tree from this page type's XAML, then looks up each named element so
        /// the fields point at live controls. A name missing from the XAML leaves its field null,
        /// and later use of that field throws.
        /// </summary>
        void __InitComponentRuntime()
        {
            // Must come first, because FindByName can only find elements once the XAML has been
            // loaded into this page.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::BrabeBex.Presentation.ClubsAndTrips.WaitingListClubsAndTripsContentPage));
            navigationGrid = this.FindByName<global::Xamarin.Forms.Grid>("navigationGrid");
            btnBack = this.FindByName<global::Xamarin.Forms.Button>("btnBack");
            headingLabel = this.FindByName<global::Xamarin.Forms.Label>("headingLabel");
            lblNoDataFound = this.FindByName<global::Xamarin.Forms.Label>("lblNoDataFound");
            scrollViewParent = this.FindByName<global::Xamarin.Forms.ScrollView>("scrollViewParent");
            lblClubName = this.FindByName<global::Xamarin.Forms.Label>("lblClubName");
            lblCost = this.FindByName<global::Xamarin.Forms.Label>("lblCost");
            lblType = this.FindByName<global::Xamarin.Forms.Label>("lblType");
            lblTypeValue = this.FindByName<global::Xamarin.Forms.Label>("lblTypeValue");
            lblMainTeacher = this.FindByName<global::Xamarin.Forms.Label>("lblMainTeacher");
            lblMainTeacherValue = this.FindByName<global::Xamarin.Forms.Label>("lblMainTeacherValue");
            gridDay = this.FindByName<global::Xamarin.Forms.Grid>("gridDay");
            lblDay = this.FindByName<global::Xamarin.Forms.Label>("lblDay");
            lblDayValue = this.FindByName<global::Xamarin.Forms.Label>("lblDayValue");
            gridStartTime = this.FindByName<global::Xamarin.Forms.Grid>("gridStartTime");
            lblStartTime = this.FindByName<global::Xamarin.Forms.Label>("lblStartTime");
            lblStartTimeValue = this.FindByName<global::Xamarin.Forms.Label>("lblStartTimeValue");
            gridSessionTime = this.FindByName<global::Xamarin.Forms.Grid>("gridSessionTime");
            lblSessionTime = this.FindByName<global::Xamarin.Forms.Label>("lblSessionTime");
            lblSessionTimeValue = this.FindByName<global::Xamarin.Forms.Label>("lblSessionTimeValue");
            gridPlaces = this.FindByName<global::Xamarin.Forms.Grid>("gridPlaces");
            lblPlaces = this.FindByName<global::Xamarin.Forms.Label>("lblPlaces");
            lblPlacesValue = this.FindByName<global::Xamarin.Forms.Label>("lblPlacesValue");
            gridSpacesAvailable = this.FindByName<global::Xamarin.Forms.Grid>("gridSpacesAvailable");
            lblSpacesAvailable = this.FindByName<global::Xamarin.Forms.Label>("lblSpacesAvailable");
            lblSpacesAvailableValue = this.FindByName<global::Xamarin.Forms.Label>("lblSpacesAvailableValue");
            lblPupil = this.FindByName<global::Xamarin.Forms.Label>("lblPupil");
            lblPupilValue = this.FindByName<global::Xamarin.Forms.Label>("lblPupilValue");
            lblDescription = this.FindByName<global::Xamarin.Forms.Label>("lblDescription");
            lblDescriptionValue = this.FindByName<global::Xamarin.Forms.Label>("lblDescriptionValue");
            instalmentHeaderGrid = this.FindByName<global::Xamarin.Forms.Grid>("instalmentHeaderGrid");
            clubInstalmentsListView = this.FindByName<global::Xamarin.Forms.ListView>("clubInstalmentsListView");
            stackRunningBalanceKey = this.FindByName<global::Xamarin.Forms.StackLayout>("stackRunningBalanceKey");
            listviewRunningBalanceKey = this.FindByName<global::Xamarin.Forms.ListView>("listviewRunningBalanceKey");
            stackCalendarSelect = this.FindByName<global::Xamarin.Forms.StackLayout>("stackCalendarSelect");
            lblCalendar = this.FindByName<global::Xamarin.Forms.Label>("lblCalendar");
            lblErol = this.FindByName<global::Xamarin.Forms.Label>("lblErol");
            gridCalendar = this.FindByName<global::Xamarin.Forms.Grid>("gridCalendar");
            lblPref = this.FindByName<global::Xamarin.Forms.Label>("lblPref");
            btnAddToBasket = this.FindByName<global::Xamarin.Forms.Button>("btnAddToBasket");
            btnEnrollNow = this.FindByName<global::Xamarin.Forms.Button>("btnEnrollNow");
            btnRunningClub = this.FindByName<global::Xamarin.Forms.Button>("btnRunningClub");
            btnAddToWaitingList = this.FindByName<global::Xamarin.Forms.Button>("btnAddToWaitingList");
            gridInstalmentBtn = this.FindByName<global::Xamarin.Forms.Grid>("gridInstalmentBtn");
            btnAddDeposit = this.FindByName<global::Xamarin.Forms.Button>("btnAddDeposit");
            btnAddFullAmount = this.FindByName<global::Xamarin.Forms.Button>("btnAddFullAmount");
        }

        /// <summary>
        /// Produces one instalment row per call, so each list item gets its own controls.
        /// </summary>
        private sealed class InstalmentDataTemplate
        {
            internal object[] parentValues;
            /// <summary>
            /// Owning page, read only by FindStaticResource. If it is left null, the font lookup
            /// skips page resources and goes straight to application resources.
            /// </summary>
            internal WaitingListClubsAndTripsContentPage root;

            public InstalmentDataTemplate()
            {
            }

            /// <summary>
            /// Returns a new cell each time, which lets the list view recycle or create rows
            /// independently; labels bind to whatever object becomes the cell's BindingContext.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                // Gives each cell its own name scope, so names inside a row cannot clash with
                // names registered on the page or in other rows.
                NameScope.SetNameScope(cell, new Xamarin.Forms.Internals.NameScope());

                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Star widths split the row 6:5:5. On a 320-unit-wide row that is 120, 100 and 100
                // units for title, due date and amount.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });

                var lblInstalmentTitle = CreateLabel(0, new Binding("InstalmentTitle"), TextAlignment.Start, LayoutOptions.Start);
                grid.Children.Add(lblInstalmentTitle);

                // Shows the date as two-digit day, two-digit month and four-digit year with
                // slashes. A null due date renders as empty text instead of a blank format.
                var dueDateBinding = new Binding("InstalmentDueDate", stringFormat: "{0:dd/MM/yyyy}") { TargetNullValue = "" };
                var lblInstalmentDueDate = CreateLabel(1, dueDateBinding, TextAlignment.Center, LayoutOptions.Center);
                grid.Children.Add(lblInstalmentDueDate);

                // Prefixes a pound sign and uses the N numeric format, so under a culture with
                // comma grouping and two decimals, 1234.5 shows as "£ 1,234.50".
                var amountBinding = new Binding("InstalmentAmount", stringFormat: "£ {00:N}");
                var lblInstalmentAmount = CreateLabel(2, amountBinding, TextAlignment.End, LayoutOptions.End);
                grid.Children.Add(lblInstalmentAmount);

                cell.View = grid;
                return cell;
            }

            /// <summary>
            /// Shared builder for the three row labels: all sit in row 0 with the same margin,
            /// colour and font, and only column, binding and alignment differ.
            /// </summary>
            private Label CreateLabel(int column, BindingBase textBinding, TextAlignment textAlignment, LayoutOptions horizontalOptions)
            {
                // The 15-unit top margin spaces rows apart. If the FontSemiBold resource is
                // missing or is not a string, the cast yields null and the label keeps the default
                // font.
                var label = new Label
                {
                    Margin = new Thickness(0, 15, 0, 0),
                    TextColor = Color.FromRgb(78, 78, 78),
                    FontFamily = FindStaticResource("FontSemiBold") as string,
                    HorizontalTextAlignment = textAlignment,
                    HorizontalOptions = horizontalOptions
                };
                // Row and column are attached properties, so setting them before the caller adds
                // the label decides where the grid places it.
                Grid.SetRow(label, 0);
                Grid.SetColumn(label, column);
                // The binding stays unresolved until the cell gets its BindingContext from the
                // list item.
                label.SetBinding(Label.TextProperty, textBinding);
                return label;
            }

            /// <summary>
            /// Looks up a resource by key in page resources first, so a page-level key overrides an
            /// application-level key with the same name.
            /// </summary>
            private object FindStaticResource(string key)
            {
                object value;
                if (root != null && root.Resources != null && root.Resources.TryGetValue(key, out value))
                    return value;
                // Falls back to the running application's resources, covering styles defined
                // app-wide.
                if (Xamarin.Forms.Application.Current != null && Xamarin.Forms.Application.Current.Resources != null
                    && Xamarin.Forms.Application.Current.Resources.TryGetValue(key, out value))
                    return value;
                // Null means the key was found in neither dictionary; callers must accept a null
                // result.
                return null;
            }
        }

        private sealed partial class RunningBalanceKeyDataTemplate
        {
            internal object[] parentValues;
            /// <summary>
            /// Owning page reference, declared alongside parentValues with the same shape as the
            /// instalment template's fields.
            /// </summary>
            internal WaitingListClubsAndTripsContentPage root;

            public RunningBalanceKeyDataTemplate()
            {
            }
        }
    }
}
