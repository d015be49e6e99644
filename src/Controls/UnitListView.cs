/*
 * Shows a checklist of units, where each row pairs a checkbox bound to isSelected with a label
 * bound to MemberName. The list keeps its data in listUnit, which the constructor sets as
 * ItemsSource. Callers add or remove UnitModel items there, and the observable collection keeps
 * the rows in step. When a row's checkbox changes, the list raises CheckboxChecked with that
 * checkbox, so the subscriber can reach the row item through it, for example through its
 * BindingContext.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Messier16.Forms.Controls;
using DalviTec.Models;
using System.ComponentModel;

namespace DalviTec.Controls
{
    public class UnitListView : ListView, INotifyPropertyChanged
    {
        public delegate void CheckBoxChangedHandler(Checkbox checkboxUnit);
        public event CheckBoxChangedHandler CheckboxChecked;

        /// <summary>
        /// The property is get-only, so it cannot be pointed at a different collection. ItemsSource
        /// is set to this same instance.
        /// </summary>
        public ObservableCollection<UnitModel> listUnit { get; } = new ObservableCollection<UnitModel>();

        public DataTemplate cellDataTemplate;

        public UnitListView() : base() 
        {
            ItemsSource = listUnit;

            cellDataTemplate = new DataTemplate( () =>
                                                {
                                                    // The checkbox requests a size of 30 by 30 units and
                                                    // is centered vertically in the row.
                                                    Checkbox checkBoxUnit = new Checkbox
                                                    {
                                                        VerticalOptions = LayoutOptions.CenterAndExpand,
                                                        HeightRequest = 30,
                                                        WidthRequest = 30,
                                                    };
                                                    checkBoxUnit.SetBinding(Checkbox.CheckedProperty, "isSelected");

                                                    // The lambda captures this row's checkbox, so each
                                                    // row raises the list's event with its own checkbox
                                                    // rather than with the sender argument.
                                                    checkBoxUnit.CheckedChanged += (object s, CheckedChangedEventArgs e) =>
                                                    {
                                                        CheckboxChecked?.Invoke(checkBoxUnit);
                                                    };

                                                    Label memberName = new Label
                                                    {
                                                        HorizontalOptions = LayoutOptions.Start,
                                                        VerticalOptions = LayoutOptions.CenterAndExpand,
                                                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                                        LineBreakMode = LineBreakMode.TailTruncation
                                                    };
                                                    memberName.SetBinding(Label.TextProperty, "MemberName");

                                                    // The checkbox and the name sit side by side in a
                                                    // horizontal stack that fills the row width.
                                                    return new ViewCell
                                                    {
                                                        View = new StackLayout()
                                                        {
                                                            Orientation = StackOrientation.Horizontal,
                                                            HorizontalOptions = LayoutOptions.FillAndExpand,

                                                            Children =
                                                            {
                                                                {checkBoxUnit},
                                                                {memberName}
                                                            }
                                                        }
                                                    };
                                                });

            // The template is assigned after ItemsSource, and both are in place once construction
            // finishes.
            ItemTemplate = cellDataTemplate;
        }
    }
}
