/*
 * Builds the text library as a scrolling stack of accordions over the saved texts loaded in Init.
 * Each accordion gets a factory that takes a sort order and returns StoryView items for its subset
 * of the shared stories list, built through GetStoriesStackLayout. The expanded state of each
 * section is written back to Settings through OnOpenClose. Content is set only in Init, so the
 * view shows nothing until Init has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorlaDex.Model;
using TorlaDex.UI.CustomControls;
using Xamarin.Forms;

namespace TorlaDex.UI.MainPageAndHelpers
{
    public class StoriesListView : PELMETRAContentView
    {
        /// <summary>
        /// Filled once by Init; every factory below filters this same list, so all sections reflect
        /// the texts as they were when Init ran.
        /// </summary>
        private List<SavedText> stories;

        private LocalTextsPage ParentPage { get; set; }

        private PELMETRAWhiteLabel lblShowAll = new PELMETRAWhiteLabel("Show all")
        {
            FontSize = 15,
            VerticalOptions = LayoutOptions.Center,
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalTextAlignment = TextAlignment.End,
            HorizontalOptions = LayoutOptions.End
        };

        private FFImageLoading.Forms.CachedImage imgOpen = new FFImageLoading.Forms.CachedImage()
        {
            Source = "accordiondown.png",
            HeightRequest = 32,
            WidthRequest = 32,
        };

        private FFImageLoading.Forms.CachedImage imgClose = new FFImageLoading.Forms.CachedImage()
        {
            Source = "accordionup.png",
            HeightRequest = 32,
            WidthRequest = 32,
        };

        public StoriesListView(LocalTextsPage parent)
        {
            ParentPage = parent;
        }

        public async Task Init()
        {      
            stories = await SavedText.GetList();                                    

            var sl = new StackLayout();

            // The "Continue reading" section exists only when at least one text has a reading
            // position past character 0.
            if(stories.Where(st => st.CurrPosCharIdx > 0).Count() > 0)
            {
                // The second factory for this accordion takes the first started text in the order
                // SavedText.GetList returned, because Take(1) runs before GetStoriesStackLayout
                // sorts. Like calcStories1, it ignores the requested order and always sorts by
                // date.
                Func<PELMETRAAccordionV2.SortOrder, View> calcLastStory = so =>
                {
                    return GetStoriesStackLayout(stories.Where(st => st.CurrPosCharIdx > 0).Take(1).ToList(), 
                        PELMETRAAccordionV2.SortOrder.Chonological);
                    };

                Func<PELMETRAAccordionV2.SortOrder, View> calcStories1 = so =>
                {
                    return GetStoriesStackLayout(stories.Where(st => st.CurrPosCharIdx > 0).ToList(),
                        PELMETRAAccordionV2.SortOrder.Chonological);
                    };

                sl.AddChild(new PELMETRAAccordionV2(calcStories1, calcLastStory, "Continue reading",
                    Settings.AccRecentlyIsExpanded, false, PELMETRAAccordionV2.SortOrder.NotReSortable)
                {
                    OnOpenClose = isOpen => Settings.AccRecentlyIsExpanded = isOpen
                });
            }

            Func<PELMETRAAccordionV2.SortOrder, View> calcRec = so =>
            {
                // Keeps texts whose difficulty is within one of the known-character count divided
                // by 100 (integer division), leaving out editable and already started texts. For
                // example, 450 known characters gives 4, so difficulties 3 to 5 qualify; fewer
                // than 100 gives 0, so -1 to 1.
                return GetStoriesStackLayout(stories.Where(st => st.Difficulty >= Settings.KnownChars.Length / 100 - 1 
                    && st.Difficulty <= Settings.KnownChars.Length / 100 + 1 && ! st.CanBeEdited && ! (st.CurrPosCharIdx > 0)).ToList(), so);
            };
            sl.AddChild(new PELMETRAAccordionV2(calcRec, null, "Recommended", 
                Settings.AccRecommendationsIsExpanded, false, PELMETRAAccordionV2.SortOrder.Alphabetical,
                "Texts that we think would be appropriate for your current skill level", ParentPage)
            {
                OnOpenClose = isOpen => Settings.AccRecommendationsIsExpanded = isOpen
            });


            Func<PELMETRAAccordionV2.SortOrder, View> calcUseText = so =>
            {
                var l = stories.Where(st => st.SavedTType == SavedText.SavedTextType.UserText).ToList();
                // With no user texts, the section shows a hint label instead of an empty stack.
                if (l.Count() == 0)
                {
                    return new PELMETRAWhiteLabel("Use the buttons at the bottom of the page to load your own texts into the app - they will be automatically annotated with Pinyin, and Google Translations will be provided.");
                }
                return GetStoriesStackLayout(l.ToList(), so);
            };

            Func<PELMETRAAccordionV2.SortOrder, View> calcHSK = so =>
            {
                return GetStoriesStackLayout(stories.Where(st => st.SavedTType == SavedText.SavedTextType.HSKSentence).ToList(), so);
            };
            // Sections appear in the order they are added to sl, not the order their factories are
            // declared: Continue reading, Recommended, HSK Sentences, Articles & Short Stories,
            // User-created Texts, All Texts.
            sl.AddChild(new PELMETRAAccordionV2(calcHSK, null, "HSK Sentences", Settings.AccHSKSentsIsExpanded, false, PELMETRAAccordionV2.SortOrder.Alphabetical,
                "HSK sentences are great for learning to read step by step or HSK test preparation. All sentences only use characters in the according HSK level. Also features lots of explanations (particularly on the lower levels). Manual translations and Pinyin are available for all levels.", ParentPage)
            {
                OnOpenClose = isOpen => Settings.AccHSKSentsIsExpanded = isOpen
            });

            Func<PELMETRAAccordionV2.SortOrder, View> calcStories = so =>
            {
                var l = stories.Where(st => st.SavedTType == SavedText.SavedTextType.Story).ToList();
                return GetStoriesStackLayout(l.ToList(), so);
            };
            sl.AddChild(new PELMETRAAccordionV2(calcStories, null, "Articles & Short Stories", Settings.AccStoriesIsExpanded, false, PELMETRAAccordionV2.SortOrder.Alphabetical, "Great for additional reading practice, with manual translations and Pinyin are available for all levels. (Unlike HSK Sentences no explanations are given here.)", ParentPage)
            {
                OnOpenClose = isOpen => Settings.AccStoriesIsExpanded = isOpen
            });

            Content = new ScrollView()
            {
                Content = sl
            };

            sl.AddChild(new PELMETRAAccordionV2(calcUseText, null, "User-created Texts", 
                Settings.AccUserTextsIsExpanded, false, PELMETRAAccordionV2.SortOrder.Alphabetical,
                "Texts you loaded into the app (via the buttons below - from files, RSS Feeds or copy & paste). Automatically created Pinyin & Google translations.", ParentPage)
            {
                OnOpenClose = isOpen => Settings.AccUserTextsIsExpanded = isOpen
            });

            Func<PELMETRAAccordionV2.SortOrder, View> calcAllT = so =>
            {
                return GetStoriesStackLayout(stories.ToList(), so);
            };

            sl.AddChild(new PELMETRAAccordionV2(calcAllT, null, "All Texts", Settings.AccAllTextsIsExpanded, false,
                PELMETRAAccordionV2.SortOrder.Alphabetical)
            {
                OnOpenClose = isOpen => Settings.AccAllTextsIsExpanded = isOpen
            });

            // This last assignment wraps the stack once it holds every section.
            Content = new ScrollView()
            {
                Content = sl
            };
        }

        /// <summary>
        /// The parameter hides the field of the same name, so only the passed subset is sorted.
        /// Alphabetical orders by Title ascending; any other value orders by SortDate, newest
        /// first.
        /// </summary>
        private StackLayout GetStoriesStackLayout(List<SavedText> stories, PELMETRAAccordionV2.SortOrder so)
        {
            List<SavedText> l;
            if (so == PELMETRAAccordionV2.SortOrder.Alphabetical)
                l = stories.OrderBy(st => st.Title).ToList();
            else
                l = stories.OrderByDescending(st => st.SortDate).ToList();

            var sl = new StackLayout();
            foreach (var t in l)
            {
                var sv = new StoryView(t, ParentPage);
                // Each loop pass captures its own sv, so a delete removes only that StoryView from
                // this stack. The stories field and the stacks of other sections are not changed
                // here.
                sv.OnDelete = new Action(() =>
                {
                    sl.Children.Remove(sv);
                });

                sl.AddChild(sv);
            }

            return sl;
        }
    }
}
