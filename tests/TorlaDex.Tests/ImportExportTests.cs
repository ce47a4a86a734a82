using System.IO;
using System.Linq;
using TorlaDex.Model;
using TorlaDex.UI.Flashcards;
using TorlaDex.UI.Flashcards.Data;
using TorlaDex.UI.MainMenuPages;
using Xunit;

namespace TorlaDex.Tests
{
	[Collection(AppCollection.Name)]
	public class ImportExportTests
	{
		readonly AppFixture app;

		public ImportExportTests(AppFixture app)
		{
			this.app = app;
		}

		/// <summary>
		/// All data exported to an .rlx file, deleted, and imported back from that file comes
		/// back: known and starred words, starred sentences, flashcards and one's own texts.
		/// </summary>
		[Fact]
		public void ExportDeleteImportRestoresAllData()
		{
			app.Run(async () => {
				await KnownWordsList.DefInst.Insert(new KnownWord("電腦", "电脑", "我有电脑。"));
				await new StarredWord("飯館", "饭馆", "他们在饭馆吃饭。").AddToList();
				await StarredSentsList.DefInst.Insert(new StarredSent("他们在饭馆吃饭。", "id§001005|sc§他们在饭馆吃饭。|tc§他們在飯館吃飯。"));
				await FCItem.CreateTable();
				await new ReviewFlashcardItemsCollection().Save(new FCItem("飯館", "饭馆", FlashcardGroups.Words, 3));
				await new SavedText("Tea", 0, DSTextType.PlainText).SaveNew("我喜欢喝茶。");
			});
			string exported = null;
			app.Run(async () => {
				var page = new ImportExportPage();
				AndroidHost.HostPlatform.EnableTree(page);
				await ExportData.Export(page);
				exported = Directory.GetFiles(app.DataDir, "*.rlx", SearchOption.AllDirectories).Single();

				await ExportData.DeleteAll();
				Assert.Empty(await KnownWordsList.DefInst.LoadList());
				Assert.Empty(await StarredWordsList.DefInst.LoadList());
				Assert.Empty(await FCItem.GetList());
				Assert.DoesNotContain(await SavedText.GetList(), n => n.Title == "Tea");
				Assert.DoesNotContain(await TextInDB.GetList(), n => n.Text == "我喜欢喝茶。");

				Assert.Equal("Successfully imported!", await ExportData.Import(File.ReadAllText(exported), ImportType.Add));
				Assert.True(KnownWordsList.DefInst.IsInListSync("电脑"));
				Assert.True(StarredWordsList.DefInst.IsInListSync("饭馆"));
				Assert.True(StarredSentsList.DefInst.IsInListSync("他们在饭馆吃饭。"));
				Assert.Equal(3, (await FCItem.GetList()).Single(n => n.KeyTrad == "飯館").CorrectAnswersCount);
			});
			app.Run(async () => {
				var tea = (await SavedText.GetList()).Single(n => n.Title == "Tea");
				Assert.Equal("我喜欢喝茶。", await tea.GetText());
			});
		}
	}
}
