// The host example: starts the features in the host stand-in on a site folder and prints what one command
// computes for a file of that site at a caret or selection given as text offsets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DevExpress.CodeAnalysis.Html;
using DevExpress.CodeAnalysis.Navigation;
using DevExpress.CodeAnalysis.Selection;
using DevExpress.CodeRush.Core;
using DevExpress.CodeRush.Foundation.Contexts;
using DevExpress.CodeRush.Foundation.Navigation;
using DevExpress.CodeRush.Foundation.Selection;
using DevExpress.CodeRush.VisualStudio.Commands;
using HostStandIn;
using Microsoft.CodeAnalysis.Text;

namespace Example {
	static class Program {
		const string Usage = "usage: Example.exe tree|contexts|expand|duplicate|duplicate-line|views|gotodef <site> <file> [<start> [<end>]] [count|tagName=<name>]";
		/// <summary>
		/// The list's own members serve as the collector, so the locations a provider collects can
		/// be read back by enumerating it afterwards.
		/// </summary>
		sealed class Collector : List<ILocationWithInfo>, INavigationLocationsCollector { }

		static int Main(string[] args) {
			if(args.Length < 3) {
				Console.Error.WriteLine(Usage);
				// Exit code 2 marks a wrong command line; a run that completes returns 0.
				return 2;
			}
			string site = Path.GetFullPath(args[1]);
			string file = Path.Combine(site, args[2]);
			string text = File.ReadAllText(file);
			// Only arguments made of digits count as numbers, so a "tagName=div" setting is
			// skipped; for "expand site a.cshtml 10 25 3" this gives [10, 25, 3].
			int[] numbers = args.Skip(3).Where(a => a.All(char.IsDigit)).Select(int.Parse).ToArray();
			int start = numbers.FirstOrDefault();
			// With one number the selection is an empty caret at that offset; with none, the caret
			// is at 0.
			var span = TextSpan.FromBounds(start, numbers.Length > 1 ? numbers[1] : start);
			using(var host = new EditorHost(site)) {
				host.Open(file, span);
				// Single throws unless exactly one HTML selection engine is exported, and it runs
				// before the switch, so every command needs that engine.
				var engine = host.GetExports<IAdvancedSelectionEngine>().Single(e => e.GetLanguage() == "HTML");
				switch(args[0]) {
					case "tree":
						Print(host.GetExports<IHtmlLanguageService>().Single().GetDocument(file).Root, 0);
						break;
					case "contexts":
						// Providers are sorted by name so the output keeps the same order from run
						// to run.
						foreach(DefaultContextProvider provider in host.GetExports<DefaultContextProvider>().OrderBy(p => p.Name)) {
							var parameters = provider.GetParameters();
							// Each "name=value" argument sets the value of every parameter with
							// that name; "a=b=c" sets "b", because only the first two pieces are
							// read.
							foreach(string[] setting in args.Where(a => a.Contains('=')).Select(a => a.Split('=')))
								foreach(var parameter in parameters.Where(p => p.Name == setting[0]))
									parameter.Value = setting[1];
							Console.WriteLine(provider.Name + ": " + provider.IsSatisfiedAsync(host, parameters).Result);
						}
						break;
					case "expand":
						// The third number gives the step count, 4 by default; reducing as many
						// times as it expanded shows whether each reduction retraces an expansion.
						int count = numbers.Length > 2 ? numbers[2] : 4;
						for(int i = 0; i < count; i++) {
							span = engine.ExpandSelection(host, span);
							Console.WriteLine("expand " + Show(text, span));
						}
						for(int i = 0; i < count; i++) {
							span = engine.ReduceSelection(host, span);
							Console.WriteLine("reduce " + Show(text, span));
						}
						break;
					case "duplicate":
					case "duplicate-line":
						var context = new DuplicateCodeContext(host, SourceText.From(text), span);
						DuplicatedCode duplicated = args[0] == "duplicate" ? engine.DuplicateSelection(context) : engine.DuplicateLine(context);
						Console.WriteLine(duplicated == null ? "nothing to duplicate" : "insert at " + duplicated.Position + ": " + Escape(duplicated.Text));
						break;
					case "views":
						foreach(INavigationProvider provider in host.GetExports<INavigationProvider>()) {
							var collector = new Collector();
							// The cast throws for a provider that does not also implement
							// INamedProvider.
							Console.WriteLine(((INamedProvider)provider).Name + " available: " + provider.IsAvailable(host).Result);
							provider.CollectNavigationLocations(host, collector).Wait();
							foreach(ILocationWithInfo location in collector)
								Console.WriteLine("  " + location.FilePath + " (" + location.Line + "," + location.Offset + ")");
						}
						break;
					case "gotodef":
						// The command goes only through the host's CommandExecuting event, and the
						// result shows whether a handler cancelled the default action.
						var command = host.ExecuteCommand(VisualStudioCommands.CMDSETID_StandardCommandSet97, 935);
						Console.WriteLine("default command cancelled: " + command.CancelDefault);
						break;
					default:
						Console.Error.WriteLine(Usage);
						return 2;
				}
			}
			return 0;
		}
		static void Print(HtmlSyntaxNode node, int depth) {
			// Each level indents by two spaces, so depth 3 prints six spaces before the node's
			// kind and span.
			Console.WriteLine(new string(' ', depth * 2) + node.Kind + " " + node.Span + " " + Escape(node.ToFullString()));
			foreach(HtmlSyntaxNode child in node.Children)
				Print(child, depth + 1);
		}
		static string Show(string text, TextSpan span) {
			// The span must lie within the text, or Substring throws.
			return span + " " + Escape(text.Substring(span.Start, span.Length));
		}
		static string Escape(string text) {
			// Line breaks are shown as \r and \n so each printed node or span stays on a single
			// output line.
			return "\"" + text.Replace("\r", "\\r").Replace("\n", "\\n") + "\"";
		}
	}
}
