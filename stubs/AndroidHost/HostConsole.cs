/*
 * Stands in for the phone's screen and touch: prints the page on top as numbered lines and carries
 * out typed commands on its elements (tap, type, pick, toggle, slide, menu, back), and answers the
 * alerts, action sheets and prompts that Forms sends to the platform.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TorlaDex.AndroidHost
{
	public class HostConsole
	{
		/// <summary>One numbered thing on the screen and what a person can do with it.</summary>
		class ScreenItem
		{
			public string Text, Line;
			public bool Hidden;
			public Action Tap, Toggle;
			public Action<string> Type, Pick;
			public Action<double> Slide;
		}

		const int MaxRows = 100;
		readonly Application app;
		readonly TextWriter output;
		readonly List<object> alerts = new List<object>();
		List<ScreenItem> items = new List<ScreenItem>();
		List<Page> shownPages = new List<Page>();

		/// <summary>Set by the `file` command, read by the file picker stand-in.</summary>
		public Action<string> OnFile { get; set; }

		/// <summary>Set by the `clip` command.</summary>
		public Action<string> OnClip { get; set; }

		/// <summary>How long to pump the UI loop after a command at most, in milliseconds.</summary>
		public int MaxWaitMs { get; set; } = 60000;

		public HostConsole(Application app, TextWriter output)
		{
			this.app = app;
			this.output = output;
			HostPlatform.Show(app);
			MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => alerts.Add(args));
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => alerts.Add(args));
			MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => alerts.Add(args));
		}

		/// <summary>
		/// Lets posted work, timers and awaits finish, gives the shown pages the screen's size and
		/// sends Appearing/Disappearing as the shown pages change; again while that brings more work
		/// or a shown page is busy, for MaxWaitMs at most.
		/// </summary>
		public void Settle(int quietMs = 300)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			while (clock.ElapsedMilliseconds < MaxWaitMs) {
				HostPlatform.Loop.Enqueue(() => {
					if (app.MainPage == null)
						return;
					HostPlatform.LayOut(app.MainPage);
					foreach (Page modal in app.NavigationProxy.ModalStack)
						HostPlatform.LayOut(modal);
					var shown = Chain(Root(), false).ToList();
					var hidden = shownPages.Where(p => !shown.Contains(p)).Reverse().ToList();
					shownPages = shown;
					foreach (Page page in hidden)
						page.SendDisappearing();
					foreach (Page page in shown)
						page.SendAppearing();
				});
				int ran = HostPlatform.RunUntilIdle(quietMs, MaxWaitMs - (int)clock.ElapsedMilliseconds);
				if (ran <= 1 && !Chain(Root(), false).Any(p => p.IsBusy))
					break;
			}
		}

		Page Root() => app.NavigationProxy.ModalStack.LastOrDefault() ?? app.MainPage;

		/// <summary>The pages from the root to the one shown; withMenu follows an open drawer.</summary>
		static IEnumerable<Page> Chain(Page page, bool withMenu)
		{
			while (page != null) {
				yield return page;
				if (page is MasterDetailPage flyout) {
					if (withMenu && flyout.IsPresented)
						yield return flyout.Master;
					else
						foreach (Page detail in Chain(flyout.Detail, withMenu))
							yield return detail;
					yield break;
				}
				page = (page as IPageContainer<Page>)?.CurrentPage;
			}
		}

		/// <summary>Prints the shown page and the first pending alert, numbering what can be used.</summary>
		public string Render()
		{
			items = new List<ScreenItem>();
			var sb = new StringBuilder();
			var chain = Chain(Root(), true).ToList();
			Page shown = chain.LastOrDefault();
			if (shown == null)
				return "== (no page)\n";
			sb.AppendLine($"== {shown.GetType().Name} \"{shown.Title}\"{(chain.Any(p => p.IsBusy) ? " (busy)" : "")}   [{string.Join(" > ", chain.Select(Describe))}]");
			foreach (TabbedPage tabs in chain.OfType<TabbedPage>())
				foreach (Page tab in tabs.Children)
					Add(sb, new ScreenItem { Text = tab.Title, Line = "tab: " + tab.Title + (tab == tabs.CurrentPage ? " (shown)" : ""), Tap = () => tabs.CurrentPage = tab });
			foreach (ToolbarItem toolbarItem in chain.SelectMany(p => p.ToolbarItems).Distinct())
				Add(sb, new ScreenItem { Text = toolbarItem.Text ?? FileOf(toolbarItem.IconImageSource), Line = "toolbar: [" + (toolbarItem.Text ?? FileOf(toolbarItem.IconImageSource)) + "]", Tap = () => ((IMenuItemController)toolbarItem).Activate() });
			if (shown is ContentPage content && content.Content != null)
				Walk(content.Content, sb, false);
			if (alerts.Count > 0)
				RenderAlert(sb, alerts[0]);
			return sb.ToString();
		}

		static string Describe(Page page)
		{
			string name = page.GetType().Name;
			if (page is NavigationPage navigation)
				name += " " + navigation.Navigation.NavigationStack.Count;
			if (page is MasterDetailPage flyout)
				name += flyout.IsPresented ? " (menu open)" : " (menu: `menu`)";
			return name;
		}

		void Add(StringBuilder sb, ScreenItem item)
		{
			items.Add(item);
			if (!item.Hidden)
				sb.AppendLine($"{items.Count,3}. {item.Line}");
		}

		static bool Shown(VisualElement element) => element.IsVisible && element.Opacity > 0;

		/// <summary>The visible elements below an element, in the order they appear on screen.</summary>
		void Walk(Element element, StringBuilder sb, bool inCell)
		{
			if (element is VisualElement visual && !Shown(visual))
				return;
			Action ownTap = OwnTap(element);
			switch (element) {
				case Label label:
					if (label.TextColor.A == 0)
						return;
					string text = TextOf(label);
					if ((!inCell || ownTap != null) && (!string.IsNullOrWhiteSpace(text) || ownTap != null)) {
						Action tap = ownTap ?? AncestorTap(label);
						Add(sb, new ScreenItem { Text = text, Line = Shorten(text) + (tap != null ? "  (tap)" : ""), Tap = tap });
					}
					return;
				case Button button:
					string buttonText = string.IsNullOrEmpty(button.Text) ? FileOf(button.ImageSource) : button.Text;
					Add(sb, new ScreenItem { Text = buttonText, Line = $"[{buttonText}]" + (button.IsEnabled ? "" : " (disabled)"), Tap = () => ((IButtonController)button).SendClicked() });
					return;
				case ImageButton imageButton:
					Add(sb, new ScreenItem { Text = FileOf(imageButton.Source), Line = $"[image {FileOf(imageButton.Source)}]", Tap = () => ((IButtonController)imageButton).SendClicked() });
					return;
				case Entry entry:
					Add(sb, new ScreenItem { Text = (entry.Placeholder + " " + entry.Text).Trim(), Line = $"entry: \"{entry.Text}\"" + (string.IsNullOrEmpty(entry.Placeholder) ? "" : $" ({entry.Placeholder})"), Type = t => Typed(entry, t, () => ((IEntryController)entry).SendCompleted()) });
					return;
				case Editor editor:
					Add(sb, new ScreenItem { Text = (editor.Placeholder + " " + editor.Text).Trim(), Line = $"editor: \"{Shorten(editor.Text)}\"" + (string.IsNullOrEmpty(editor.Placeholder) ? "" : $" ({editor.Placeholder})"), Type = t => Typed(editor, t, () => ((IEditorController)editor).SendCompleted()) });
					return;
				case SearchBar search:
					Add(sb, new ScreenItem { Text = (search.Placeholder + " " + search.Text).Trim(), Line = $"search: \"{search.Text}\"" + (string.IsNullOrEmpty(search.Placeholder) ? "" : $" ({search.Placeholder})"), Type = t => Typed(search, t, () => ((ISearchBarController)search).OnSearchButtonPressed()) });
					return;
				case Picker picker:
					var options = picker.Items.ToList();
					Add(sb, new ScreenItem {
						Text = (picker.Title + " " + picker.SelectedItem).Trim(),
						Line = $"picker{(string.IsNullOrEmpty(picker.Title) ? "" : " \"" + picker.Title + "\"")}: {picker.SelectedItem?.ToString() ?? "-"}  {{{string.Join(" | ", options.Take(30))}{(options.Count > 30 ? " | …" : "")}}}",
						Pick = choice => picker.SelectedIndex = IndexOf(options, choice) });
					return;
				case DatePicker datePicker:
					Add(sb, new ScreenItem { Text = datePicker.Date.ToString("yyyy-MM-dd"), Line = "date: " + datePicker.Date.ToString("yyyy-MM-dd"), Pick = choice => datePicker.Date = DateTime.Parse(choice, CultureInfo.InvariantCulture) });
					return;
				case Switch toggle:
					Add(sb, new ScreenItem { Text = "switch", Line = "switch: " + (toggle.IsToggled ? "on" : "off"), Toggle = () => toggle.IsToggled = !toggle.IsToggled });
					return;
				case CheckBox checkBox:
					Add(sb, new ScreenItem { Text = "checkbox", Line = "checkbox: " + (checkBox.IsChecked ? "[x]" : "[ ]"), Toggle = () => checkBox.IsChecked = !checkBox.IsChecked });
					return;
				case Slider slider:
					Add(sb, new ScreenItem { Text = "slider", Line = $"slider: {slider.Value:0.##} ({slider.Minimum:0.##}..{slider.Maximum:0.##})", Slide = v => slider.Value = v });
					return;
				case Stepper stepper:
					Add(sb, new ScreenItem { Text = "stepper", Line = $"stepper: {stepper.Value:0.##} ({stepper.Minimum:0.##}..{stepper.Maximum:0.##})", Slide = v => stepper.Value = v });
					return;
				case ActivityIndicator indicator:
					if (indicator.IsRunning)
						sb.AppendLine("     (busy)");
					return;
				case ProgressBar progress:
					sb.AppendLine($"     progress: {progress.Progress:P0}");
					return;
				case WebView web:
					sb.AppendLine("     web: " + ((web.Source as UrlWebViewSource)?.Url ?? Shorten((web.Source as HtmlWebViewSource)?.Html, int.MaxValue)));
					return;
				case ListView list:
					WalkList(list, sb);
					return;
				case TableView table:
					foreach (TableSection section in table.Root) {
						if (!string.IsNullOrEmpty(section.Title))
							sb.AppendLine("     section: " + section.Title);
						foreach (Cell cell in section)
							AddCell(sb, cell, () => typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cell, null), false);
					}
					return;
			}
			// Check boxes and radio buttons of the packages' stand-ins show their state in their text.
			var check = element.GetType().GetProperty("Checked");
			if (check?.PropertyType == typeof(bool) && check.CanWrite) {
				string checkText = string.Join(" ", Descendants(element).OfType<Label>().Select(TextOf));
				Action toggle = () => check.SetValue(element, !(bool)check.GetValue(element));
				Add(sb, new ScreenItem { Text = checkText, Line = "check: " + checkText, Tap = ownTap ?? toggle, Toggle = toggle });
				return;
			}
			// A tappable picture or area that has no text of its own to tap by.
			if (ownTap != null && !Descendants(element).OfType<Label>().Any(l => !string.IsNullOrWhiteSpace(TextOf(l)))) {
				string source = FileOf(element.GetType().GetProperty("Source")?.GetValue(element) as ImageSource);
				string what = source != null ? "image " + source : element.GetType().Name;
				Add(sb, new ScreenItem { Text = what, Line = $"({what})  (tap)", Tap = ownTap });
			}
			foreach (Element child in OrderedChildren(element))
				Walk(child, sb, inCell);
		}

		void WalkList(ListView list, StringBuilder sb)
		{
			if (list.Header is View header)
				Walk(header, sb, false);
			var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
			int count = 0;
			if (list.IsGroupingEnabled) {
				for (int g = 0; g < rows.Count; g++) {
					var group = rows.GetGroup(g);
					if (group.HeaderContent != null)
						sb.AppendLine("     group: " + CellText(group.HeaderContent));
					for (int i = 0; i < group.Count; i++) {
						int groupIndex = g, inGroupIndex = i;
						AddCell(sb, group[i], () => list.NotifyRowTapped(groupIndex, inGroupIndex, group[inGroupIndex]), count++ >= MaxRows);
					}
				}
			} else {
				for (int i = 0; i < rows.Count; i++) {
					int index = i;
					AddCell(sb, rows[i], () => list.NotifyRowTapped(index, rows[index]), count++ >= MaxRows);
				}
			}
			if (count > MaxRows)
				sb.AppendLine($"     … {count - MaxRows} more rows (`tap <text>` finds them)");
			if (list.Footer is View footer)
				Walk(footer, sb, false);
		}

		void AddCell(StringBuilder sb, Cell cell, Action tap, bool hidden)
		{
			if (cell is ViewCell viewCell && viewCell.View != null && !Shown(viewCell.View))
				return;
			string text = CellText(cell);
			var item = new ScreenItem { Text = text, Line = "row: " + Shorten(text), Tap = tap, Hidden = hidden };
			if (cell is SwitchCell switchCell)
				item.Toggle = () => switchCell.On = !switchCell.On;
			if (cell is EntryCell entryCell)
				item.Type = t => { entryCell.Text = t; ((IEntryCellController)entryCell).SendCompleted(); };
			Add(sb, item);
			if (cell is ViewCell withView && withView.View != null && !hidden)
				Walk(withView.View, sb, true);
		}

		static string CellText(Cell cell)
		{
			switch (cell) {
				case TextCell text: return string.IsNullOrEmpty(text.Detail) ? text.Text : text.Text + " / " + text.Detail;
				case SwitchCell toggle: return toggle.Text + ": " + (toggle.On ? "on" : "off");
				case EntryCell entry: return $"{entry.Label}: \"{entry.Text}\"";
				case ViewCell view when view.View != null:
					return string.Join(" | ", Descendants(view.View).Where(e => !(e is VisualElement v) || Shown(v))
						.Select(e => e is Label l ? TextOf(l) : e is Button b ? "[" + b.Text + "]" : null).Where(t => !string.IsNullOrWhiteSpace(t)));
				default: return cell?.BindingContext?.ToString() ?? "";
			}
		}

		void RenderAlert(StringBuilder sb, object alert)
		{
			sb.AppendLine("-- " + AlertKind(alert) + ": " + AlertTitle(alert));
			if (alert is AlertArguments a && !string.IsNullOrEmpty(a.Message))
				sb.AppendLine("   " + a.Message.Replace("\n", "\n   "));
			if (alert is PromptArguments p) {
				if (!string.IsNullOrEmpty(p.Message))
					sb.AppendLine("   " + p.Message.Replace("\n", "\n   "));
				sb.AppendLine($"   `type <text>` answers \"{p.Accept}\" (now \"{p.InitialValue}\", {p.Placeholder})");
			}
			var buttons = AlertButtons(alert);
			for (int i = 0; i < buttons.Count; i++)
				sb.AppendLine($"   {i + 1}. [{buttons[i]}]");
		}

		static string AlertKind(object alert) => alert is AlertArguments ? "alert" : alert is PromptArguments ? "prompt" : "choose";

		static string AlertTitle(object alert) => alert is AlertArguments a ? a.Title : alert is PromptArguments p ? p.Title : ((ActionSheetArguments)alert).Title;

		static List<string> AlertButtons(object alert)
		{
			switch (alert) {
				case AlertArguments a: return new[] { a.Accept, a.Cancel }.Where(b => b != null).ToList();
				case PromptArguments p: return new List<string> { p.Accept, p.Cancel };
				default:
					var sheet = (ActionSheetArguments)alert;
					return new[] { sheet.Destruction }.Concat(sheet.Buttons ?? new string[0]).Concat(new[] { sheet.Cancel }).Where(b => b != null).ToList();
			}
		}

		void Answer(object alert, string choice)
		{
			var buttons = AlertButtons(alert);
			int index = IndexOf(buttons, choice, 1);
			alerts.Remove(alert);
			switch (alert) {
				case AlertArguments a: a.SetResult(buttons[index] == a.Accept); break;
				case PromptArguments p: p.SetResult(index == 0 ? p.InitialValue ?? "" : null); break;
				default: ((ActionSheetArguments)alert).SetResult(buttons[index]); break;
			}
		}

		/// <summary>Carries out one command line; false once the session ends.</summary>
		public bool Execute(string line)
		{
			output.WriteLine("> " + line);
			string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
			string command = words.Length > 0 ? words[0].ToLowerInvariant() : "";
			string rest = words.Length > 1 ? words[1].Trim() : "";
			try {
				switch (command) {
					case "":
					case "show":
						break;
					case "quit":
						return false;
					case "tap":
						if (alerts.Count > 0)
							Answer(alerts[0], rest);
						else
							Do(Find(rest, i => i.Tap != null).Tap);
						break;
					case "type":
						if (alerts.FirstOrDefault() is PromptArguments prompt) {
							alerts.Remove(prompt);
							prompt.SetResult(rest);
							break;
						}
						var (typeTarget, typed) = Split(rest);
						Do(Find(typeTarget, i => i.Type != null).Type, typed);
						break;
					case "pick":
						var (pickTarget, choice) = Split(rest);
						Do(Find(pickTarget, i => i.Pick != null).Pick, choice);
						break;
					case "toggle":
						Do(Find(rest, i => i.Toggle != null).Toggle);
						break;
					case "slide":
						var (slideTarget, value) = Split(rest);
						Do(Find(slideTarget, i => i.Slide != null).Slide, double.Parse(value, CultureInfo.InvariantCulture));
						break;
					case "clip":
						OnClip?.Invoke(rest);
						break;
					case "file":
						OnFile?.Invoke(Path.GetFullPath(rest));
						break;
					case "menu":
						var flyout = Chain(Root(), false).OfType<MasterDetailPage>().LastOrDefault();
						if (flyout == null)
							throw new CommandException("this page has no menu");
						flyout.IsPresented = true;
						break;
					case "back":
						Back();
						break;
					case "alerts":
						if (alerts.Count == 0)
							output.WriteLine("(no alert open)");
						break;
					case "wait":
						HostPlatform.RunUntilIdle(1000 * int.Parse(rest == "" ? "5" : rest), 1000 * int.Parse(rest == "" ? "5" : rest));
						break;
					case "tree":
						PrintTree(Chain(Root(), true).Last(), 0);
						break;
					case "help":
						output.WriteLine(Help);
						break;
					default:
						output.WriteLine("unknown command; " + Help);
						break;
				}
			} catch (CommandException exc) {
				output.WriteLine("?? " + exc.Message);
			} catch (FormatException exc) {
				output.WriteLine("?? " + exc.Message);
			} catch (Exception exc) {
				HostPlatform.Loop.OnError(exc);
			}
			Settle();
			output.Write(Render());
			output.Flush();
			return true;
		}

		/// <summary>Every element below the shown page with its bounds, hidden ones too: for finding what the screen leaves out.</summary>
		void PrintTree(Element element, int depth)
		{
			var visual = element as VisualElement;
			string text = element is Label label ? " \"" + Shorten(TextOf(label), int.MaxValue) + "\"" : element is Button button ? " [" + button.Text + "]" : "";
			output.WriteLine($"{new string(' ', depth * 2)}{element.GetType().Name}{text}" + (visual == null ? "" : $" {visual.Bounds}{(visual.IsVisible ? "" : " hidden")}{(visual.Opacity > 0 ? "" : " transparent")}{(visual.IsPlatformEnabled ? "" : " !PE")}{(visual.IsNativeStateConsistent ? "" : " !NSC")}"));
			foreach (Element child in OrderedChildren(element))
				PrintTree(child, depth + 1);
		}

		public const string Help = "commands: tap <n|text>, type <n|text> <text>, pick <n|text> <item|index>, toggle <n>, slide <n> <value>, "
			+ "clip <text>, file <path>, menu, back, alerts, wait [seconds], show, tree, quit";

		/// <summary>
		/// The hardware back key: an open drawer closes (as Android's drawer renderer does), else the
		/// page on top may handle it, else a modal page closes.
		/// </summary>
		void Back()
		{
			Page modal = app.NavigationProxy.ModalStack.LastOrDefault();
			var flyout = Chain(Root(), true).OfType<MasterDetailPage>().LastOrDefault();
			if (flyout != null && flyout.IsPresented && ((IMasterDetailPageController)flyout).CanChangeIsPresented) {
				flyout.IsPresented = false;
			} else if (modal != null) {
				if (!modal.SendBackButtonPressed())
					app.MainPage.Navigation.PopModalAsync();
			} else if (!app.MainPage.SendBackButtonPressed()) {
				output.WriteLine("(back on the first page: Android would leave the app)");
			}
		}

		static (string target, string value) Split(string rest)
		{
			string[] parts = rest.Split(' ', 2);
			return (parts[0], parts.Length > 1 ? parts[1] : "");
		}

		static void Do(Action action) => action();

		static void Do<T>(Action<T> action, T value) => action(value);

		/// <summary>A command that cannot be carried out on this screen.</summary>
		class CommandException : Exception
		{
			public CommandException(string message) : base(message)
			{
			}
		}

		/// <summary>An item by its number, else the first that can do the thing and whose text is (or holds) the words.</summary>
		ScreenItem Find(string what, Func<ScreenItem, bool> can)
		{
			ScreenItem found = int.TryParse(what, out int number) && number >= 1 && number <= items.Count ? items[number - 1]
				: items.Where(can).FirstOrDefault(i => string.Equals(i.Text?.Trim(), what, StringComparison.OrdinalIgnoreCase))
				?? items.Where(can).FirstOrDefault(i => i.Text?.IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0);
			if (found == null || !can(found))
				throw new CommandException(found == null ? $"nothing on the screen matches \"{what}\"" : $"\"{found.Line}\" does not do that");
			return found;
		}

		static int IndexOf(List<string> options, string choice, int firstNumber = 0)
		{
			int index = options.FindIndex(o => string.Equals(o?.Trim(), choice.Trim(), StringComparison.OrdinalIgnoreCase));
			if (index < 0)
				index = options.FindIndex(o => o != null && o.IndexOf(choice.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
			if (index < 0 && int.TryParse(choice, out int number))
				index = number - firstNumber;
			if (index < 0 || index >= options.Count)
				throw new CommandException($"no choice \"{choice}\" among: {string.Join(" | ", options)}");
			return index;
		}

		static readonly BindablePropertyKey isFocusedKey = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);

		/// <summary>As a person types: the view gets the focus, takes the text, is done, and loses the focus.</summary>
		static void Typed(InputView view, string text, Action done)
		{
			((IVisualElementController)view).SetValueFromRenderer(isFocusedKey, true);
			view.Text = text;
			done();
			((IVisualElementController)view).SetValueFromRenderer(isFocusedKey, false);
		}

		static Action OwnTap(Element element)
		{
			if (!(element is View view))
				return null;
			var recognizers = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
			if (recognizers.Count > 0)
				return () => recognizers.ForEach(r => r.SendTapped(view));
			// The app's own gesture layouts (ISwipeAble/IRightLeftTappable), which the Android renderer drives.
			foreach (string name in new[] { "OnTap", "OnDown" })
				if (element.GetType().GetProperty(name)?.GetValue(element) is Action action)
					return action;
			return null;
		}

		static Action AncestorTap(Element element)
		{
			for (Element parent = element.Parent; parent != null && !(parent is Page); parent = parent.Parent) {
				Action tap = OwnTap(parent);
				if (tap != null)
					return tap;
			}
			return null;
		}

		static IEnumerable<Element> OrderedChildren(Element element)
		{
			var children = ((IElementController)element).LogicalChildren.ToList();
			if (element is Grid)
				return children.OrderBy(c => Grid.GetRow((BindableObject)c)).ThenBy(c => Grid.GetColumn((BindableObject)c)).ToList();
			return children;
		}

		static IEnumerable<Element> Descendants(Element element)
		{
			yield return element;
			foreach (Element child in OrderedChildren(element))
				foreach (Element descendant in Descendants(child))
					yield return descendant;
		}

		static string TextOf(Label label) => label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

		static string FileOf(ImageSource source) => source is FileImageSource file ? file.File : source is UriImageSource uri ? uri.Uri?.ToString() : source?.GetType().Name;

		static string Shorten(string text, int max = 400)
		{
			text = (text ?? "").Replace("\r", "").Replace("\n", " ⏎ ");
			return text.Length > max ? text.Substring(0, max) + "…" : text;
		}
	}
}
