using System;
using System.Linq;
using System.Threading.Tasks;
using TorlaDex.Model;
using Xunit;
using Xunit.Abstractions;

namespace TorlaDex.Tests
{
	[Collection(AppCollection.Name)]
	public class Probe
	{
		readonly AppFixture app; readonly ITestOutputHelper o;
		public Probe(AppFixture app, ITestOutputHelper o) { this.app = app; this.o = o; }

		[Fact]
		public void Show()
		{
			app.Run(async () => {
				foreach (var s in new[] { "我是中国人，我家在北京。", "他跑得很快。", "我得走了。", "他慢慢地走。", "我在地上。", "你为什么不去？", "我只有一个。", "我是學生。", "你好！我姓王。我喜欢看书，也喜欢喝茶。" }) {
					var seg = new Segmenter(false).Segment(s);
					o.WriteLine(s + " => " + string.Join("|", seg.Select(w => w.Key + "/" + w.Pinyin + "/" + w.Tones + "/" + w.IsHanziEntry)));
				}
				foreach (var st in await SavedText.GetList())
					o.WriteLine(st.Title + " " + st.TType + " " + st.SentenceCnt + " " + st.CanBeEdited);
				o.WriteLine("known " + Settings.KnownChars + " simpl " + Settings.Simplified + " prem " + Licensing.HasPremiumBundle);
			});
		}
	}
}
