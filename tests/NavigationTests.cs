/*
 * Tests the view navigation feature over a small MVC site: a controller, a view that renders a
 * partial, an About view and a shared partial. Each case puts the caret after some text, collects
 * the single navigation provider's locations, and checks them along with whether the provider says
 * it is available. The second test runs two standard command IDs and checks whether the host
 * navigated.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DevExpress.CodeAnalysis.Navigation;
using DevExpress.CodeRush.Foundation.Navigation;
using DevExpress.CodeRush.VisualStudio.Commands;
using HostStandIn;
using NUnit.Framework;

namespace Tests {
	[TestFixture]
	public class NavigationTests {
		const string Controller = "using System.Web.Mvc;\nnamespace Site {\n\tpublic class HomeController : Controller {\n" +
			"\t\tpublic ActionResult Index() { return View(); }\n" +
			"\t\tpublic ActionResult About() { return View(\"About\"); }\n" +
			"\t\tpublic ActionResult Row() { return PartialView(\"_row\"); }\n" +
			"\t\tpublic ActionResult Lost() { return View(\"Missing\"); }\n\t}\n}";
		const string ControllerFile = "controllers/homecontroller.cs";
		const string IndexFile = "views/home/index.cshtml";

		sealed class Collector : List<ILocationWithInfo>, INavigationLocationsCollector { }

		static EditorHost OpenSite(string file, string caretAfter) {
			var sources = new Dictionary<string, string> {
				{ ControllerFile, Controller },
				{ IndexFile, "<p>@Html.Partial(\"_row\")</p>\n<p>@Html.Partial(\"../shared/_row.cshtml\")</p>" },
				{ "views/home/about.cshtml", "<h1>About</h1>" },
				{ "views/shared/_row.cshtml", "<div>row</div>" }
			};
			// The caret goes right after the first occurrence of caretAfter. The sources are then
			// flattened into the name, text, name, text list that TestSite.Open takes.
			int caret = sources[file].IndexOf(caretAfter) + caretAfter.Length;
			sources[file] = sources[file].Insert(caret, "[||]");
			return TestSite.Open(sources.SelectMany(s => new[] { s.Key, s.Value }).ToArray());
		}
		static string ViewPath(EditorHost host, string file, string view) {
			// Cuts the file's relative path off the host's full path to get the site folder, then
			// appends the view, turns slashes into backslashes and lowers the case, giving the
			// form the collected locations take.
			return (host.FilePath.Remove(host.FilePath.Length - file.Length) + view).Replace("/", "\\").ToLowerInvariant();
		}

		/// <summary>
		/// An explicit name finds the view in the controller's folder, no name uses the action's
		/// name, and a partial found only in the shared folder is offered from there. A relative
		/// path resolves from the view's folder, and a view that exists nowhere gives no location
		/// and no availability.
		/// </summary>
		[TestCase(ControllerFile, "View(\"Ab", "views/home/about.cshtml")]
		[TestCase(ControllerFile, "return View(", "views/home/index.cshtml")]
		[TestCase(ControllerFile, "PartialView(\"_r", "views/shared/_row.cshtml")]
		[TestCase(IndexFile, "Partial(\"_r", "views/shared/_row.cshtml")]
		[TestCase(IndexFile, "Partial(\"../s", "views/shared/_row.cshtml")]
		[TestCase(ControllerFile, "View(\"Mis", null)]
		public void GoToViewOffersTheViewFile(string file, string caretAfter, string view) {
			using(var host = OpenSite(file, caretAfter)) {
				var provider = host.GetExports<INavigationProvider>().Single();
				var collector = new Collector();
				provider.CollectNavigationLocations(host, collector).Wait();
				Assert.AreEqual(view != null, provider.IsAvailable(host).Result);
				CollectionAssert.AreEqual(view == null ? new string[0] : new[] { ViewPath(host, file, view) }, collector.Select(l => l.FilePath));
			}
		}

		/// <summary>
		/// Command 935 with a resolving view navigates once to it and sets both cancel flags.
		/// Command 936, or a name that resolves to no view, leaves both flags false and navigates
		/// nowhere.
		/// </summary>
		[TestCase("View(\"Ab", 935, true)]
		[TestCase("View(\"Ab", 936, false)]
		[TestCase("View(\"Mis", 935, false)]
		public void GoToDefinitionNavigatesOnlyWhenAViewResolves(string caretAfter, int command, bool navigates) {
			using(var host = OpenSite(ControllerFile, caretAfter)) {
				var args = host.ExecuteCommand(VisualStudioCommands.CMDSETID_StandardCommandSet97, command);
				Assert.AreEqual(navigates, args.CancelDefault);
				Assert.AreEqual(navigates, args.CancelEvent);
				CollectionAssert.AreEqual(navigates ? new[] { ViewPath(host, ControllerFile, "views/home/about.cshtml") } : new string[0], host.Navigations);
			}
		}
	}
}
