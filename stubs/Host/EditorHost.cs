// Stand-in for the editor host, an extension inside Visual Studio that no registry serves: it composes the
// plug-in assemblies with MEF, offers its own services (the active document and selection, navigation
// that records and prints where it goes, Visual Studio's command events) and starts every IStartable in
// Order.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.CodeAnalysis.Navigation;
using DevExpress.CodeAnalysis.Workspaces;
using DevExpress.CodeRush.Platform;
using DevExpress.CodeRush.TextEditor;
using DevExpress.CodeRush.VisualStudio;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace HostStandIn {
	public sealed class EditorHost : IProviderContext, ICodeAnalysisDocumentProvider, IActiveContextServices, ITextView, ITextDocument, INavigationService, IVSEvents, IDisposable {
		static readonly string[] PlugIns = { "CodeAnalysis.Html", "CodeAnalysis.Html.Features" };
		readonly CompositionContainer container;
		readonly List<IStartable> started;

		public EditorHost(string siteFolder) {
			Workspace = SiteWorkspace.Create(siteFolder);
			var catalogs = PlugIns.Select(name => new AssemblyCatalog(Assembly.Load(name))).Append(new AssemblyCatalog(typeof(EditorHost).Assembly));
			container = new CompositionContainer(new AggregateCatalog(catalogs));
			var batch = new CompositionBatch();
			batch.AddExportedValue<IActiveContextServices>(this);
			batch.AddExportedValue<INavigationService>(this);
			batch.AddExportedValue<IVSEvents>(this);
			container.Compose(batch);
			started = container.GetExportedValues<IStartable>().OrderBy(s => s.Order).ToList();
			foreach(IStartable startable in started)
				startable.Start();
		}
		public AdhocWorkspace Workspace { get; }
		public string FilePath { get; private set; }
		public TextSpan SelectionSpan { get; private set; }
		public List<string> Navigations { get; } = new List<string>();
		public event EventHandler<CommandExecutingEventArgs> CommandExecuting;

		public IEnumerable<T> GetExports<T>() {
			return container.GetExportedValues<T>();
		}
		/// <summary>
		/// Makes the file the active document with the given selection.
		/// </summary>
		public void Open(string filePath, TextSpan selection) {
			FilePath = filePath;
			SelectionSpan = selection;
		}
		/// <summary>
		/// Raises CommandExecuting and returns its arguments; no command runs afterwards, whereas
		/// in Visual Studio the default command still runs unless a handler sets CancelDefault.
		/// </summary>
		public CommandExecutingEventArgs ExecuteCommand(Guid commandGroup, int commandID) {
			var args = new CommandExecutingEventArgs(commandGroup, commandID);
			CommandExecuting?.Invoke(this, args);
			return args;
		}
		public Document GetDocument() {
			return Workspace.CurrentSolution.Projects.SelectMany(p => p.Documents).FirstOrDefault(d => d.FilePath == FilePath);
		}
		/// <summary>
		/// Only records and prints the path; the span and the preview flag are ignored and no
		/// editor opens, unlike a host that shows the location.
		/// </summary>
		public Task NavigateToSource(string filePath, TextSpan span, bool preview) {
			Navigations.Add(filePath);
			Console.WriteLine("navigated to " + filePath);
			return Task.CompletedTask;
		}
		ITextDocument IProviderContext.ActiveDocument => this;
		CancellationToken IProviderContext.CancellationToken => CancellationToken.None;
		ITextDocument ITextView.TextDocument => this;
		Document ITextDocument.GetCodeAnalysisDocument() => GetDocument();
		Document IActiveContextServices.GetActiveDocument() => GetDocument();
		TextSpan IActiveContextServices.GetSelectionSpan() => SelectionSpan;
		public void Dispose() {
			foreach(IStartable startable in Enumerable.Reverse(started))
				startable.Stop();
			container.Dispose();
			Workspace.Dispose();
		}
	}
}
