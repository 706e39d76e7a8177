// Stand-in for Xamarin.Forms' Android renderers: prints the current page as text and takes one
// command a line. It sends the page events that the renderers send: Appearing to the page shown,
// Disappearing and Appearing when the NavigationPage pushes or pops, and the hardware back button.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Xamarin.Forms.Platform.Android
{
    public class TextScreen
    {
        readonly Application _application;

        public TextScreen(Application application)
        {
            _application = application;
            if (application.MainPage is NavigationPage navigation)
            {
                navigation.Pushed += (sender, e) =>
                {
                    var stack = navigation.Navigation.NavigationStack;
                    stack[stack.Count - 2].SendDisappearing();
                    e.Page.SendAppearing();
                };
                navigation.Popped += (sender, e) =>
                {
                    e.Page.SendDisappearing();
                    navigation.CurrentPage.SendAppearing();
                };
            }
            application.MainPage.SendAppearing();
        }

        Page currentPage => _application.MainPage is NavigationPage navigation ? navigation.CurrentPage : _application.MainPage;

        /// <summary>
        /// Commands: tap NAME|TEXT, type NAME TEXT, pick NAME ITEM, step NAME VALUE, back, and an empty
        /// line to print again. At the end of input, or when back leaves the app, the app goes to sleep.
        /// </summary>
        public void Run(TextReader input)
        {
            print();
            string line;
            while ((line = input.ReadLine()) != null && execute(line.Trim()))
            {
                print();
            }
            _application.SendSleep();
        }

        bool execute(string line)
        {
            string[] words = line.Split(' ', 3);
            string name = words.Length > 1 ? words[1] : "";
            string value = words.Length > 2 ? words[2] : "";
            switch (words[0])
            {
                case "":
                    break;
                case "back":
                    return _application.MainPage.SendBackButtonPressed();
                case "tap":
                    string target = line.Substring(3).Trim();
                    (views(currentPage).OfType<Button>().FirstOrDefault(b => b.StyleId == target || b.Text == target) ?? missing<Button>(target))?.SendClicked();
                    break;
                case "type":
                    var entry = find<Entry>(name);
                    if (entry != null)
                    {
                        entry.Text = value;
                        // Completed is sent after every typed line, as if the return key always
                        // followed the text, while on a device only that key sends it.
                        entry.SendCompleted();
                    }
                    break;
                case "pick":
                    var view = find<View>(name);
                    if (view is Picker picker)
                    {
                        picker.SelectedItem = value;
                    }
                    else if (view is ListView listView)
                    {
                        // Setting SelectedItem raises ItemSelected but not ItemTapped, which a
                        // finger's tap on a device also raises.
                        listView.SelectedItem = listView.ItemsSource?.Cast<object>().FirstOrDefault(item => item.ToString() == value);
                    }
                    break;
                case "step":
                    var bar = find<View>(name);
                    double number = double.Parse(value, CultureInfo.InvariantCulture);
                    if (bar is Stepper stepper)
                    {
                        // The value is set directly, so it need not be a step of Increment, as the
                        // stepper's buttons make it on a device.
                        stepper.Value = number;
                    }
                    else if (bar is Slider slider)
                    {
                        slider.Value = number;
                    }
                    break;
                default:
                    Console.WriteLine("Commands: tap NAME|TEXT, type NAME TEXT, pick NAME ITEM, step NAME VALUE, back");
                    break;
            }
            return true;
        }

        T find<T>(string name) where T : View
        {
            return views(currentPage).OfType<T>().FirstOrDefault(v => v.StyleId == name) ?? missing<T>(name);
        }

        static T missing<T>(string name) where T : class
        {
            Console.WriteLine($"No {typeof(T).Name} '{name}' on this page");
            return null;
        }

        static IEnumerable<View> views(Element element)
        {
            foreach (Element child in element.LogicalChildren)
            {
                if (child is View view)
                {
                    yield return view;
                }
                if (child is Layout)
                {
                    foreach (View inner in views(child))
                    {
                        yield return inner;
                    }
                }
            }
        }

        void print()
        {
            Page page = currentPage;
            Console.WriteLine($"=== {page.Title} ===");
            foreach (View view in views(page))
            {
                string shows = describe(view);
                if (shows != null)
                {
                    Console.WriteLine(view.StyleId == null ? shows : $"{view.StyleId}: {shows}");
                }
            }
            Console.Write("> ");
        }

        static string describe(View view)
        {
            switch (view)
            {
                case Layout _:
                    return null;
                case Label label:
                    return (label.Text ?? "").TrimEnd().Replace(System.Environment.NewLine, " / ");
                case Button button:
                    return "[" + (string.IsNullOrEmpty(button.Text) ? (button.ImageSource as FileImageSource)?.File : button.Text) + "]";
                case Entry entry:
                    return "<" + entry.Text + ">";
                case Picker picker:
                    return $"{picker.SelectedItem} ({string.Join(", ", picker.Items)})";
                case Slider slider:
                    return $"{slider.Value}/{slider.Maximum}";
                case Stepper stepper:
                    return stepper.Value.ToString(CultureInfo.InvariantCulture);
                case ListView listView:
                    return string.Join(" | ", listView.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>());
                default:
                    return view.GetType().Name;
            }
        }
    }
}
