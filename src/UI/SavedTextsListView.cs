/*
 * Builds the list of saved texts: Load fetches the texts, wraps each in a SavedTextViewModel and
 * binds them, and each row is drawn by a CustomCellSavedText. The list view's constructor installs
 * the delete and flashcard handlers as static actions on the cell class, so every row's icons call
 * back into the view and its parent page. The cell reads progress from a hidden label whose bound
 * text packs the current and total sentence counts, then copies them into the progress indicator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using TorlaDex.Model;
using TorlaDex.Model.Annotator;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.Flashcards;
using Xamarin.Forms;

namespace TorlaDex.UI
{
    public class SavedTextsListView : ListView
    {
        public LocalTextsPage Parent { get; set; }
        public SavedTextsListView(LocalTextsPage parent, bool popPage)
        {
            Parent = parent;
            BackgroundColor = Settings.DarkMode ? Color.Black : Color.White;
            HasUnevenRows = true;
            ItemTemplate = new DataTemplate(typeof(CustomCellSavedText));
            // The handler is static, so all cells use whichever handlers the most recently
            // constructed list view set.
            CustomCellSavedText.OnRemove = async (vm) =>
            {
                // Only editable texts can be deleted, and only after the user confirms. The row
                // leaves the collection before the stored text is deleted.
                if (vm.SavedText.CanBeEdited && await parent.DisplayAlert("", "Delete \"" + vm.Title + "\"?", "Yes", "No"))
                {
                    Entries.Remove(vm);
                    await vm.SavedText.Delete();
                }
            };

            CustomCellSavedText.OnFlashcards = async (vm) =>
            {
                 // The flag keeps repeated taps from pushing several flashcard pages.
                 if (!Parent.NavigationDisabled)
                {
                    Parent.NavigationDisabled = true;
                    if (await FCPage.CheckIfCanDoAndShowMsgIfNot(Parent, vm.SavedText))
                    {
                        var page = new FCPage(vm.SavedText);
                        await Parent.Navigation.PushAsync(page);
                    }
                }
            };
            ItemTapped += async (o, e) => 
            {
                try
                {
                    // An item that is not a SavedTextViewModel becomes null, and the resulting
                    // exception is logged rather than thrown.
                    var vm = (e.Item as SavedTextViewModel);
                    parent.NavigateToTextPage(vm.SavedText);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, Logger.LogType.Error);
                }
            };

        }

        /// <summary>
        /// Entries must be loaded before any delete can succeed, because the remove handler edits
        /// this collection.
        /// </summary>
        public async Task Load()
        {
            // Texts titled "LastText" are left out. Indices are counted after the filter, so row
            // colours alternate with no gaps.
            var list = (await SavedText.GetList()).Where(n => n.Title != "LastText")
                .Select((n, i) => new SavedTextViewModel(n, i)).ToList();
            Entries = new ObservableCollection<SavedTextViewModel>(list);
            ItemsSource = Entries;
        }

        public ObservableCollection<SavedTextViewModel> Entries { get; set; }

        public class SavedTextViewModel
        {
            public ImageSource RemoveImage
            {
                get
                {
                    // Non-editable texts get an empty image, so no delete icon appears.
                    return SavedText.CanBeEdited ? (Settings.DarkMode ? "trash.png" : "trash_dark.png") : "empty32x32.png";
                }
            }

            public string Title { get; set; }
            public string Info { get; set; }
            public SavedText SavedText { get; set; }
            public Color BackgroundColor { get; set; }
            public FormattedString Header { get; set; }
            public string Percent { get; set; }

            public SavedTextViewModel(SavedText savedText, int index)
            {
                SavedText = savedText;
                Title = savedText.Title;
                Header = new FormattedString();
                Header.Spans.Add(new Span { Text = savedText.Title, FontAttributes = FontAttributes.Bold, FontSize = 20 });
                if (savedText.CanBeEdited)
                {
                    Header.Spans.Add(new Span { Text = " " + TextInfo.GetDifficultyText(savedText.Difficulty), FontAttributes = FontAttributes.None });
                }
                // Packs progress as "current§total", for example "12§40", for the cell to parse.
                Percent = savedText.CurrPosSentIdx + "§" + savedText.SentenceCnt;
                // Even rows get the light grey background and odd rows get the normal one, so row
                // 0 is grey.
                BackgroundColor = index % 2 == 0 ? Settings.BackgroundLightGray : Settings.BackgroundColor;
            }
        }

        public class CustomCellSavedText : ViewCell
        {
            /// <summary>
            /// These are static and set by SavedTextsListView, so a tap on any row's icon reaches
            /// the same handler.
            /// </summary>
            public static Action<SavedTextViewModel> OnRemove { get; set; }
            public static Action<SavedTextViewModel> OnFlashcards { get; set; }
            protected TapGestureRecognizer tgr { get; set; } = new TapGestureRecognizer();
            private CachedImage imgRemove = new CachedImage();
            private CachedImage imgFlashcards = new CachedImage
            {
                Source = Settings.DarkMode ? "flashcards_darkmode.png" : "flashcards.png", HeightRequest = 32,
                WidthRequest = 32
            };
            private PELMETRAPercentIndicator vPercentIndicator = new PELMETRAPercentIndicator();
            private PELMETRALabel lblTitle = new PELMETRALabel();
            private PELMETRALabel lblInfo = new PELMETRALabel();
            private PELMETRALabel lblPercent = new PELMETRALabel { IsVisible = false };

            public CustomCellSavedText()
            {
                try
                {
                    // Column 0 holds the delete icon, column 1 holds the title, and column 2 holds
                    // the flashcard icon.
                    var gridRoot = PELMETRAGrid.GetColumnsGrid(GridLength.Auto, GridLength.Star, GridLength.Auto);
                    gridRoot.RowSpacing = 0;
                    gridRoot.VerticalOptions = LayoutOptions.CenterAndExpand;
                    gridRoot.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
                    gridRoot.Padding = new Thickness(0, 3);

                    imgRemove.SetTapRecognizer(() =>
                    {
                        OnRemove(BindingContext as SavedTextViewModel);
                    });
                    imgRemove.SetBinding(CachedImage.SourceProperty, "RemoveImage");
                    // The flashcard tap is wired only if the setting is on when the cell is built.
                    // The icon is shown either way.
                    if (Settings.ShowFlashcards)
                    {
                        var tgr = new TapGestureRecognizer { Command = new Command(() => { OnFlashcards(BindingContext as SavedTextViewModel); }) };
                        imgFlashcards.GestureRecognizers.Add(tgr);
                    }
                    lblTitle.SetBinding(Label.FormattedTextProperty, "Header");
                    lblInfo.SetBinding(Label.TextProperty, "Info");
                    lblPercent.SetBinding(Label.TextProperty, "Percent");
                    lblInfo.LineBreakMode = LineBreakMode.TailTruncation;
                    gridRoot.Children.Add(new PELMETRALvIcon(imgRemove), 0, 0);
                    gridRoot.Children.Add(lblTitle, 1, 0);
                    // The percent label is invisible and shares the title cell. It exists only to
                    // receive the bound Percent text.
                    gridRoot.Children.Add(lblPercent, 1, 0);
                    gridRoot.Children.Add(new PELMETRALvIcon(imgFlashcards), 2, 0);
                    gridRoot.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    // A second row, 3 units high, holds the progress bar under the title.
                    gridRoot.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3) });
                    gridRoot.AddChild(vPercentIndicator, 1, 1);
                    vPercentIndicator.IndicateTextLength = true;
                    vPercentIndicator.VerticalOptions = LayoutOptions.Start;
                    vPercentIndicator.SetMargin(-1, -5, -1, -1);
                    // After vPercentIndicator because we must update it
                    vPercentIndicator.FullLengthIndex = Settings.IsIndonesian ? 100 : 500;
                    // Each time the bound text changes, it is split on '§': "12§40" gives MaxIdx
                    // 40 and CurrIdx 12, then the bar is redrawn. Empty text is skipped.
                    lblPercent.PropertyChanged += (sender, e) =>
                    {
                        if (e.PropertyName == "Text" && !String.IsNullOrEmpty(lblPercent.Text))
                        {
                            vPercentIndicator.MaxIdx = Int32.Parse(lblPercent.Text.Split('§')[1]);
                            vPercentIndicator.CurrIdx = Int32.Parse(lblPercent.Text.Split('§')[0]);
                            vPercentIndicator.Redraw();
                        }
                    };
                    View = gridRoot;
                }
                catch (Exception ex)
                {
                    // If building fails, the error is logged and the cell is left without a View.
                    Logger.LogException(ex, Logger.LogType.Error);
                }
            }
        }
    }
}
