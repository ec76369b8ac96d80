/*
 * Builds one row of a language list as a Xamarin.Forms ViewCell for the DataCollectionPopUpView
 * popup. The row is a three-column Grid: a language picker, a language-type picker and a cancel
 * icon. Each picker sits in the same cell as a StackLayout showing a gray label and a drop-down
 * arrow. The picker's text and background are transparent, so the label shows the bound text while
 * taps reach the picker. Both pickers and the icon's tap gesture send their events to handlers on
 * the owning popup.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
namespace BrabeBex.Presentation.DashBoardPages {
    public partial class DataCollectionPopUpView : global::Rg.Plugins.Popup.Pages.PopupPage {
        private sealed partial class LanguageTemplate {
            /// <summary>
            /// Owning popup whose Picker_SelectedIndexChanged and Tapped_Gesture handlers are wired
            /// up below; it must be set before LoadDataTemplate runs, or the first handler
            /// subscription throws NullReferenceException.
            /// </summary>
            internal DataCollectionPopUpView root;
            /// <summary>
            /// Creates a new, unbound cell on each call; its bindings resolve against whatever row
            /// object the list assigns as the cell's BindingContext.
            /// </summary>
            internal object LoadDataTemplate() {
                ColumnDefinition cm;
                ColumnDefinition cm1;
                ColumnDefinition cm2;
                Label l;
                Image i;
                StackLayout sl;
                Picker p;
                Label l1;
                Image i1;
                StackLayout sl1;
                Picker p1;
                TapGestureRecognizer tg;
                Image i2;
                Grid g;
                ViewCell vc;
                g = new Grid();
                cm = new ColumnDefinition();
                // Star widths 5.5, 3.75 and 0.75 share the width left after padding in the ratio
                // 55%, 37.5% and 7.5%; for example, a 400-wide row loses 10 on each side, leaving
                // 380, which splits into 209, 142.5 and 28.5.
                cm.Width = new GridLength(5.5d, GridUnitType.Star);
                g.ColumnDefinitions.Add(cm);
                cm1 = new ColumnDefinition();
                cm1.Width = new GridLength(3.75d, GridUnitType.Star);
                g.ColumnDefinitions.Add(cm1);
                cm2 = new ColumnDefinition();
                cm2.Width = new GridLength(0.75d, GridUnitType.Star);
                g.ColumnDefinitions.Add(cm2);
                sl = new StackLayout();
                // Same light gray fill as the type column's StackLayout, so the two fields look
                // alike.
                sl.BackgroundColor = new global::Xamarin.Forms.Color(0.9647058844566345d, 0.9647058844566345d, 0.9647058844566345d, 1d);
                sl.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                sl.Orientation = global::Xamarin.Forms.StackOrientation.Horizontal;
                // Shares row 0, column 0 with the picker added later; the picker is added after
                // this layout, so it lies on top.
                Grid.SetRow(sl, 0);
                Grid.SetColumn(sl, 0);
                l = new Label();
                l.VerticalTextAlignment = TextAlignment.Center;
                l.TextColor = global::Xamarin.Forms.Color.Gray;
                // Shows the row's LanguageName; the picker over it hides its own text, so this
                // label is what the user reads.
                l.SetBinding(Label.TextProperty, "LanguageName");
                l.Margin = new global::Xamarin.Forms.Thickness(5d, 0d, 0d, 0d);
                l.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                l.HeightRequest = 50d;
                ((global::System.Collections.Generic.ICollection<View>)sl.Children).Add(l);
                i = new Image();
                // Decorative arrow that makes the transparent picker on top look like a drop-down.
                i.Source = ImageSource.FromFile("messageDropDown.png");
                i.BackgroundColor = global::Xamarin.Forms.Color.Transparent;
                i.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                i.Margin = new global::Xamarin.Forms.Thickness(0d, 0d, 5d, 0d);
                i.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.End;
                i.WidthRequest = 20d;
                ((global::System.Collections.Generic.ICollection<View>)sl.Children).Add(i);
                ((global::System.Collections.Generic.ICollection<View>)g.Children).Add(sl);
                p = new Picker();
                // Both pickers share this one handler, so the handler gets the same event
                // whichever picker changed.
                p.SelectedIndexChanged += new EventHandler(this.root.Picker_SelectedIndexChanged);
                p.BackgroundColor = global::Xamarin.Forms.Color.Transparent;
                // SelectedIndex and SelectedItem are both bound to the row, to LanguageID and to
                // LanguageDescription.
                p.SetBinding(Picker.SelectedIndexProperty, "LanguageID");
                p.SetBinding(Picker.ItemsSourceProperty, "LanguageList");
                p.ItemDisplayBinding = new Binding("LanguageDescription");
                // Stores the row's ID in ClassId, so the picker that raises the shared event
                // carries the ID of its row.
                p.SetBinding(Element.ClassIdProperty, "ID");
                // When LanguageEditable is false the picker is disabled; the same flag hides the
                // cancel icon below.
                p.SetBinding(VisualElement.IsEnabledProperty, "LanguageEditable");
                p.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                p.VerticalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                // Transparent text and background keep the picker invisible over the label while
                // it still takes taps.
                p.TextColor = global::Xamarin.Forms.Color.Transparent;
                p.SetBinding(Picker.SelectedItemProperty, "LanguageDescription");
                Grid.SetRow(p, 0);
                Grid.SetColumn(p, 0);
                ((global::System.Collections.Generic.ICollection<View>)g.Children).Add(p);
                sl1 = new StackLayout();
                sl1.BackgroundColor = new global::Xamarin.Forms.Color(0.9647058844566345d, 0.9647058844566345d, 0.9647058844566345d, 1d);
                sl1.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                sl1.Orientation = global::Xamarin.Forms.StackOrientation.Horizontal;
                Grid.SetRow(sl1, 0);
                Grid.SetColumn(sl1, 1);
                l1 = new Label();
                l1.VerticalTextAlignment = TextAlignment.Center;
                l1.TextColor = global::Xamarin.Forms.Color.Gray;
                // Type column shows LanguageType and repeats the language column's label, arrow
                // and overlay layout, using the LanguageTypes list.
                l1.SetBinding(Label.TextProperty, "LanguageType");
                l1.Margin = new global::Xamarin.Forms.Thickness(5d, 0d, 0d, 0d);
                l1.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                l1.HeightRequest = 50d;
                ((global::System.Collections.Generic.ICollection<View>)sl1.Children).Add(l1);
                i1 = new Image();
                i1.Source = ImageSource.FromFile("messageDropDown.png");
                i1.BackgroundColor = global::Xamarin.Forms.Color.Transparent;
                i1.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                i1.Margin = new global::Xamarin.Forms.Thickness(0d, 0d, 5d, 0d);
                i1.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.End;
                i1.WidthRequest = 20d;
                ((global::System.Collections.Generic.ICollection<View>)sl1.Children).Add(i1);
                ((global::System.Collections.Generic.ICollection<View>)g.Children).Add(sl1);
                p1 = new Picker();
                // Same handler as the language picker; the ClassId bound below carries the row's
                // ID here as well.
                p1.SelectedIndexChanged += new EventHandler(this.root.Picker_SelectedIndexChanged);
                p1.BackgroundColor = global::Xamarin.Forms.Color.Transparent;
                p1.SetBinding(Picker.SelectedIndexProperty, "LanguageTypeID");
                p1.SetBinding(Picker.ItemsSourceProperty, "LanguageTypes");
                p1.ItemDisplayBinding = new Binding("LanguageTypeDescription");
                p1.SetBinding(Element.ClassIdProperty, "ID");
                p1.SetBinding(VisualElement.IsEnabledProperty, "LanguageEditable");
                p1.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                p1.VerticalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
                p1.TextColor = global::Xamarin.Forms.Color.Transparent;
                p1.SetBinding(Picker.SelectedItemProperty, "LanguageTypeDescription");
                Grid.SetRow(p1, 0);
                Grid.SetColumn(p1, 1);
                ((global::System.Collections.Generic.ICollection<View>)g.Children).Add(p1);
                i2 = new Image();
                // The cancel icon shows only on editable rows, so rows that cannot be edited offer
                // no remove tap.
                i2.SetBinding(VisualElement.IsVisibleProperty, "LanguageEditable");
                i2.Source = ImageSource.FromFile("cancel.png");
                tg = new TapGestureRecognizer();
                tg.Tapped += new EventHandler(this.root.Tapped_Gesture);
                // The path "." binds the parameter to the row object itself, so Tapped_Gesture can
                // read that object from the event's TappedEventArgs.Parameter.
                tg.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                i2.GestureRecognizers.Add(tg);
                Grid.SetRow(i2, 0);
                Grid.SetColumn(i2, 2);
                i2.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.EndAndExpand;
                i2.VerticalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand;
                // Asks for 40 by 40; the EndAndExpand option keeps the icon against the right edge
                // of column 2.
                i2.WidthRequest = 40d;
                i2.HeightRequest = 40d;
                ((global::System.Collections.Generic.ICollection<View>)g.Children).Add(i2);
                // Padding of 10 on every side is taken from the row before the star columns divide
                // the width.
                g.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(10d));
                vc = new ViewCell();
                // Gives each cell its own name scope, so names registered in one row do not clash
                // with names in another row.
                NameScope.SetNameScope(vc, new NameScope());
                vc.View = g;
                return vc;
            }
        }
    }
}
