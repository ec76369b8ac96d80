/*
 * Builds the row cells for three list views in the popup. Each nested template class creates a
 * fresh ViewCell on every call to LoadDataTemplate. That cell holds a two-column grid with a
 * description label, an image and a transparent button laid over the whole row. The label and
 * image bind to properties of the row's binding context, so the item type must expose the
 * description, ID and Image properties named in the bindings. The button sends taps to a handler
 * on the owning popup through root, passing the item's ID as CommandParameter, so root must be
 * assigned before any cell is built.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BrabeBex.Presentation.DashBoardPages
{
    public partial class DataCollectionPopUpView : PopupPage
    {
        /// <summary>
        /// LoadDataTemplate returns object, not ViewCell, which fits the Func&lt;object&gt; that a
        /// Xamarin.Forms DataTemplate can be constructed from.
        /// </summary>
        sealed class ParamedicTemplate
        {
            internal object[] parentValues;
            /// <summary>
            /// Owning popup whose Paramedic_Item_Clicked handler each row button subscribes to. If
            /// it is null when LoadDataTemplate runs, the Clicked subscription throws instead of
            /// producing a cell.
            /// </summary>
            internal DataCollectionPopUpView root;

            public ParamedicTemplate()
            { }

            /// <summary>
            /// Each call builds a separate grid, set of controls and name scope, so no control
            /// instance is shared between rows.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid { HeightRequest = 80d };
                // Star widths split the row 7:3; on a 300-unit-wide row the label column gets 210
                // units and the image column 90.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

                var descriptionLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(25d, 0d, 0d, 0d),
                    TextColor = Color.Black
                };
                // Explicit row 0 is the grid's only row, since no RowDefinitions are added.
                Grid.SetRow(descriptionLabel, 0);
                Grid.SetColumn(descriptionLabel, 0);
                // The path is resolved against the cell's binding context, the list item; if the
                // item has no such property, the label shows no text.
                descriptionLabel.SetBinding(Label.TextProperty, "ParamedicalSupportTypeDescription");
                grid.Children.Add(descriptionLabel);

                // StyleId and the toggleBtn name registered further down use the same string,
                // giving two ways to locate this image in a cell.
                var toggleBtn = new Image
                {
                    StyleId = "toggleBtn",
                    Scale = 0.9,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // The picture comes from the item's Image property, so changing a row's image
                // means changing that property on the bound item.
                toggleBtn.SetBinding(Image.SourceProperty, "Image");
                Grid.SetColumn(toggleBtn, 1);
                Grid.SetRow(toggleBtn, 0);
                grid.Children.Add(toggleBtn);

                // Added last, so it is drawn above the label and image. Because it is transparent
                // and spans both columns, it catches taps anywhere in the row while leaving the
                // content visible.
                var itemButton = new Button { BackgroundColor = Color.Transparent };
                Grid.SetRow(itemButton, 0);
                Grid.SetColumn(itemButton, 0);
                Grid.SetColumnSpan(itemButton, 2);
                itemButton.Clicked += root.Paramedic_Item_Clicked;
                // No Command is bound, so only the Clicked event reacts; the handler can read the
                // tapped item's ID from the sending button's CommandParameter.
                itemButton.SetBinding(Button.CommandParameterProperty, "ParamedicalSupportTypeID");
                grid.Children.Add(itemButton);

                var cell = new ViewCell();
                // Each cell gets its own scope, so the name toggleBtn can be registered in every
                // row without clashing with other rows.
                var nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);
                ((INameScope)nameScope).RegisterName("toggleBtn", toggleBtn);
                // The grid becomes the cell's content only after all three children have been
                // added.
                cell.View = grid;
                return cell;
            }
        }

        /// <summary>
        /// Same row layout as ParamedicTemplate, bound to MedicalConditionDescription and MedicalConditionID and
        /// wired to MedicalCondition_Item_Clicked.
        /// </summary>
        sealed class MedicalConditionTemplate
        {
            internal object[] parentValues;
            internal DataCollectionPopUpView root;

            public MedicalConditionTemplate()
            { }

            internal object LoadDataTemplate()
            {
                // Same 80-unit height and 7:3 column split as the paramedic rows, so all three
                // lists share one row layout.
                var grid = new Grid { HeightRequest = 80d };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

                var descriptionLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(25d, 0d, 0d, 0d),
                    TextColor = Color.Black
                };
                Grid.SetRow(descriptionLabel, 0);
                Grid.SetColumn(descriptionLabel, 0);
                descriptionLabel.SetBinding(Label.TextProperty, "MedicalConditionDescription");
                grid.Children.Add(descriptionLabel);

                var toggleBtn = new Image
                {
                    StyleId = "toggleBtn",
                    Scale = 0.9,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                toggleBtn.SetBinding(Image.SourceProperty, "Image");
                Grid.SetColumn(toggleBtn, 1);
                Grid.SetRow(toggleBtn, 0);
                grid.Children.Add(toggleBtn);

                var itemButton = new Button { BackgroundColor = Color.Transparent };
                Grid.SetRow(itemButton, 0);
                Grid.SetColumn(itemButton, 0);
                Grid.SetColumnSpan(itemButton, 2);
                // root must be set before this runs, as in ParamedicTemplate.
                itemButton.Clicked += root.MedicalCondition_Item_Clicked;
                // Here the CommandParameter carries a medical condition ID, so the handler
                // receives IDs from this item type only.
                itemButton.SetBinding(Button.CommandParameterProperty, "MedicalConditionID");
                grid.Children.Add(itemButton);

                var cell = new ViewCell();
                // A separate scope per cell again keeps the repeated toggleBtn name unique within
                // each row.
                var nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);
                ((INameScope)nameScope).RegisterName("toggleBtn", toggleBtn);
                cell.View = grid;
                return cell;
            }
        }

        /// <summary>
        /// Same row layout as ParamedicTemplate, bound to DisabilityDescription and DisabilityID and wired to
        /// Disability_Item_Clicked.
        /// </summary>
        sealed class DisabilityTemplate
        {
            internal object[] parentValues;
            internal DataCollectionPopUpView root;

            public DisabilityTemplate()
            { }

            internal object LoadDataTemplate()
            {
                // Same 80-unit height and 7:3 column split as the other two templates.
                var grid = new Grid { HeightRequest = 80d };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

                var descriptionLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(25d, 0d, 0d, 0d),
                    TextColor = Color.Black
                };
                Grid.SetRow(descriptionLabel, 0);
                Grid.SetColumn(descriptionLabel, 0);
                descriptionLabel.SetBinding(Label.TextProperty, "DisabilityDescription");
                grid.Children.Add(descriptionLabel);

                var toggleBtn = new Image
                {
                    StyleId = "toggleBtn",
                    Scale = 0.9,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                toggleBtn.SetBinding(Image.SourceProperty, "Image");
                Grid.SetColumn(toggleBtn, 1);
                Grid.SetRow(toggleBtn, 0);
                grid.Children.Add(toggleBtn);

                var itemButton = new Button { BackgroundColor = Color.Transparent };
                Grid.SetRow(itemButton, 0);
                Grid.SetColumn(itemButton, 0);
                Grid.SetColumnSpan(itemButton, 2);
                // root must be set before this runs, as in ParamedicTemplate.
                itemButton.Clicked += root.Disability_Item_Clicked;
                // The CommandParameter here carries a disability ID, which is what
                // Disability_Item_Clicked can read from the sender.
                itemButton.SetBinding(Button.CommandParameterProperty, "DisabilityID");
                grid.Children.Add(itemButton);

                var cell = new ViewCell();
                // A separate scope per cell again keeps the repeated toggleBtn name unique within
                // each row.
                var nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);
                ((INameScope)nameScope).RegisterName("toggleBtn", toggleBtn);
                cell.View = grid;
                return cell;
            }
        }

        sealed partial class sf
        {
            internal object[] parentValues;
            /// <summary>
            /// Has the same parentValues and root pair of fields as the three template classes.
            /// </summary>
            internal DataCollectionPopUpView root;

            public sf()
            { }
        }
    }
}
