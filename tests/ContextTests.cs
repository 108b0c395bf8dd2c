/*
 * Checks the named caret contexts of Razor and HTML views. Each case opens one view through the
 * test site with the caret where "[||]" stands, takes the single exported context provider with
 * the given name, sets every one of its parameters to the case's tag name, and compares the
 * provider's answer with the expected one.
 */
using System.Linq;
using DevExpress.CodeRush.Foundation.Contexts;
using NUnit.Framework;

namespace Tests {
	[TestFixture]
	public class ContextTests {
		/// <summary>
		/// The open-tag cases show that a tag name matches without regard to case ("DIV" matches
		/// div), and that a caret right before "&lt;", a quote or "@" lies outside the context.
		/// </summary>
		[TestCase("InHtml", "<p>a[||]b</p>", null, true)]
		[TestCase("InHtml", "@{ var [||]a = 1; }", null, false)]
		[TestCase("InHtmlAttributeName", "<a hr[||]ef=\"x\">", null, true)]
		[TestCase("InHtmlAttributeName", "<a href=\"[||]x\">", null, false)]
		[TestCase("InHtmlAttributeValue", "<a href=\"x[||]y\">", null, true)]
		[TestCase("InHtmlAttributeValue", "<a href=x[||]y>", null, true)]
		[TestCase("InHtmlAttributeValue", "<a href=[||]\"xy\">", null, false)]
		[TestCase("InHtmlComment", "<!-- a[||]b -->", null, true)]
		[TestCase("InHtmlComment", "<[||]!-- ab -->", null, false)]
		[TestCase("InHtmlOpenTag", "<d[||]iv class=\"a\">x</div>", null, true)]
		[TestCase("InHtmlOpenTag", "<d[||]iv class=\"a\">x</div>", "DIV", true)]
		[TestCase("InHtmlOpenTag", "<d[||]iv class=\"a\">x</div>", "span", false)]
		[TestCase("InHtmlOpenTag", "[||]<div>x</div>", null, false)]
		[TestCase("InRazor", "@{ var [||]a = 1; }", null, true)]
		[TestCase("InRazor", "[||]@{ var a = 1; }", null, false)]
		public void ContextAnswersForTheCaret(string name, string source, string tagName, bool expected) {
			using(var host = TestSite.Open("views/home/index.cshtml", source)) {
				// Single throws unless exactly one exported provider has the name, so context
				// names must stay unique.
				var provider = host.GetExports<DefaultContextProvider>().Single(p => p.Name == name);
				var parameters = provider.GetParameters();
				foreach(var parameter in parameters)
					parameter.Value = tagName;
				Assert.AreEqual(expected, provider.IsSatisfiedAsync(host, parameters).Result);
			}
		}
	}
}
