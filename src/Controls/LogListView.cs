/*
 * A grouped ListView that shows log book entries under date headers and picks an expanded or
 * compact row layout for each entry. The constructor builds both row templates and hands them to a
 * LogDataTemplateSelector, which chooses between them from each item's Template string. It also
 * builds a header template bound to the group key. Tapping the header's add image parses the
 * header text as a date and raises BtnAddClicked with it. A parse failure is reported to App
 * Center Crashes with device and user details instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DalviTec.Helpers;
using DalviTec.Models;
using DalviTec.Views;
using Xamarin.Forms;

namespace DalviTec.Controls
{
    public class LogListView : ListView
    {
        /// <summary>
        /// Carries the date parsed from the text of the tapped group header.
        /// </summary>
        public delegate void BtnAddClickedHandler(DateTime date);
        /// <summary>
        /// Raised only when a header's key text parses as a DateTime; the null-conditional invoke
        /// means having no subscribers is allowed.
        /// </summary>
        public event BtnAddClickedHandler BtnAddClicked;

        /// <summary>
        /// Both templates are built once in the constructor and shared by every row through the
        /// selector.
        /// </summary>
        DataTemplate expandedTemplate;
        DataTemplate compactTemplate;
        /// <summary>
        /// Each group pairs a string key, which the header shows through its Key binding, with that
        /// group's entries.
        /// </summary>
        public ObservableCollection<Grouping<string, LogBookModel>> LogCollection;
        public LogListView()
        {

            // In the expanded layout the subject sits above the full body, which wraps across as
            // many lines as it needs.
            expandedTemplate = new DataTemplate(() =>
            {
                var _subject = new Label
                {
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                _subject.SetBinding(Label.TextProperty, "Subject");
                // Once the binding resolves, DisplayColor replaces the black set in the
                // initializer, and DisplayFormat supplies the bold or italic attributes.
                _subject.SetBinding(Label.TextColorProperty, "DisplayColor");
                _subject.SetBinding(Label.FontAttributesProperty, "DisplayFormat");

                var _message = new Label
                {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.WordWrap

                };

                // Binds the raw Body, while the compact layout binds ConvertedBody instead.
                _message.SetBinding(Label.TextProperty, "Body");
                

                // When Visible is false, only the message is hidden and the subject line stays.
                _message.SetBinding(Label.IsVisibleProperty, "Visible");

                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Children =
                        {
                            _subject,
                              _message

                        },
                        Padding = new Thickness(10, 5, 0, 5),
                        HorizontalOptions = LayoutOptions.FillAndExpand
                      
                    }




                };

            });

            // In the compact layout both subject and message are tail-truncated, so each row keeps
            // a bounded height.
            compactTemplate = new DataTemplate(() =>
            {
                var _subject = new TwoLineLabel
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                };
                _subject.SetBinding(Label.TextProperty, "Subject");
                _subject.SetBinding(Label.TextColorProperty, "DisplayColor");
                _subject.SetBinding(Label.FontAttributesProperty, "DisplayFormat");
              

                var _message = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                };

                // Uses ConvertedBody, not Body, so the text shown here can differ from the
                // expanded row.
                _message.SetBinding(Label.TextProperty, "ConvertedBody");
                _message.SetBinding(Label.IsVisibleProperty, "Visible");
              

                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Children =
                        {
                            _subject,
                             _message

                        },
                        Padding = new Thickness(10, 5, 0, 5),
                        HorizontalOptions = LayoutOptions.FillAndExpand                       
                    }
                };
               
            });

            // The selector is given this control's two templates and is consulted for each item as
            // its row is created.
            ItemTemplate = new LogDataTemplateSelector { expandedTemplate = expandedTemplate, compactTemplate= compactTemplate };
            // Grouping must be enabled for ItemsSource to be read as a set of groups and for
            // GroupHeaderTemplate to be used.
            IsGroupingEnabled = true;
            GroupHeaderTemplate = new DataTemplate(() =>
            {
                var boxViewBottom = new BoxView
                {
                    
                    Color = CustomColor.bluegray_100.ToFormsColor(),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 1
                   
                };

                var lblDate = new Label
                {

                    TextColor = CustomColor.lime_500.ToFormsColor(),
                    FontSize = Xamarin.Forms.Device.GetNamedSize(Xamarin.Forms.NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,                  
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,

                };
                // The tap handler later reads this label's text, so the group key must be a string
                // that DateTime.Parse accepts.
                lblDate.SetBinding(Label.TextProperty, new Binding("Key"));
               

                var imgAdd = new Image
                {

                    Source = "newEntry.png",

                };

                var tapGestureRecognizer = new TapGestureRecognizer();

                // The closure captures the lblDate of this particular header cell, so each header
                // parses its own date.
                tapGestureRecognizer.Tapped += (s, e) =>
                {

                    // A null or empty key skips both parsing and the event, so the tap does
                    // nothing.
                    if (!string.IsNullOrEmpty(lblDate.Text))
                    {
                        try
                        {
                            // Parse follows the current culture; for example, "3/14/2021" parses
                            // under month-first settings but throws under day-first ones, because
                            // 14 is not a valid month.
                            DateTime date = DateTime.Parse(lblDate.Text);                            
                            BtnAddClicked?.Invoke(date);
                        }
                        catch (Exception ex)
                        {
                            // Context sent with the error report, including the header text that
                            // failed to parse and the stack trace.
                            var properties = new Dictionary<string, string> {

                                        { "Location", "Ctor in LogListView page" },
                                        { "UnitID", App.CurrentUnit.MemberID.ToString() },
                                        { "Username", Settings.Username },
                                        { "DeviceID", App.DeviceID  },
                                        { "Device model", App.DeviceModel },

                                        { "lblDate.Text", lblDate.Text },
                                        { "StackTrace", ex.StackTrace },
                            };

                            // The error is recorded and the event is not raised, so a bad key
                            // never surfaces to subscribers.
                            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                        }

                    }

                    return;
                };

                imgAdd.GestureRecognizers.Add(tapGestureRecognizer);

                // The 8-unit vertical padding sets the header height around the date text.
                var dateContainer = new ContentView()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 8, 0, 8),
                    Content = lblDate
                };

                return new ViewCell
                {

                    View = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = CustomColor.gray_200.ToFormsColor(),
                        Spacing = 0,
                        Children =
                        {
                            
                    
                            new StackLayout
                                     {
                                          // A horizontal row: the date container expands to push
                                          // the add image to the right edge, and the 16-unit right
                                          // padding keeps the image off that edge.
                                          Orientation = StackOrientation.Horizontal,
                                         Children = {dateContainer,  imgAdd },
                                        Padding = new Thickness(0,0, 16, 5),
                                         HorizontalOptions = LayoutOptions.FillAndExpand
                                     },
                                     




                        }
                    }

                };
            });
        }
    }

    /// <summary>
    /// Chooses each log row's template from the entry's own Template value.
    /// </summary>
    public class LogDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate expandedTemplate { get; set; }
        public DataTemplate compactTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            DataTemplate selectedTemplate = null;

            // Assumes every item is a LogBookModel; an item of any other type makes this cast
            // throw InvalidCastException.
            var template = ((LogBookModel)item).Template;
            // The match is exact and case-sensitive, so "compact view" or null matches neither
            // case.
            switch (template)
            {
                case "Expanded View":
                    selectedTemplate = expandedTemplate;
                    break;
                case "Compact View":
                    selectedTemplate = compactTemplate;
                    break;
            }
         

            // Returns null for any Template value other than the two listed.
            return selectedTemplate;
        }
    }
}
