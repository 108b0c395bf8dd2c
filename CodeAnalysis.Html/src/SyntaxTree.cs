/*
 * Ties a parsed document root to its file path and its embedded-language and template-engine
 * names, and maps offsets to line and column through the root's source text. Embedded code nodes
 * are parsed on first request and the result is cached per node, so later requests reuse it.
 */
using System.Collections.Concurrent;
using DevExpress.CodeAnalysis.Html.Syntax;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace DevExpress.CodeAnalysis.Html {
	public sealed class SyntaxTree {
		private ConcurrentDictionary<BaseEmbeddedCodeSyntax, object> embeddedCodeMap;
		public string EmbeddedLanguageName { get; }
		public string TemplateEngineName { get; }
		public string FilePath { get; }
		public HtmlDocumentSyntax Root { get; }
		internal SyntaxTree(string filePath, string embeddedLanguageName, string templateEngineName, HtmlDocumentSyntax root) {
			// FilePath is never null after construction, so GetLineSpan always receives a string.
			FilePath = filePath ?? string.Empty;
			root.SyntaxTreeInternal = this;
			Root = root;
			EmbeddedLanguageName = embeddedLanguageName;
			TemplateEngineName = templateEngineName;
			embeddedCodeMap = new ConcurrentDictionary<BaseEmbeddedCodeSyntax, object>();
		}
		private object ParseEmbeddingInternal(BaseEmbeddedCodeSyntax embeddedCode) {
			return SyntaxFactory.ParseEmbeddingCode(embeddedCode, TemplateEngineName, EmbeddedLanguageName);
		}
		public TNode GetEmbeddedCodeRootNode<TNode>(BaseEmbeddedCodeSyntax embeddedCodeNode) where TNode : class {
			// A null node or a node from another tree yields null, so the cache holds only this
			// tree's nodes. The as cast also yields null when the parsed result is not a TNode.
			if(embeddedCodeNode?.SyntaxTree != this)
				return null;
			return embeddedCodeMap.GetOrAdd(embeddedCodeNode, ParseEmbeddingInternal) as TNode;
		}
		public FileLinePositionSpan GetLineSpan(TextSpan span) {
			return new FileLinePositionSpan(FilePath, GetLinePosition(span.Start), GetLinePosition(span.End));
		}
		public LinePosition GetLinePosition(int position) {
			return Root.SourceText.Lines.GetLinePosition(position);
		}
	}
}
