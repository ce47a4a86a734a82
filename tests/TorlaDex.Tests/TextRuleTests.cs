using System.Linq;
using TorlaDex.Model;
using Xunit;

namespace TorlaDex.Tests
{
	/// <summary>How a text becomes sentences of words with pinyin.</summary>
	[Collection(AppCollection.Name)]
	public class TextRuleTests
	{
		readonly AppFixture app;

		public TextRuleTests(AppFixture app)
		{
			this.app = app;
		}

		/// <summary>The words and the pinyin with tone numbers of each sentence, sentences parted by " | ".</summary>
		static (string words, string pinyin) Annotated()
		{
			var sentences = Enumerable.Range(0, Annotation.Sentences.Length);
			return (string.Join(" | ", sentences.Select(i => string.Join(" ", Annotation.GetAnnSentence(i).Select(w => w.Key.Trim())))),
				string.Join(" | ", sentences.Select(i => Annotation.GetToneMarkedPinyin(i).Trim())));
		}

		/// <summary>
		/// A text of one's own (clipboard, file) is split into sentences and each is cut into the
		/// longest dictionary words, with their pinyin; 得, 地, 为 and 只 take their tone from the
		/// words around them in their own sentence; traditional characters are read as simplified in
		/// simplified mode.
		/// </summary>
		[Theory]
		[InlineData("你好！我是中国人，我家在北京。", "你好 ！ | 我 是 中国人 ， 我 家 在 北京 。", "ni3hao3 ！ | wo3 shi4 zhong1guo2ren2 ， wo3 jia1 zai4 bei3jing1 。")]
		[InlineData("他跑得很快。", "他 跑得 很 快 。", "ta1 pao3de5 hen3 kuai4 。")]
		[InlineData("我得走了。", "我 得 走了 。", "wo3 dei3 zou3le5 。")]
		[InlineData("我在地上。", "我 在 地 上 。", "wo3 zai4 di4 shang4 。")]
		[InlineData("你为什么不去？", "你 为 什么 不 去 ？", "ni3 wei4 shen2me5 bu4 qu4 ？")]
		[InlineData("我是學生。", "我 是 学生 。", "wo3 shi4 xue2sheng5 。")]
		[InlineData("他只买了一只狗。", "他 只 买了 一 只 狗 。", "ta1 zhi3 mai3le5 yi1 zhi1 gou3 。")]
		[InlineData("他变了,我为你高兴。", "他 变了 , 我 为 你 高兴 。", "ta1 bian4le5 , wo3 wei4 ni3 gao1xing4 。")]
		public void OwnTextIsSegmentedWithPinyin(string text, string words, string pinyin)
		{
			app.Run(async () => {
				var own = new SavedText("Own text", 0, DSTextType.PlainText);
				own.SetText(text);
				Assert.True(await Annotation.AnnotateText(true, false, own));
				Assert.Equal((words, pinyin), Annotated());
			});
		}

		/// <summary>A built-in text is read with the words and pinyin of its own annotation.</summary>
		[Fact]
		public void BuiltInTextKeepsItsAnnotation()
		{
			app.Run(async () => {
				var article = (await SavedText.GetList()).Single(n => n.Title == "An Article");
				Assert.True(await Annotation.AnnotateText(true, false, article));
				var (words, pinyin) = Annotated();
				Assert.StartsWith("你好 ！ 我 姓 王 。 | 我 是 中国人 ， 我 家 在 北京 。 | 我 今年 二十 岁 ， 是 大学生 。 |", words);
				Assert.StartsWith("ni3hao3 ！ wo3 xing4 wang2 。 | wo3 shi4 zhong1guo2ren2 ， wo3 jia1 zai4 bei3jing1 。 |", pinyin);
			});
		}

		/// <summary>
		/// Sentences end after 。！？ and line breaks and keep their closing quotes and white space;
		/// a sentence longer than the limit is cut after its last comma that fits, else at the
		/// limit; traditional characters turn simplified unless the original is asked for.
		/// </summary>
		[Theory]
		[InlineData("你好！我姓王。", -1, false, "你好！|我姓王。")]
		[InlineData("他说：“你好。”我笑了。", -1, false, "他说：“你好。”|我笑了。")]
		[InlineData("真的吗？！好。\n\n再见", -1, false, "真的吗？！|好。\n\n|再见")]
		[InlineData("一二三，四五六七，八九。", 8, false, "一二三，|四五六七，八九。")]
		[InlineData("一二三四五六七八九十。", 4, false, "一二三四|五六七八|九十。")]
		[InlineData("我是學生。", -1, false, "我是学生。")]
		[InlineData("我是學生。", -1, true, "我是學生。")]
		public void TextIsSplitIntoSentences(string text, int maxChars, bool keepOriginal, string sentences)
		{
			Assert.Equal(sentences.Split('|'), SentenceSplitter.SplitSentences(text, maxChars, keepOriginal));
		}
	}
}
