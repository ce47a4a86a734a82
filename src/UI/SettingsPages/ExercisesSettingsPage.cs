/*
 * Settings page with a title and black background, showing a scrollable ExercisesSettingsView that
 * gets this page as its host.
 */
using TorlaDex.UI.CustomControls;
using TorlaDex.UI.Exercises;
using Xamarin.Forms;

namespace TorlaDex.UI.SettingsPages
{
    public class ExercisesSettingsPage : PELMETRAContentPage
    {
        public ExercisesSettingsPage() : base(true)
        {
            this.Title = "Exercise Settings";
            BackgroundColor = Color.Black;
            this.Content = new ScrollView { Content = new ExercisesSettingsView(this) };
            this.Content.Margin = DEFAULT_PAGE_MARGIN;
        }
    }
}
