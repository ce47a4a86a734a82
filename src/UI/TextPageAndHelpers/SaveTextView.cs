/*
 * Shows a half-transparent overlay inside a given AbsoluteLayout that asks for a title for the
 * current Annotation.SavedText. ShowSaveDialog must run first, because it stores the layout that
 * HideSaveDialog later removes the overlay from. Save checks the title, then saves the text as new
 * or updates its existing record, and raises TextSaved.
 */
using System;

using Xamarin.Forms;
using TorlaDex.UI.CustomControls;
using System.Threading.Tasks;
using TorlaDex.Model;
using System.Linq;

namespace TorlaDex.UI.TextPageAndHelpers
{
	public class SaveTextView : Grid
	{
		/// <summary>
		/// Stays null until ShowSaveDialog runs, so HideSaveDialog does nothing before then.
		/// </summary>
		AbsoluteLayout AlParent;



		public event EventHandler TextSaved;

		public SaveTextView():base()
		{

		}
		public async Task ShowSaveDialog(PELMETRAContentPage pParent, AbsoluteLayout alParent)
		{
			try
			{
				AlParent = alParent;

				VerticalOptions = LayoutOptions.FillAndExpand;
				HorizontalOptions = LayoutOptions.FillAndExpand;
				BackgroundColor = new Color(0.5, 0.5, 0.5, 0.5);

				var st = new StackLayout() { BackgroundColor = Color.Black, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start };

				
				// Clearing first lets one instance be shown again without stacking old content.
				this.Children.Clear();
				this.AddChild(st);

				var ent = new Entry{ };

				var title = "Please enter a title for the text";
				// The title "LastText" marks a text not yet saved under its own name, so any other
				// title prefills the entry for renaming.
				if(Annotation.SavedText.Title != "LastText")
				{
					title = "Text already saved. Change the title to rename it";
					ent.Text = Annotation.SavedText.Title;
				}

				st.AddChild(new Label() { Text = title });
				
				st.AddChild(ent);

				var btnSave = new PELMETRAButton("Save", false) { Large = true };
				btnSave.Clicked += async (o, e) =>
				{
					// Only the validation failures set this, so the dialog stays open for another
					// try and every other exit closes it.
					var keepOpen = false;
					try
					{
						if (string.IsNullOrWhiteSpace(ent.Text)) {
							PELMETRAToast.Show("Please enter a title", true);
							keepOpen = true;
							return;
						}
						// An unchanged title closes the dialog without saving or raising
						// TextSaved.
						if (Annotation.SavedText.Title == ent.Text)
							return;

						var allTexts = await SavedText.GetList();
						if (allTexts.Any(n => n.Title == ent.Text))
						{
							PELMETRAToast.Show("A text with this title already exists. Please choose another title", true);
							keepOpen = true;
							return;
						}

						// Read before the next line overwrites the title.
						var isLastText = Annotation.SavedText.Title == "LastText";

						Annotation.SavedText.Title = ent.Text;
						// Kept unless missing (NaN) or not positive.
						if(double.IsNaN(Annotation.SavedText.Difficulty) || Annotation.SavedText.Difficulty <= 0)
						{
							Annotation.SavedText.Difficulty = new Model.Annotator.TextInfo(Annotation.GetAnnWords(false)).Difficulty;
						}
						if (isLastText)
						{ 
							Annotation.SavedText.ID = new Guid();
							await Annotation.SavedText.SaveNew(Annotation.Text);
						}
						else
						{
							await Annotation.SavedText.SaveEdit();
						}

						PELMETRAToast.Show($"Successfully saved \"{ent.Text}\"!", true);

						TextSaved?.Invoke(this, new EventArgs());
					}
					catch (Exception ex)
					{
						await pParent.ShowErrorMessage("Error - text could not be saved", ex);
					} finally { 
						if (!keepOpen)
							HideSaveDialog();
					}
				};

				var btnCancel = new PELMETRAButton("Cancel", false) { Large = true };
				btnCancel.Clicked += (o, e) => HideSaveDialog();

				// The star column pushes both buttons to the right.
				var grBtns = PELMETRAGrid.GetColumnsGrid(GridLength.Star, GridLength.Auto,GridLength.Auto);
				

				grBtns.AddChildInCol(btnCancel, 1);
				grBtns.AddChildInCol(btnSave, 2);
				

				st.AddChild(grBtns);


				alParent.Children.Add(this, new Rectangle(new Point(0,0),new Size(alParent.Width,alParent.Height)));
				ent.Focus();
			}
			catch (Exception ex) 
			{
				await pParent.ShowErrorMessage(ex);
			}
		}
		public void HideSaveDialog()
		{
			if (AlParent != null && AlParent.Children.Contains(this))
			{
				AlParent.Children.Remove(this);
			}
		}
	}
}
