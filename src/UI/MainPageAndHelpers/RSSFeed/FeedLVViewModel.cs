/*
 * Wraps one feed item for a list row and exposes its text fields, a background colour that depends
 * on read state, and a rounded difficulty. The constructor builds the info line through Update,
 * and later calls to Update rebuild it when a score arrives.
 */
namespace TorlaDex.UI.MainPageAndHelpers.RSSFeed
{
    using System;
    using System.ComponentModel;

    public class FeedLVViewModel : INotifyPropertyChanged
    {
        public FeedItem Item { get; set; }

        public string Title => Item.Title;

        public string FeedTitle => Item.FeedTitle;

        public string Link => Item.Link;

        public bool HasLink => !string.IsNullOrEmpty(Item.Link);

        private int Index { get; }

        public string InfoText { get; set; }

        /// <summary>
        /// Recomputed on every read, so it follows Item.Read with no stored state.
        /// </summary>
        public Xamarin.Forms.Color BackgroundColor => Item.Read ? Settings.BackgroundGray : Settings.BackgroundColor;

        /// <summary>
        /// Math.Round defaults to banker's rounding, so 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        public int Difficulty => (int)Math.Round(Item.Difficulty);

        public DateTime PubDate { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public FeedLVViewModel(FeedItem item, int index)
        {
            this.Index = index;
            this.Item = item;

            this.PubDate = item.PubDate;
            this.Update(item.Difficulty);
        }

        public void Update(double difficulty)
        {
            // Stored before the text is built, because Difficulty, which GetDifficultyText
            // receives, rounds this new value.
            Item.Difficulty = difficulty;
            var difficultyText = "Loading...";
            // A zero or negative score means none has arrived yet, so the line keeps "Loading...".
            if (difficulty > 0)
            {
                difficultyText = TorlaDex.Model.Annotator.TextInfo.GetDifficultyText(this.Difficulty, true);
            }

            this.InfoText = FeedTitle + " " + Item.PubDate.ToShortDateString() + " \r\nSkill level: " + difficultyText;
        }
    }
}
