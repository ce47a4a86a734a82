/*
 * Shows saved texts or stories as a list whose rows are CustomCellSavedText cells bound to
 * SavedTextViewModel objects. Load fetches every saved text, filters it by the stories flag and
 * wraps each item with its position for alternating row colors. The constructor assigns the cell
 * class's static OnRemove and OnFlashcards callbacks, so taps from every cell reach whichever list
 * view was constructed last. Reading progress reaches the cell as a "current§total" string that
 * the cell parses back into its percent indicator.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Essentials;

using XLabs.Ioc;
using TorlaDex.Model;
using TorlaDex.Model.Annotator;
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.Flashcards;

namespace TorlaDex.UI
{
    public class SavedFilesListView : PELMETRAListView
    {
        public LocalTextsPage Parent { get; set; }

        public class SavedTextViewModel
        {
            /// <summary>
            /// Texts that cannot be edited get the image named empty32x32.png instead of a trash
            /// icon. This matches OnRemove, which ignores such texts.
            /// </summary>
            public ImageSource RemoveImage
            {
                get
                {
                    if (!SavedText.CanBeEdited)
                        return "empty32x32.png";
                    else
                        return Settings.DarkMode ? "trash.png" : "trash_dark.png";
                }
            }
            public string Title { get; set; } // title of the article

            public string Info { get; set; } // additional info on the article

            public Model.SavedText SavedText { get; set; }

            public Color BackgroundColor { get; set; }

            public Color TextColor { get; set; }
            public FormattedString Header { get; set; }
            public string Percent { get; set; }

            public SavedTextViewModel(Model.SavedText savedText, int index)
            {
                SavedText = savedText;
                Title = savedText.Title;

                Header = new FormattedString();
                // For "StoryHSK" titles, the single character after the prefix is taken as the HSK
                // level and the rest is the bold name. For example, "StoryHSK3Park" gives a bold
                // "Park" followed by " HSK 3".
                if (SavedText.Title.StartsWith("StoryHSK"))
                {
                    Header.Spans.Add(new Span()
                    {
                        Text = savedText.Title.Substring("StoryHSK".Length + 1),
                        FontAttributes = FontAttributes.Bold,
                        FontSize = 20,
                    });
                    Header.Spans.Add(new Span()
                    {
                        Text = " HSK " + SavedText.Title.Substring("StoryHSK".Length, 1),
                        FontAttributes = FontAttributes.None
                    });
                }
                else
                {
                    Header.Spans.Add(new Span()
                    {
                        Text = savedText.Title,
                        FontAttributes = FontAttributes.Bold,
                        FontSize = 20,
                    });
                    // Only editable texts get the difficulty label after the bold title.
                    if (savedText.CanBeEdited)
                    {
                        Header.Spans.Add(new Span()
                        {
                            Text = $" {TextInfo.GetDifficultyText(savedText.Difficulty, false)}",
                            FontAttributes = FontAttributes.None
                        });
                    }
                }

                // Both numbers are packed into one bindable string. For example, CurrPosCharIdx
                // 120 and CharCnt 480 give "120§480", which LblPercent_PropertyChanged splits on
                // '§'.
                Percent = (savedText.CurrPosCharIdx).ToString() + "§" + (savedText.CharCnt).ToString();

                // The index is the position in the filtered list, so even rows use the light gray
                // background and odd rows the normal one.
                BackgroundColor = (index % 2) == 0 ? Settings.BackgroundLightGray : Settings.BackgroundColor;
                // Text uses the normal color when simplified script is selected, or when
                // traditional is selected and the text has a traditional version. Otherwise it is
                // gray.
                if (Settings.Simplified || (Settings.Traditional && savedText.HasTrad))
                    TextColor = Settings.TextColor;
                else
                    TextColor = Color.Gray;
            }
        }

        /// <summary>
        /// Replaced by a new collection on every Load. OnRemove removes rows from whichever
        /// collection is current.
        /// </summary>
        public ObservableCollection<SavedTextViewModel> Entries { get; set; }
        

        public SavedFilesListView(LocalTextsPage parent, bool popPage, Action onClick)
        {
            Parent = parent;
           

            BackgroundColor = Settings.DarkMode ? Color.Black : Color.White;
            HasUnevenRows = true;

            ItemTemplate = new DataTemplate(typeof(CustomCellSavedText));

            // These callbacks are static on the cell class, so each new list view overwrites them.
            // The row is removed from Entries before the delete is awaited, so it leaves the list
            // at once.
            CustomCellSavedText.OnRemove = new Action<SavedTextViewModel>(async (vm) =>
            {
                if (vm.SavedText.CanBeEdited)
                {
                    Entries.Remove(vm);
                    await vm.SavedText.Delete();
                    SetHeight();
                }
            });
            CustomCellSavedText.OnFlashcards = new Action<SavedTextViewModel>(async (vm) =>
            {
                try
                {
                    // The flag is set before the await, so further taps while it is true do
                    // nothing. This prevents pushing several flashcard pages.
                    if (!Parent.NavigationDisabled)
                    {
                        Parent.NavigationDisabled = true;
                        // The flashcard page is pushed only when this check passes. The check
                        // itself shows a message otherwise.
                        if (await FCPage.CheckIfCanDoAndShowMsgIfNot(Parent, vm.SavedText))
                        {
                            FCPage page = new FCPage(vm.SavedText);
                            await Parent.Navigation.PushAsync(page);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, Logger.LogType.Error);
                }
            });

            // If e.Item is not a SavedTextViewModel, vm is null and the resulting exception is
            // caught and logged.
            this.ItemTapped += async (object o, ItemTappedEventArgs e) => 
            {
                try
                {
                    var vm = e.Item as SavedTextViewModel;
                    parent.NavigateToTextPage(vm.SavedText); 

                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, Logger.LogType.Error);
                }
            };
        }

        private void SetHeight()
        {
        }


        /// <summary>
        /// When stories is true, only story texts are kept; otherwise only saved texts that are not
        /// stories. The Select index i feeds each view model's alternating row color.
        /// </summary>
        public async Task Load(bool stories)
        {
            var list = await SavedText.GetList();
			var listTemp = 	stories ?	list.Where(n=> n.IsStory): list.Where(n=>n.IsSaved && !n.IsStory);
			List<SavedTextViewModel> temp = listTemp.Select((n, i) => new SavedTextViewModel(n, i)).ToList();

            Entries = new ObservableCollection<SavedTextViewModel>(temp);
            ItemsSource = Entries;
        }



        /// <summary>
        /// Builds a row as a grid with the remove icon, the title and the flashcards icon in three
        /// columns. A thin progress indicator sits under the title.
        /// </summary>
        public class CustomCellSavedText : ViewCell
        {
            public static Action<SavedTextViewModel> OnRemove { get; set; }
            public static Action<SavedTextViewModel> OnFlashcards { get; set; }
            protected TapGestureRecognizer tgr { get; set; } = new TapGestureRecognizer();

            FFImageLoading.Forms.CachedImage imgRemove = new FFImageLoading.Forms.CachedImage();
            FFImageLoading.Forms.CachedImage imgFlashcards = new FFImageLoading.Forms.CachedImage()
            {
                Source = Settings.DarkMode ? "flashcards_darkmode.png": "flashcards.png",
                HeightRequest = 32,
                WidthRequest = 32,
            };
            PELMETRAPercentIndicator vPercentIndicator = new PELMETRAPercentIndicator();

            PELMETRALabel lblTitle = new PELMETRALabel();
            PELMETRALabel lblInfo = new PELMETRALabel();
            /// <summary>
            /// Hidden label that only carries the bound Percent string so its change event can
            /// update the indicator.
            /// </summary>
            PELMETRALabel lblPercent = new PELMETRALabel() { IsVisible = false };
            public CustomCellSavedText()
            {
                try
                {
                    // The grid has three columns: auto width for the remove icon, star width for
                    // the title and auto width for the flashcards icon.
                    var grd = PELMETRAGrid.GetColumnsGrid(GridLength.Auto, GridLength.Star, GridLength.Auto);
                    grd.RowSpacing = 0;
                    grd.VerticalOptions = LayoutOptions.CenterAndExpand;

                    grd.SetBinding(BackgroundColorProperty, "BackgroundColor");
                    grd.Padding = new Thickness(0, 3);

                    // Reads BindingContext at tap time, so the callback receives the view model
                    // bound to the cell at that moment.
                    imgRemove.SetTapRecognizer(() =>
                    {
                        CustomCellSavedText.OnRemove(this.BindingContext as SavedTextViewModel);
                    }); 
                    imgRemove.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "RemoveImage");

                    // Flashcard taps are wired only if ShowFlashcards is on when the cell is
                    // created; the icon is added either way.
                    if (Settings.ShowFlashcards)
                        imgFlashcards.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = new Command(() =>
                            {
                                CustomCellSavedText.OnFlashcards(this.BindingContext as SavedTextViewModel);
                            })
                        });

                    lblTitle.SetBinding(Label.FormattedTextProperty, "Header");
                    lblInfo.SetBinding(Label.TextProperty, "Info");
                    lblPercent.SetBinding(Label.TextProperty, "Percent");

                    lblInfo.LineBreakMode = LineBreakMode.TailTruncation;

                    lblTitle.SetBinding(Label.TextColorProperty, "TextColor");
                    lblPercent.SetBinding(Label.TextColorProperty, "TextColor");
                    lblInfo.SetBinding(Label.TextColorProperty, "TextColor");

                    grd.Children.Add(new PELMETRALvIcon(imgRemove), 0, 0); 
                    grd.Children.Add(lblTitle, 1,0);
                    // Shares the title's cell but stays invisible.
                    grd.Children.Add(lblPercent, 1, 0);
                    grd.Children.Add(new PELMETRALvIcon(imgFlashcards), 2, 0);

                    // Row 0 sizes to the title; row 1 is fixed at 3 units for the percent
                    // indicator.
                    grd.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    grd.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(3) });

                    grd.AddChild(vPercentIndicator, 1, 1);
                    vPercentIndicator.IndicateTextLength = true;
                    vPercentIndicator.VerticalOptions = LayoutOptions.Start;

                    // Replaces the earlier vertical padding of 3 with bottom-only padding of 8.
                    grd.Padding = new Thickness(0, 0, 0, 8);
                    // Subscribing here lets each rebinding of Percent redraw the indicator.
                    lblPercent.PropertyChanged += LblPercent_PropertyChanged;

                    View = grd;
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, Logger.LogType.Error);
                }
                
            }

            /// <summary>
            /// Parses "current§total", for example "120§480", into MaxIdx 480 and CurrIdx 120, then
            /// redraws. Empty text is skipped so clearing the binding does not parse.
            /// </summary>
            private void LblPercent_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Text")
                    if (!string.IsNullOrEmpty(lblPercent.Text))
                    {
                        vPercentIndicator.MaxIdx = int.Parse(lblPercent.Text.Split('§')[1]);
                        vPercentIndicator.CurrIdx = int.Parse(lblPercent.Text.Split('§')[0]);
                        vPercentIndicator.Redraw();
                    }
            }
        }
    }
}
