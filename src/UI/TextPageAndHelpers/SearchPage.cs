/*
 * Implements a search and navigation page opened from a TextPage. It offers four ways to move: by
 * sentence number, by percentage, by free-text search and by the list of starred sentences. Every
 * jump pops this page and then raises SelectedSentenceChanged with a zero-based sentence index, so
 * a handler must be attached before the user can jump. Searches fill the list with
 * SearchResultViewModel items built from Annotation.Sentences and their translations and keep the
 * matching indexes in _selIndexes, which the list footer button turns into a new text. The static
 * SearchText carries the last search across instances, and the constructor reruns it when it is
 * set.
 */
namespace TorlaDex.UI.TextPageAndHelpers
{
    using TorlaDex;
    using TorlaDex.UI.CustomControls;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Xamarin.Forms;

    public class SearchPage : TorlaDex.UI.CustomControls.PELMETRAContentPage
    {
        Xamarin.Forms.Entry txtSearch;
        TorlaDex.UI.CustomControls.PELMETRAButton btnSearch;
        Xamarin.Forms.Entry txtIndex;
        TorlaDex.UI.CustomControls.PELMETRAButton btnGoToIndex;
        Xamarin.Forms.Entry txtPercent;
        TorlaDex.UI.CustomControls.PELMETRAButton btnGoToPercent;
        TorlaDex.UI.CustomControls.PELMETRAButton btnStarred;
        Xamarin.Forms.ListView lvSearchResults;


        #region delegates

        /// <summary>
        /// In this file only SelectedSentenceChanged is raised, always with a zero-based sentence
        /// index despite the parameter name.
        /// </summary>
        public delegate void SelectedIndexChangedEventHandler(int pageIndex);
        public event SelectedIndexChangedEventHandler SelectedPageChanged;
        public event SelectedIndexChangedEventHandler SelectedSentenceChanged;

        #endregion

        /// <summary>
        /// The reader page that opened this one; BtnNewText_Clicked resets it before loading a new
        /// text.
        /// </summary>
        TextPage Parent { get; }
        /// <summary>
        /// Zero-based sentence indexes of the list currently shown, in display order. Search writes
        /// it and BtnNewText_Clicked reads it.
        /// </summary>
        List<int> _selIndexes;
        /// <summary>
        /// Records whether the current list came from the starred button; BtnNewText_Clicked uses
        /// it to choose the new text's title.
        /// </summary>
        bool _starredShown;

        public SearchPage(TextPage parent)
            : base(true)
        {
            txtSearch = new Xamarin.Forms.Entry();
            btnSearch = new TorlaDex.UI.CustomControls.PELMETRAButton("Search");
            txtIndex = new Xamarin.Forms.Entry()
            {
                Keyboard = Keyboard.Numeric,
                WidthRequest = 100,
            };
            btnGoToIndex = new TorlaDex.UI.CustomControls.PELMETRAButton("Open");
            txtPercent = new Xamarin.Forms.Entry()
            {
                Keyboard = Keyboard.Numeric,
                WidthRequest = 100,
            };
            btnGoToPercent = new TorlaDex.UI.CustomControls.PELMETRAButton("Open");
            btnStarred = new TorlaDex.UI.CustomControls.PELMETRAButton("Show starred sentences") { HorizontalOptions = LayoutOptions.End };
            lvSearchResults = new CustomControls.PELMETRAListView();
            _selIndexes = new List<int>();



            Title = "Search and Navigation";
            Parent = parent;
            var main = new Xamarin.Forms.StackLayout();

            var gridIndex = CustomControls.PELMETRAGrid.GetColumnsGrid(Xamarin.Forms.GridLength.Star, Xamarin.Forms.GridLength.Auto, Xamarin.Forms.GridLength.Auto);
            var sp1 = new Xamarin.Forms.StackLayout() { Orientation = Xamarin.Forms.StackOrientation.Horizontal };
            sp1.AddChild(new Xamarin.Forms.Label() { Text = "Go to sentence ", VerticalOptions = LayoutOptions.Center });
            sp1.AddChild(txtIndex);
            sp1.AddChild(new Xamarin.Forms.Label() { Text = $"of {Annotation.Sentences.Length}", VerticalOptions = LayoutOptions.Center });
            gridIndex.AddChildInCol(sp1, 1);

            gridIndex.AddChildInCol(btnGoToIndex, 2);
            // Prefilled with the one-based current sentence and cleared on focus, so the user
            // types a fresh number instead of editing this one.
            txtIndex.Text = $"{Annotation.CurrSentenceIdx + 1}";
            txtIndex.Focused += (o, e) => { txtIndex.Text = ""; };

            var gridPercent = CustomControls.PELMETRAGrid.GetColumnsGrid(Xamarin.Forms.GridLength.Star, Xamarin.Forms.GridLength.Auto, Xamarin.Forms.GridLength.Auto);
            var sp2 = new Xamarin.Forms.StackLayout() { Orientation = Xamarin.Forms.StackOrientation.Horizontal };
            sp2.AddChild(new Xamarin.Forms.Label() { Text = "Go to ", VerticalOptions = LayoutOptions.Center });
            sp2.AddChild(txtPercent);
            sp2.AddChild(new Xamarin.Forms.Label() { Text = "%", VerticalOptions = LayoutOptions.Center });
            gridPercent.AddChildInCol(sp2, 1);
            gridPercent.AddChildInCol(btnGoToPercent, 2);

            var grid = CustomControls.PELMETRAGrid.GetColumnsGrid(Xamarin.Forms.GridLength.Star, Xamarin.Forms.GridLength.Auto);
            grid.AddChild(txtSearch);
            grid.AddChildInCol(btnSearch, 1);

            // Four fixed 40-unit rows, holding in order the sentence-number row, the percentage
            // row, the search row and the starred button.
            var rowGrid = CustomControls.PELMETRAGrid.GetRowsGrid(new Xamarin.Forms.GridLength(40), new Xamarin.Forms.GridLength(40), new Xamarin.Forms.GridLength(40), new Xamarin.Forms.GridLength(40));
            rowGrid.AddChild(gridIndex);
            rowGrid.AddChild(gridPercent, 1);
            rowGrid.AddChild(grid, 2);
            rowGrid.AddChild(btnStarred, 3);

            main.AddChild(rowGrid);

            lvSearchResults.ItemTemplate = new Xamarin.Forms.DataTemplate(typeof(CustomCellSearch));
            lvSearchResults.ItemTapped += LvSearchResults_ItemTapped;
            lvSearchResults.HasUnevenRows = true;
            var btnNewText = new TorlaDex.UI.CustomControls.PELMETRAButton("Open results as new text") { Large = true };
            btnNewText.Clicked += BtnNewText_Clicked;
            lvSearchResults.Footer = btnNewText;
            main.AddChild(lvSearchResults);


            btnGoToIndex.Clicked += BtnGoTo_Clicked;
            btnGoToPercent.Clicked += BtnGoToPercent_Clicked;
            btnSearch.Clicked += BtnSearch_Clicked;
            btnStarred.Clicked += BtnStarred_Clicked;

            Content = main;

            // Because SearchText is static, reopening the page repeats the previous text search
            // right away.
            if (!string.IsNullOrEmpty(SearchText))
            {
                txtSearch.Text = SearchText;
                Search();
            }
        }

        /// <summary>
        /// Set only in BtnSearch_Clicked after a non-blank entry; showing starred sentences leaves
        /// it unchanged.
        /// </summary>
        static string SearchText = "";

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Reapplied on every size allocation, which keeps the three entries at 35 units.
            txtIndex.HeightRequest = 35;
            txtPercent.HeightRequest = 35;
            txtSearch.HeightRequest = 35;
        }

        void BtnStarred_Clicked(object sender, EventArgs e)
        {
            Search(findStarredSents: true);
        }

        async void BtnGoToPercent_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Parsing first tries the current culture, then
                // Settings.DoubleSerializationCulture. If both fail, v stays -1, so the range
                // check rejects it and the user sees the same alert as for an out-of-range value.
                double v = -1;
                try
                {
                    v = double.Parse(txtPercent.Text);
                }
                catch (Exception)
                {
                    try
                    {
                        v = double.Parse(txtPercent.Text, Settings.DoubleSerializationCulture);
                    }
                    catch (Exception)
                    { }
                }
                if (v < 0.0 || v > 100.0) { throw new Exception(); }
                // The percentage becomes a fraction of the sentence count. Example: 50 with 200
                // sentences gives 0.5 * 200 = 100, so index 100. 100 gives 200, which is clamped
                // to the last index, 199.
                v /= 100.0;
                v *= Annotation.Sentences.Length;
                int idx = (int)v;
                if (idx >= Annotation.Sentences.Length)
                {
                    idx = Annotation.Sentences.Length - 1;
                }
                await Navigation.PopAsync();
                SelectedSentenceChanged(idx);
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Please enter a value between 0 and 100", "OK");
            }
        }

        async void BtnGoTo_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The user enters a one-based number, so "1" becomes index 0 and the valid range
                // is 0 to Length - 1. Non-numeric text throws here and gets the same alert as an
                // out-of-range number.
                int idx = int.Parse(txtIndex.Text) - 1;
                if (idx < 0 || idx > Annotation.Sentences.Length - 1)
                {
                    throw new Exception();
                }
                await Navigation.PopAsync();
                SelectedSentenceChanged(idx);
            }
            catch (Exception)
            {
                await DisplayAlert("Error", $"Pease enter a value between 1 and {Annotation.Sentences.Length}", "OK");
            }
        }
        async void BtnSearch_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtSearch.Text))
            {
                await DisplayAlert("No text", "Please enter a search text", "OK");
                return;
            }
            // Only a non-blank entry is stored, so the static value always holds the last real
            // search.
            SearchText = txtSearch.Text;
            Search();
        }

        void Search(bool findStarredSents = false)
        {
            _starredShown = findStarredSents;
            if (findStarredSents)
            {
                _selIndexes = Annotation.GetStarredSents();
            }
            else
            {
                _selIndexes = Annotation.Search(SearchText);
            }
            // Each index becomes a view model. The sentence is trimmed of line breaks, spaces and
            // tabs. A non-empty English translation is appended on a new line, or a premium notice
            // is appended instead when the translations module is not licensed. ToList fixes the
            // results at this moment.
            lvSearchResults.ItemsSource = _selIndexes.Select(n =>
                                                    {
                                                        var sentence = Annotation.Sentences[n].Trim('\r', '\n', ' ', '\t');
                                                        if (!string.IsNullOrEmpty(Annotation.SentenceTranslationsEn[n]))
                                                        {
                                                            if (Licensing.HasTranslationsModule)
                                                            {
                                                                sentence += "\n" + Annotation.SentenceTranslationsEn[n];
                                                            }
                                                            else
                                                            {
                                                                sentence += "\nPremium users see the translation here";
                                                            }
                                                        }
                                                        return new SearchResultViewModel()
                                                        {
                                                            Index = n,
                                                            Sentence = sentence,
                                                        };
                                                    }).ToList();
            const string MsgTap = "Tap one of the results to open it in the reader.";
            const string MsgNoneFound = "Nothing found. Enter a text exactly as it occurs in the Chinese text. Only for HSK Sentences you can also search the Pinyin and English translation. For Pinyin please use tone numbers (1-5 at the end of each syllable).";
            const string MsgNoneStarredFound = "Nothing found. Tap the star next to the translation to mark a sentence.";
            // The header is replaced on every search. An empty result shows the message for the
            // starred or the text mode; otherwise it shows the tap hint.
            lvSearchResults.Header = new Xamarin.Forms.Label()
            {
                Text = _selIndexes.Count == 0 ? (findStarredSents ? MsgNoneStarredFound : MsgNoneFound) : MsgTap
            };
        }

        async void BtnNewText_Clicked(object sender, EventArgs e)
        {
            try
            {
                var title = "";
                // The title is "Favorites" when the starred list is shown or the search box is
                // empty. Otherwise it is the trimmed search text in quotes after "- ", so " abc "
                // becomes - "abc".
                if (_starredShown || string.IsNullOrEmpty(txtSearch.Text))
                {
                    title += "Favorites";
                }
                else
                {
                    title += "- \"" + txtSearch.Text.Trim() + "\"";
                }
                Annotation.SavedText = await Annotation.CreateNewText(_selIndexes, title);
                Parent.Reset();
                // The busy indicator is shown after Parent.Reset. On failure the catch logs the
                // error and hides the indicator before alerting.
                BusyIndicator.Show("Loading...");
                await Annotation.AnnotateText(true, true, Annotation.SavedText, false);
                await Navigation.PopAsync();

            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Logger.LogType.Error, "BtnNewText_Clicked");
                BusyIndicator.Hide();
                await DisplayAlert("Error", "The results could not be opened as new text.", "OK");
            }
        }

        async void LvSearchResults_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Items come from Search, so each is a SearchResultViewModel whose Index is the
            // zero-based sentence to open after this page is popped.
            var item = e.Item as SearchResultViewModel;
            int idx = item.Index;
            await Navigation.PopAsync();
            SelectedSentenceChanged(idx);
        }

        public class SearchResultViewModel
        {
            public int Index { get; set; }
            /// <summary>
            /// Position line for one result. Example: Index 4 of 200 sentences gives idx 5 and 5 /
            /// 200 * 100 = 2.5, shown as "at 2.50%; Sentence nr. 5/200"; "#0.00" always prints two
            /// decimals.
            /// </summary>
            public string IndexText
            {
                get
                {
                    var idx = Index + 1;
                    var p = ((double)idx / (double)Annotation.Sentences.Length) * 100.0;
                    return $"at {p.ToString("#0.00")}%; Sentence nr. {idx}/{Annotation.Sentences.Length}";
                }
            }
            public string Sentence { get; set; }
            /// <summary>
            /// This is the property the list cell binds to: the sentence text, then the same
            /// position line that IndexText builds.
            /// </summary>
            public string Text
            {
                get
                {
                    var idx = Index + 1;
                    var p = ((double)idx / (double)Annotation.Sentences.Length) * 100.0;
                    var s = $"at {p.ToString("#0.00")}%; Sentence nr. {idx}/{Annotation.Sentences.Length}";
                    return $"{Sentence}\n{s}";
                }
            }
        }

        /// <summary>
        /// Renders a result as one label bound to the view model's Text, in black on white and
        /// slightly larger than the default. Errors during construction are logged rather than
        /// thrown.
        /// </summary>
        public class CustomCellSearch : Xamarin.Forms.ViewCell
        {
            CustomControls.PELMETRALabel lblSentence = new CustomControls.PELMETRALabel();

            public CustomCellSearch()
            {
                try
                {
                    lblSentence.FontSize += 2;
                    lblSentence.SetBinding(Xamarin.Forms.Label.TextProperty, "Text");
                    lblSentence.BackgroundColor = Xamarin.Forms.Color.White;
                    lblSentence.TextColor = Xamarin.Forms.Color.Black;
                    View = lblSentence;
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, Logger.LogType.Error, ".ctor");
                }
            }
        }

    }
}
