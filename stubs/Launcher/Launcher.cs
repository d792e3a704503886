// Stands in for the phone's launcher and screen: starts the main activity as Android does, prints the shown
// page as text and takes typed touches from stdin, one command a line (see Help below).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

static class Launcher
{
    const string Help = "commands: show, menu, go ROUTE|TITLE, tap TEXT, type NAME TEXT, pick NAME ITEM, toggle NAME, clear NAME, "
        + "answer BUTTON (for the next dialog), back, sleep, resume, push MESSAGE, quit";
    const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

    static Abfallkalender.Droid.MainActivity _activity;
    static readonly List<(Element Element, string Text)> Shown = new();             // the last screen, in order
    static readonly Dictionary<Element, (Element List, object Item)> ItemViews = new(); // item views built from templates
    static readonly Dictionary<(Element List, object Item), Element> Realized = new();   // kept as a list keeps its rows

    static void Main()
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        Do("start", () =>
        {
            _activity = new Abfallkalender.Droid.MainActivity();
            _activity.PerformCreate(null);
            _activity.PerformStart();
            _activity.PerformResume();
        });
        Do("show", PrintPage);
        for (string line; (line = Console.ReadLine()) != null;)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            var parts = line.Split(' ', 2);
            string command = parts[0], arg = parts.Length > 1 ? parts[1].Trim() : "";
            if (command == "quit") break;
            Do(command, () => Execute(command, arg));
            if (command != "menu" && command != "answer") Do("show", PrintPage);
        }
    }

    /// <summary>Runs a step on the UI thread, prints its exception, then waits until the app has settled.</summary>
    static void Do(string what, Action action)
    {
        try { Looper.Run(action); }
        catch (TimeoutException e) { Console.WriteLine(e.Message); Environment.Exit(1); }
        catch (Exception e)
        {
            var cause = e is TargetInvocationException { InnerException: { } inner } ? inner : e;
            Console.WriteLine($"unhandled exception: {cause.GetType().Name}: {cause.Message}");
            Console.Error.WriteLine(e);
        }
        if (!Looper.WaitIdle(TimeSpan.FromMilliseconds(200), TimeSpan.FromSeconds(20)))
            Console.WriteLine($"({what}: the app is still busy after 20 s)");
    }

    static void Execute(string command, string arg)
    {
        var shell = Application.Current.MainPage as Shell;
        switch (command)
        {
            case "show": break;
            case "menu":
                foreach (var item in shell.Items.Where(i => !(i is TabBar) && Shell.GetFlyoutItemIsVisible(i)))
                    Console.WriteLine((item == shell.CurrentItem ? "* " : "  ") + item.Title);
                break;
            case "go":
                var flyoutItem = shell.Items.FirstOrDefault(i => i.Title == arg && Shell.GetFlyoutItemIsVisible(i));
                if (flyoutItem != null) ((IShellController)shell).OnFlyoutItemSelected(flyoutItem);
                else Await(shell.GoToAsync(IsShellRoute(shell, arg) ? "//" + arg : arg));
                break;
            case "tap": Tap(arg); break;
            case "type": WithNamed(arg, TypeInto); break;
            case "pick": WithNamed(arg, Pick); break;
            case "toggle": // the switch named NAME, or the one in the first list item that shows NAME and holds one
                var element = ItemViews.Keys.FirstOrDefault(v => Within(v).Any(c => TextOf(c) == arg) && Within(v).Any(c => Toggle(c) != null)) is Element row
                    ? Within(row).First(c => Toggle(c) != null) : Named(arg);
                var toggle = Toggle(element) ?? throw new InvalidOperationException(arg + " has nothing to toggle");
                toggle.SetValue(element, !(toggle.GetValue(element) as bool? ?? false));
                break;
            case "clear": // the clear icon of the field named NAME: its text is emptied, then its ClearIconCommand runs
                var field = Named(arg);
                SetProperty(field, "Text", null);
                (Get(field, "ClearIconCommand") as ICommand)?.Execute(null);
                break;
            case "answer": FormsAppCompatActivity.DialogAnswers.Enqueue(arg); break;
            case "back": _activity.OnBackPressed(); break;
            // When the app goes to the background or the screen turns off, Android follows onPause
            // with onStop, and on return it runs onRestart and onStart before onResume; here sleep
            // raises only the pause and resume raises only the resume.
            case "sleep": _activity.PerformPause(); break;
            case "resume": _activity.PerformResume(); break;
            case "push": Plugin.FirebasePushNotification.FirebasePushNotificationManager.Receive(arg); break;
            default: Console.WriteLine(Help); break;
        }
    }

    static async void Await(System.Threading.Tasks.Task task) => await task;

    static bool IsShellRoute(Shell shell, string route) => !route.Contains('/') && shell.Items
        .SelectMany(i => i.Items.SelectMany(s => s.Items.Select(c => (BaseShellItem)c).Append(s)).Append(i))
        .Any(e => e.Route == route);

    // ---- the screen ----

    static Page CurrentPage()
    {
        var main = Application.Current.MainPage;
        return main.Navigation.ModalStack.LastOrDefault() ?? (main is Shell shell ? shell.CurrentPage : main);
    }

    static void PrintPage()
    {
        Shown.Clear();
        ItemViews.Clear();
        var page = CurrentPage();
        if (page == null) { Console.WriteLine("== (no page) =="); return; }
        Element titled = page;
        while (titled != null && string.IsNullOrEmpty((titled as Page)?.Title ?? (titled as BaseShellItem)?.Title)) titled = titled.Parent;
        Console.WriteLine($"== {(titled as Page)?.Title ?? (titled as BaseShellItem)?.Title} ({page.GetType().Name}) ==");
        foreach (var item in page.ToolbarItems)
        {
            Console.WriteLine($"  [toolbar] {item.Text}");
            Shown.Add((item, item.Text));
        }
        foreach (var child in ((IElementController)page).LogicalChildren) Print(child, 1);
    }

    static void Print(Element e, int depth)
    {
        if (e is VisualElement v && !v.IsVisible) return;
        string text = TextOf(e), description = Describe(e, text);
        if (description != null)
        {
            Console.WriteLine(new string(' ', 2 * depth) + description);
            Shown.Add((e, text ?? ""));
            depth++;
        }
        if (Get(e, "ItemsSource") is IEnumerable items && Get(e, "ItemTemplate") is DataTemplate template)
            foreach (var item in items)
            {
                if (!Realized.TryGetValue((e, item), out var view)) Realized[(e, item)] = view = BuildItem(e, template, item);
                ItemViews[view] = (e, item);
                Print(view, depth);
            }
        var children = ((IElementController)e).LogicalChildren.AsEnumerable();
        if (e is ViewCell cell && cell.View != null && !children.Contains(cell.View)) children = children.Append(cell.View);
        if (e is SwipeView swipe) children = children.Concat(swipe.LeftItems.Concat(swipe.RightItems).OfType<Element>());
        foreach (var child in children.ToList()) Print(child, depth);
    }

    /// <summary>Builds an item's view through the list's own template (a selector picks it), bound to the item, once per list and item.</summary>
    static Element BuildItem(Element list, DataTemplate template, object item)
    {
        if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, list);
        var view = (Element)template.CreateContent();
        view.BindingContext = item;
        view.Parent = list;
        return view;
    }

    static string TextOf(Element e) => e switch
    {
        Page => null,
        Label label => label.FormattedText?.ToString() ?? label.Text,
        Button button when string.IsNullOrEmpty(button.Text) && button.ImageSource is FileImageSource image => image.File,
        _ => Get(e, "Text") as string,
    };

    static string Describe(Element e, string text)
    {
        var parts = new List<string>();
        if (text != null) parts.Add(Quote(text));
        foreach (var name in new[] { "Detail", "LabelText", "Placeholder", "PlaceholderText" })
            if (Get(e, name) is string s && s.Length > 0) parts.Add($"{name.ToLowerInvariant()} {Quote(s)}");
        foreach (var name in new[] { "IsToggled", "IsOn", "IsChecked" })
            if (Property(e, name)?.PropertyType is Type t && (t == typeof(bool) || t == typeof(bool?)))
                parts.Add(Get(e, name) as bool? == true ? "on" : "off");
        if (e is DatePicker date) parts.Add(date.Date.ToString("dd.MM.yyyy"));
        if (Get(e, "Value") is double value) parts.Add("value " + value);
        if (e is WebView web) parts.Add("url " + (web.Source as UrlWebViewSource)?.Url);
        if (e is Syncfusion.SfMaps.XForms.SfMaps map) parts.AddRange(map.Layers.Select(l => $"centre {l.GeoCoordinates.X}; {l.GeoCoordinates.Y}"));
        if (!(e is ListView) && (Get(e, "SelectedItem") ?? Get(e, "ChosenSuggestion")) is object selected)
            parts.Add("selected " + Quote(ItemText(e, selected)));
        // the choices a combo or picker offers; an autocomplete offers the suggestions for its text
        bool suggests = Property(e, "Suggestions") != null;
        var choices = suggests ? Get(e, "Suggestions") as IEnumerable
            : e is Picker picker && picker.ItemsSource == null ? picker.Items
            : Get(e, "ItemTemplate") == null ? Get(e, "ItemsSource") as IEnumerable : null;
        if (choices != null) parts.Add((suggests ? "suggestions: " : "items: ")
            + string.Join(" | ", choices.Cast<object>().Select(i => Quote(ItemText(e, i)))));
        if (parts.Count == 0 && Get(e, "ItemTemplate") == null) return null;
        string elementName = NameOf(e);
        return string.Join(" ", parts.Prepend(e.GetType().Name + (elementName != null ? $"[{elementName}]" : "")));
    }

    /// <summary>An item as a combo shows it: its DisplayMember, its own ToString, else its simple properties.</summary>
    static string ItemText(Element list, object item)
    {
        if (item == null) return "";
        var member = (Get(list, "DisplayMember") ?? Get(list, "DisplayMemberPath")) as string;
        if (!string.IsNullOrEmpty(member)) return Get(item, member)?.ToString() ?? "";
        if (list is Picker picker && picker.ItemDisplayBinding is Binding binding && binding.Path != null)
            return Get(item, binding.Path)?.ToString() ?? "";
        var type = item.GetType();
        if (type.IsPrimitive || item is string || type.GetMethod("ToString", Type.EmptyTypes).DeclaringType != typeof(object))
            return item.ToString();
        return "{" + string.Join(", ", type.GetProperties().Where(p => p.GetIndexParameters().Length == 0
            && (p.PropertyType.IsPrimitive || p.PropertyType == typeof(string) || p.PropertyType == typeof(DateTime)))
            .Select(p => $"{p.Name}={p.GetValue(item)}").Take(4)) + "}";
    }

    static string Quote(string s) => "\"" + s + "\"";

    // ---- finding and touching ----

    static void Tap(string text)
    {
        var target = Shown.FirstOrDefault(s => s.Text == text).Element
            ?? Shown.FirstOrDefault(s => string.Equals(s.Text, text, StringComparison.OrdinalIgnoreCase)).Element
            ?? Shown.FirstOrDefault(s => s.Text.Contains(text, StringComparison.OrdinalIgnoreCase)).Element
            ?? throw new InvalidOperationException($"nothing shows \"{text}\"");
        if (target is MenuItem menuItem) { ((IMenuItemController)menuItem).Activate(); return; }
        for (var e = target; e != null && !(e is Page); e = e.Parent)
        {
            if (Click(e)) return;
            var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tap != null) { tap.SendTapped((View)e); return; }
            if (ItemViews.TryGetValue(e, out var entry)) { Select(entry.List, entry.Item, e); return; }
        }
        throw new InvalidOperationException($"\"{text}\" does not react to a tap");
    }

    /// <summary>A button's click: its Clicked event and Command, as a touch raises them.</summary>
    static bool Click(Element e)
    {
        if (e is IButtonController button) { button.SendClicked(); return true; }
        if (e is SwipeItemView swipeItem) { swipeItem.OnInvoked(); return true; }
        var clicked = Field(e.GetType(), "Clicked");
        if (clicked == null) return false;
        (clicked.GetValue(e) as EventHandler)?.Invoke(e, EventArgs.Empty);
        if (Get(e, "Command") is ICommand command && command.CanExecute(Get(e, "CommandParameter")))
            command.Execute(Get(e, "CommandParameter"));
        return true;
    }

    /// <summary>A list item touched: a ListView taps its row; other lists get the item selected and their TapCommand.</summary>
    static void Select(Element list, object item, Element view)
    {
        if (list is ListView listView)
        {
            int index = listView.ItemsSource.Cast<object>().ToList().IndexOf(item);
            listView.NotifyRowTapped(index, view as Cell ?? view.Parent as Cell);
            return;
        }
        if (Property(list, "SelectedItem")?.CanWrite == true) SetProperty(list, "SelectedItem", item);
        if (Get(list, "TapCommand") is ICommand tapCommand && tapCommand.CanExecute(item)) tapCommand.Execute(item);
    }

    static void Pick(Element list, string text)
    {
        var items = (Get(list, "ItemsSource") as IEnumerable ?? (list as Picker)?.Items)?.Cast<object>().ToList()
            ?? throw new InvalidOperationException("it has no items");
        var item = items.FirstOrDefault(i => ItemText(list, i) == text)
            ?? items.FirstOrDefault(i => ItemText(list, i).Contains(text, StringComparison.OrdinalIgnoreCase))
            ?? ItemViews.Where(v => v.Value.List == list && Shown.Any(s => s.Text == text && IsWithin(s.Element, v.Key)))
                .Select(v => v.Value.Item).FirstOrDefault()
            ?? throw new InvalidOperationException($"no item \"{text}\"");
        var choice = new[] { "SelectedItem", "ChosenSuggestion" }.Select(n => Property(list, n)).FirstOrDefault(p => p?.CanWrite == true);
        if (choice != null) choice.SetValue(list, item);
        else SetProperty(list, "SelectedIndex", items.IndexOf(item));
    }

    /// <summary>Text into a field; a control without Text takes the number as its Value (a slider's drag) or the day as its SelectedDate (a tap on a day cell).</summary>
    static void TypeInto(Element e, string text)
    {
        if (Property(e, "Text") != null) SetProperty(e, "Text", text);
        else if (Property(e, "Value")?.PropertyType == typeof(double)) SetProperty(e, "Value", double.Parse(text, System.Globalization.CultureInfo.InvariantCulture));
        else SetProperty(e, "SelectedDate", (DateTime?)DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture));
    }

    static void WithNamed(string arg, Action<Element, string> action)
    {
        var parts = arg.Split(' ', 2);
        action(Named(parts[0]), parts.Length > 1 ? parts[1] : "");
    }

    /// <summary>An element by its x:Name, the page's field of that name, or its StyleId or AutomationId.</summary>
    static Element Named(string name)
    {
        var page = CurrentPage();
        var found = page.FindByName<Element>(name);
        for (var type = page.GetType(); found == null && type.Assembly != typeof(Page).Assembly; type = type.BaseType)
            found = type.GetField(name, Members | BindingFlags.DeclaredOnly)?.GetValue(page) as Element;
        return found ?? Shown.Select(s => s.Element).Concat(ItemViews.Keys.SelectMany(Within)).FirstOrDefault(e => e.StyleId == name || e.AutomationId == name)
            ?? throw new InvalidOperationException($"no element named {name}");
    }

    static string NameOf(Element e)
    {
        if (e.StyleId != null) return e.StyleId;
        var page = CurrentPage();
        for (var type = page.GetType(); type.Assembly != typeof(Page).Assembly; type = type.BaseType)
            foreach (var field in type.GetFields(Members | BindingFlags.DeclaredOnly))
                if (ReferenceEquals(field.GetValue(page), e)) return field.Name;
        return null;
    }

    static IEnumerable<Element> Within(Element e) => ((IElementController)e).LogicalChildren.SelectMany(Within).Prepend(e);

    static PropertyInfo Toggle(Element e) =>
        new[] { "IsToggled", "IsOn", "IsChecked" }.Select(n => Property(e, n)).FirstOrDefault(p => p != null && p.CanWrite);

    static bool IsWithin(Element e, Element root)
    {
        for (; e != null; e = e.Parent) if (e == root) return true;
        return false;
    }

    /// <summary>A public property by name; a property hidden by `new` in a subclass gives the subclass's.</summary>
    static PropertyInfo Property(object o, string name) =>
        o.GetType().GetProperties().FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
    static object Get(object o, string name) => Property(o, name)?.GetValue(o);
    static void SetProperty(object o, string name, object value) =>
        (Property(o, name) ?? throw new InvalidOperationException($"{o.GetType().Name} has no {name}")).SetValue(o, value);

    static FieldInfo Field(Type type, string name)
    {
        for (; type != null; type = type.BaseType)
            if (type.GetField(name, Members | BindingFlags.DeclaredOnly) is FieldInfo f && f.FieldType == typeof(EventHandler)) return f;
        return null;
    }
}
