// Stand-in for the phone's screen (what Xamarin.Forms' Android renderers draw and take touches on): it
// prints the top page as lines of text and finds what the phone's commands touch. Runs on the main thread.
// Lines: "== SCREEN", [BACKGROUND], "TITLE t", "TITLEVIEW <element>", "TOOLBAR ...", "TABS a | [current] | c",
// then one per visible element: Type[#x:Name] and its state ("text", [image file], on/off, yyyy-MM-dd,
// HH:mm, ...), "ROW i: label | label" per ListView item, "WEB text" per WebView line (images [img:FILE],
// links [link: HREF TEXT]), "ALERT title: message [accept] [cancel]", and "== END". Newlines show as \n.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Headless
{
    public static class Screen
    {
        static readonly MethodInfo nameOf = typeof(NameScope).GetMethod("NameOf", BindingFlags.NonPublic | BindingFlags.Instance);

        // The navigation's top page (or MainPage) and the page whose content is on screen (its current tab).
        static Page Top => Device.ShownChain().LastOrDefault(p => !(p is NavigationPage) && (p.Parent is NavigationPage || p.Parent is Application))
                           ?? Device.App?.MainPage;
        static Page Inner => Device.ShownChain().LastOrDefault();

        static MultiPage<Page> Tabs => Device.ShownChain().OfType<MultiPage<Page>>().LastOrDefault();

        static bool TabsHidden(Page tabs) => tabs.GetType().GetProperty("IsHidden")?.GetValue(tabs) is true;

        static View TitleView => NavigationPage.GetTitleView(Top) ?? (Inner != null ? NavigationPage.GetTitleView(Inner) : null);

        static IEnumerable<ToolbarItem> ToolbarItems => Device.ShownChain().Where(p => !(p is NavigationPage)).SelectMany(p => p.ToolbarItems);

        public static string Name(Element e)
        {
            for (Element p = e; p != null; p = p.Parent)
                if (NameScope.GetNameScope(p) is NameScope scope && nameOf?.Invoke(scope, new object[] { e }) is string name)
                    return name;
            if (Top != null && NameScope.GetNameScope(Top) is NameScope top && nameOf?.Invoke(top, new object[] { e }) is string n)
                return n;
            return e.StyleId;
        }

        // Visible elements in tree order (a ListView's rows are not part of it).
        static IEnumerable<Element> Visible(Element e)
        {
            if (e == null || (e is VisualElement v && !v.IsVisible)) yield break;
            yield return e;
            if (e is ListView || e is Page) yield break;
            foreach (var child in ((IElementController)e).LogicalChildren)
                foreach (var d in Visible(child)) yield return d;
        }

        static IEnumerable<Element> OnScreen()
        {
            var all = Visible(TitleView);
            if (Inner is ContentPage page) all = all.Concat(Visible(page.Content));
            return all;
        }

        public static string Render()
        {
            var lines = new List<string> { "== SCREEN" };
            if (Device.Asleep) lines.Add("BACKGROUND the app is not on screen");
            var top = Top;
            lines.Add("TITLE " + top?.Title);
            foreach (var e in Visible(TitleView)) Describe(e, lines, "TITLEVIEW ");
            foreach (var item in ToolbarItems)
                lines.Add($"TOOLBAR {Tag(item, "ToolbarItem")} \"{item.Text}\"" + Img(item.IconImageSource));
            var tabs = Tabs;
            if (tabs != null && !TabsHidden(tabs))
                lines.Add("TABS " + string.Join(" | ", tabs.Children.Select(c => c == tabs.CurrentPage ? "[" + c.Title + "]" : c.Title)));
            if (Inner is ContentPage page)
                foreach (var e in Visible(page.Content)) Describe(e, lines, "");
            foreach (var a in Device.Alerts)
                lines.Add($"ALERT {a.Title}: {a.Message}" + (a.Accept != null ? $" [{a.Accept}]" : "") + (a.Cancel != null ? $" [{a.Cancel}]" : ""));
            lines.Add("== END");
            return string.Join(Environment.NewLine, lines);
        }

        static string Tag(Element e, string type) => Name(e) is string n && n.Length > 0 ? type + "#" + n : type;

        static string Q(string s) => "\"" + OneLine(s) + "\"";

        static string OneLine(string s) => (s ?? "").Replace("\r", "").Replace("\n", "\\n");

        static string ImageFile(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource f: return f.File;
                case UriImageSource u: return u.Uri == null ? null : FileOf(u.Uri.ToString());
                case null: return null;
                default: return "stream";
            }
        }

        static string Img(ImageSource source) => ImageFile(source) is string f ? $" [{f}]" : "";

        static string LabelText(Label l) => l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;

        static void Describe(Element e, List<string> lines, string prefix)
        {
            string tag = Tag(e, e.GetType().Name), off = e is VisualElement ve && !ve.IsEnabled ? " (disabled)" : "";
            switch (e)
            {
                case Label l: lines.Add(prefix + $"{tag} {Q(LabelText(l))}"); break;
                case Button b: lines.Add(prefix + $"{tag} {Q(b.Text)}{Img(b.ImageSource)}{off}"); break;
                case ImageButton ib: lines.Add(prefix + $"{tag}{Img(ib.Source)}{off}"); break;
                case Image i: lines.Add(prefix + $"{tag}{Img(i.Source)}"); break;
                case Entry en: lines.Add(prefix + $"{tag} {Q(en.IsPassword ? new string('•', en.Text?.Length ?? 0) : en.Text)} placeholder={Q(en.Placeholder)}{off}"); break;
                case Editor ed: lines.Add(prefix + $"{tag} {Q(ed.Text)} placeholder={Q(ed.Placeholder)}{off}"); break;
                case Switch s: lines.Add(prefix + $"{tag} {(s.IsToggled ? "on" : "off")}{off}"); break;
                case DatePicker d: lines.Add(prefix + $"{tag} {d.Date:yyyy-MM-dd}{off}"); break;
                case TimePicker t: lines.Add(prefix + $"{tag} {t.Time:hh\\:mm}{off}"); break;
                case Picker p:
                    lines.Add(prefix + $"{tag} selected={p.SelectedIndex} {Q(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "")}{off} items: "
                              + string.Join(" | ", p.Items.Select((item, i) => $"[{i}] {item}")));
                    break;
                case ActivityIndicator a: lines.Add(prefix + $"{tag} {(a.IsRunning ? "running" : "stopped")}"); break;
                case ListView lv:
                    var rows = Items(lv);
                    lines.Add(prefix + $"{tag} {rows.Count} rows" + (lv.IsRefreshing ? " (refreshing)" : ""));
                    for (int i = 0; i < rows.Count; i++) lines.Add($"ROW {i}: " + string.Join(" | ", RowTexts(lv, rows[i]).Select(OneLine)));
                    break;
                case WebView w:
                    lines.Add(prefix + tag);
                    if (w.Source is HtmlWebViewSource html) lines.AddRange(HtmlLines(html.Html).Select(t => "WEB " + t));
                    else if (w.Source is UrlWebViewSource url) lines.Add("WEB url " + url.Url);
                    break;
                default:
                    if (!(e is Layout) && !(e is BoxView) && Name(e) != null) lines.Add(prefix + tag);
                    break;
            }
        }

        static List<object> Items(ListView lv) => lv.ItemsSource?.Cast<object>().ToList() ?? new List<object>();

        // A row as the ListView's renderer builds it: the ItemTemplate's cell bound to the item; its visible Labels.
        static IEnumerable<string> RowTexts(ListView lv, object item)
        {
            var template = lv.ItemTemplate is DataTemplateSelector sel ? sel.SelectTemplate(item, lv) : lv.ItemTemplate;
            if (template == null) return new[] { item?.ToString() };
            var content = template.CreateContent();
            if (content is BindableObject b) b.BindingContext = item;
            switch (content)
            {
                case TextCell tc: return new[] { tc.Text, tc.Detail }.Where(t => !string.IsNullOrEmpty(t));
                case ViewCell vc: content = vc.View; break;
            }
            return Visible(content as Element).OfType<Label>().Select(LabelText).Where(t => !string.IsNullOrEmpty(t));
        }

        static readonly HashSet<string> Blocks = new HashSet<string> { "p", "div", "br", "h1", "h2", "h3", "h4", "h5", "h6", "li", "ul", "ol", "tr", "table", "hr", "section", "article", "header", "footer", "blockquote", "pre" };

        // The file an image URL names; for a script (get_resized_image.php?dir=...) the file it is given.
        static string FileOf(string url)
        {
            var parts = url.Split('#')[0].Split('?', 2);
            var file = parts[0].TrimEnd('/').Split('/').Last();
            var arg = parts.Length > 1 ? parts[1].Split('&').Select(p => Uri.UnescapeDataString(p.Split('=').Last())).LastOrDefault(v => v.Contains('.')) : null;
            return arg != null && file.EndsWith(".php") ? FileOf(arg) : file;
        }

        // The WebView's HTML as lines of text; images (also CSS background images, as the emoji spans use)
        // as [img:FILE], links as [link: HREF TEXT].
        public static List<string> HtmlLines(string html)
        {
            var lines = new List<string>();
            var doc = new HtmlDocument();
            doc.LoadHtml(html ?? "");
            var sb = new StringBuilder();
            void Flush()
            {
                var t = Regex.Replace(sb.ToString(), @"\s+", " ").Trim();
                if (t.Length > 0) lines.Add(t);
                sb.Clear();
            }
            void Walk(HtmlNode n, StringBuilder into, bool inline)
            {
                if (n.NodeType == HtmlNodeType.Text) { into.Append(HtmlEntity.DeEntitize(n.InnerText)); return; }
                if (n.NodeType == HtmlNodeType.Comment) return;
                var name = n.Name.ToLowerInvariant();
                if (name == "script" || name == "style" || name == "head") return;
                bool block = Blocks.Contains(name);
                if (block) { if (inline) into.Append(' '); else Flush(); }
                if (name == "img") into.Append($" [img:{FileOf(n.GetAttributeValue("src", ""))}] ");
                var bg = Regex.Match(n.GetAttributeValue("style", ""), @"background(?:-image)?\s*:[^;]*url\(\s*['""]?([^'"")]+)");
                if (bg.Success) into.Append($" [img:{FileOf(bg.Groups[1].Value)}] ");
                if (name == "a")
                {
                    var text = new StringBuilder();
                    foreach (var c in n.ChildNodes) Walk(c, text, true);
                    into.Append($" [link: {HtmlEntity.DeEntitize(n.GetAttributeValue("href", ""))} {Regex.Replace(text.ToString(), @"\s+", " ").Trim()}] ");
                    return;
                }
                foreach (var c in n.ChildNodes) Walk(c, into, inline);
                if (block && !inline) Flush();
            }
            Walk(doc.DocumentNode, sb, false);
            Flush();
            return lines;
        }

        // ---- what the commands touch ----

        static T Find<T>(string name, Func<T, string[]> keys = null) where T : Element
        {
            var all = OnScreen().OfType<T>().ToList();
            return all.FirstOrDefault(e => Name(e) == name)
                   ?? (keys == null ? null : all.FirstOrDefault(e => keys(e).Contains(name)))
                   ?? throw new PhoneException($"no {typeof(T).Name} '{name}' on screen");
        }

        static void NoAlert()
        {
            if (Device.Alerts.Count > 0) throw new PhoneException("an alert is open: accept or cancel it first");
        }

        static void Enabled(VisualElement e)
        {
            if (!e.IsEnabled) throw new PhoneException($"'{Name(e) ?? e.GetType().Name}' is disabled");
            // Touches pass through an InputTransparent element (and a layout's children, as it cascades).
            for (Element p = e; p is VisualElement v; p = p.Parent)
                if (v.InputTransparent && (p == e || !(p is Layout l) || l.CascadeInputTransparent))
                    throw new PhoneException($"'{Name(e) ?? e.GetType().Name}' takes no touch now (InputTransparent)");
        }

        public static void Tap(string what)
        {
            NoAlert();
            var all = OnScreen().Where(e => e is Button || e is ImageButton).Cast<VisualElement>().ToList();
            string[] Keys(VisualElement e) => e is Button b ? new[] { b.Text, ImageFile(b.ImageSource) } : new[] { ImageFile(((ImageButton)e).Source) };
            var hit = all.FirstOrDefault(e => Name(e) == what) ?? all.FirstOrDefault(e => Keys(e).Contains(what));
            if (hit == null)
            {
                var item = ToolbarItems.FirstOrDefault(t => Name(t) == what || t.Text == what || ImageFile(t.IconImageSource) == what)
                           ?? throw new PhoneException($"nothing to tap named '{what}' on screen");
                if (!item.IsEnabled) throw new PhoneException($"'{what}' is disabled");
                ((IMenuItemController)item).Activate();
                return;
            }
            Enabled(hit);
            if (hit is Button button) { button.SendPressed(); button.SendReleased(); button.SendClicked(); }
            else { var ib = (ImageButton)hit; ib.SendPressed(); ib.SendReleased(); ib.SendClicked(); }
        }

        public static void Type(string name, string text)
        {
            NoAlert();
            var input = Find<InputView>(name, e => new[] { (e as Entry)?.Placeholder ?? (e as Editor)?.Placeholder });
            Enabled(input);
            if (input is Entry entry) entry.Text = text;
            else if (input is Editor editor) editor.Text = text;
            else throw new PhoneException($"'{name}' is no Entry or Editor");
        }

        public static void Select(string name, int index)
        {
            NoAlert();
            var view = Find<View>(name);
            if (view is ListView lv)
            {
                if (index < 0 || index >= Items(lv).Count) throw new PhoneException($"no row {index} in '{name}'");
                Enabled(lv);
                lv.NotifyRowTapped(index, null);
            }
            else if (view is Picker picker)
            {
                if (index < 0 || index >= picker.Items.Count) throw new PhoneException($"no item {index} in '{name}'");
                Enabled(picker);
                picker.SelectedIndex = index;
            }
            else throw new PhoneException($"'{name}' is no ListView or Picker");
        }

        public static void Tab(string title)
        {
            NoAlert();
            var tabs = Tabs;
            if (tabs == null || TabsHidden(tabs)) throw new PhoneException("no tabs on screen");
            tabs.CurrentPage = tabs.Children.FirstOrDefault(c => c.Title == title) ?? throw new PhoneException($"no tab '{title}'");
        }

        public static void Date(string name, DateTime date) { NoAlert(); var d = Find<DatePicker>(name); Enabled(d); d.Date = date; }

        public static void Time(string name, TimeSpan time) { NoAlert(); var t = Find<TimePicker>(name); Enabled(t); t.Time = time; }

        public static void Toggle(string name) { NoAlert(); var s = Find<Switch>(name); Enabled(s); s.IsToggled = !s.IsToggled; }

        // Pull to refresh on the list on screen.
        public static void Refresh()
        {
            NoAlert();
            var lv = OnScreen().OfType<ListView>().FirstOrDefault(l => l.IsPullToRefreshEnabled && l.IsEnabled)
                     ?? throw new PhoneException("no list to pull on screen");
            lv.SendRefreshing();
        }

        // Following a link in the WebView: Navigating first; a navigation not cancelled loads the URL.
        public static void Link(string url)
        {
            NoAlert();
            var web = OnScreen().OfType<WebView>().FirstOrDefault() ?? throw new PhoneException("no WebView on screen");
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, web.Source, url);
            web.SendNavigating(args);
            if (args.Cancel) return;
            Console.WriteLine("WEBVIEW LOADED " + url);
            web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, url, WebNavigationResult.Success));
        }
    }
}
