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
				int same = 0, diff = 0;
				foreach (var st in await SavedText.GetList()) {
					await Annotation.AnnotateText(true, false, st);
					for (int i = 0; i < Annotation.Sentences.Length; i++) {
						var a = string.Join(" ", Annotation.GetAnnSentence(i).Select(w => w.Key.Trim()));
						var p1 = Annotation.GetToneMarkedPinyin(i);
						var segs = new Segmenter(false).Segment(Annotation.Sentences[i].Trim());
						var b = string.Join(" ", segs.Select(w => w.Key.Trim()));
						var p2 = string.Join(" ", segs.Select(w => w.IsHanziEntry ? Pinyin.GetToneMarkedPinyin(w.AnnotationPinyin, w.Tones) : w.Key));
						if (a == b) same++; else { diff++; o.WriteLine(st.Title + " " + i + ": " + a + "  <>  " + b); }
						if (a == b && p1.Trim() != p2.Trim()) o.WriteLine("py " + p1 + " <> " + p2);
					}
				}
				o.WriteLine(same + " same, " + diff + " differ");
			});
		}
	}
}
