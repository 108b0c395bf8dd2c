/*
 * Defines the base of the HTML syntax tree. Each node knows its Parent, its Children and its first
 * and last tokens, and derives its spans from those tokens. Navigation rests on these: ancestor
 * walks, finding the deepest node at a position by binary search over children, span-filtered
 * descendant enumeration, and sibling lookup in the extension class. A node reaches its SyntaxTree
 * by climbing to the root and reading it from an HtmlDocumentSyntax. Text is rebuilt by joining
 * descendant tokens.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using DevExpress.CodeAnalysis.Html.Syntax;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace DevExpress.CodeAnalysis.Html
{
	public abstract class HtmlSyntaxNode
	{
		/// <summary>
		/// A shared empty immutable list returned by the default Children, so leaf nodes allocate
		/// nothing.
		/// </summary>
		protected static IReadOnlyList<HtmlSyntaxNode> EmptyChildren = ImmutableArray.Create<HtmlSyntaxNode>();

		internal HtmlSyntaxNode()
		{
		}

		public HtmlSyntaxNode Parent { get; internal set; }

		public abstract TResult Accept<TResult>(HtmlSyntaxVisitor<TResult> visitor);

		public abstract IEnumerable<SyntaxToken> DescendantTokens();

		public abstract SyntaxToken GetFirstToken();

		public abstract SyntaxToken GetLastToken();

		/// <summary>
		/// Climbs Parent links to the topmost node; a node without a parent is its own root.
		/// </summary>
		HtmlSyntaxNode GetRoot()
		{
			HtmlSyntaxNode node = Parent ?? this;
			HtmlSyntaxNode root = node;
			while(true)
			{
				node = node.Parent;
				if(node == null)
					break;
				root = node;
			}
			return root;
		}
		public IEnumerable<HtmlSyntaxNode> Ancestors()
		{
			for(HtmlSyntaxNode parent = Parent; parent != null; parent = parent.Parent)
				yield return parent;
		}

		public IEnumerable<HtmlSyntaxNode> AncestorsAndSelf()
		{
			for(HtmlSyntaxNode ancestorsOrSelf = this; ancestorsOrSelf != null; ancestorsOrSelf = ancestorsOrSelf.Parent)
				yield return ancestorsOrSelf;
		}

		/// <summary>
		/// Returns null when span lies outside this node. Otherwise it descends to the deepest node
		/// holding span.Start, then climbs to the first node that covers the whole span. Unless
		/// getInnermostNodeForTie is set, it keeps climbing while the parent has exactly the same
		/// span, so the outermost of the nodes sharing that span is returned.
		/// </summary>
		public HtmlSyntaxNode FindNode(TextSpan span, bool getInnermostNodeForTie = false)
		{
			if(!Span.Contains(span))
				return null;
			HtmlSyntaxNode node = FindNodeThatContainsPosition(span.Start).AncestorsAndSelf().First(a => a.Span.Contains(span));
			if(!getInnermostNodeForTie)
				while(node.Parent != null && node.Parent.Span == node.Span)
					node = node.Parent;
			return node;
		}
		/// <summary>
		/// Repeats the one-level search until it returns the same node, meaning no child of that
		/// node contains pos.
		/// </summary>
		HtmlSyntaxNode FindNodeThatContainsPosition(int pos)
		{
			HtmlSyntaxNode node = this;
			HtmlSyntaxNode previous;
			do
			{
				previous = node;
				node = FindNodeThatContainsPosition(node, pos);
				// Continue as long as we are finding nodes deeper that contain the position.
			} while(node != previous);
			return previous;
		}
		/// <summary>
		/// Assumes the children are ordered by position and do not overlap. With 4 children, left=0
		/// and right=3 give middle=2, rounding up. If child 2 starts after pos, right becomes 1,
		/// then middle=1. The loop ends with left==right, leaving one candidate to check, or with
		/// left&gt;right, leaving none. TextSpan.Contains(pos) excludes End, so a position at a
		/// child's end is not inside it.
		/// </summary>
		static HtmlSyntaxNode FindNodeThatContainsPosition(HtmlSyntaxNode node, int pos)
		{
			IReadOnlyList<HtmlSyntaxNode> childNodes = node.Children;
			int length = childNodes.Count;
			if(length == 0)
				return node;

			// Binary search:
			int left = 0;
			int right = length - 1;
			while(left < right)
			{
				int middle = right - (((right - left) >> 1));
				TextSpan span = childNodes[middle].Span;
				if(span.Contains(pos))
					return childNodes[middle];
				if(span.Start > pos)
					right = middle - 1;
				else
					left = middle + 1;
			}
			// At this point there could be a 0 or 1 element candidate left in the list. It could be the case that 'pos' is actually 
			// contained within this element, so we have to check to make certain.
			if(left == right)
			{
				HtmlSyntaxNode child = childNodes[left];
				if(child.Span.Contains(pos))
					return child;
			}
			return node;
		}

		/// <summary>
		/// Returns the nearest node, starting with this one, that is a TNode and passes predicate;
		/// a null predicate accepts any TNode.
		/// </summary>
		public TNode FirstAncestorOrSelf<TNode>(System.Func<TNode, bool> predicate = null) where TNode : HtmlSyntaxNode
		{
			for(HtmlSyntaxNode current = this; current != null; current = current.Parent)
			{
				var matchingNode = current as TNode;
				if(matchingNode != null && (predicate == null || predicate(matchingNode)))
				{
					return matchingNode;
				}
			}
			return null;
		}

		public string Language => "HTML";

		/// <summary>
		/// Null when the root is not an HtmlDocumentSyntax.
		/// </summary>
		public SyntaxTree SyntaxTree => (GetRoot() as HtmlDocumentSyntax)?.SyntaxTreeInternal;

		/// <summary>
		/// Runs from the start of the first token to the end of the last token, without trivia. Max
		/// keeps the end from falling before the start, for example with a default last token at
		/// position 0, which would otherwise make FromBounds throw.
		/// </summary>
		public TextSpan Span
		{
			get
			{
				var firstSpan = GetFirstToken().Span;
				var lastSpan = GetLastToken().Span;
				return TextSpan.FromBounds(firstSpan.Start, System.Math.Max(firstSpan.Start, lastSpan.End));
			}
		}

		public int SpanStart => this.Span.Start;
		/// <summary>
		/// Same bounds as Span, but taken from the tokens' full spans, so leading and trailing
		/// trivia are included.
		/// </summary>
		public TextSpan FullSpan
		{
			get
			{
				var firstSpan = GetFirstToken().FullSpan;
				var lastSpan = GetLastToken().FullSpan;
				return TextSpan.FromBounds(firstSpan.Start, System.Math.Max(firstSpan.Start, lastSpan.End));
			}
		}

		public abstract SyntaxKind Kind { get; }

		public virtual IReadOnlyList<HtmlSyntaxNode> Children => EmptyChildren;


		/// <summary>
		/// IntersectsWith also counts spans that merely touch, so the End != span.Start test drops
		/// the token that ends exactly where span begins; a token starting at span.End is still
		/// yielded. Once a match has been seen, the first non-match stops the scan, which relies on
		/// tokens coming in text order.
		/// </summary>
		public IEnumerable<SyntaxToken> DescendantTokens(TextSpan span)
		{
			bool found = false;
			foreach(SyntaxToken result in DescendantTokens())
			{
				if(span.IntersectsWith(result.FullSpan) && result.FullSpan.End != span.Start)
				{
					yield return result;
					found = true;
				} else if(found)
					break;
			}
		}

		/// <summary>
		/// Depth-first pre-order: each child, then its whole subtree, before the next child.
		/// </summary>
		public IEnumerable<HtmlSyntaxNode> DescendantNodes()
		{
			int count = Children.Count;
			for(int i = 0; i < count; i++)
			{
				var child = Children[i];
				{
					yield return child;
					foreach(var node in child.DescendantNodes())
						yield return node;
				}
			}

		}

		/// <summary>
		/// Same pre-order, but only through children whose span intersects span. Children are taken
		/// as sorted, so the first miss after a hit ends the loop. When descendIntoChildren is
		/// given, it decides for each yielded child whether its subtree is visited; the child
		/// itself is yielded either way.
		/// </summary>
		public IEnumerable<HtmlSyntaxNode> DescendantNodes(TextSpan span, System.Func<HtmlSyntaxNode, bool> descendIntoChildren = null)
		{
			int count = Children.Count;

			bool foundFirst = false;
			for(int i = 0; i < count; i++)
			{
				var child = Children[i];
				if(child.Span.IntersectsWith(span))
				{
					foundFirst = true;
					yield return child;

					if(descendIntoChildren == null || descendIntoChildren(child))
					{
						foreach(var node in child.DescendantNodes(span, descendIntoChildren))
							yield return node;
					}
				} else if(foundFirst)
					break;
			}
		}

		/// <summary>
		/// Yields nothing if this node misses span. Otherwise it yields this node first, and then
		/// its descendants only when descendIntoChildren is null or accepts this node.
		/// </summary>
		public IEnumerable<HtmlSyntaxNode> DescendantNodesAndSelf(TextSpan span, System.Func<HtmlSyntaxNode, bool> descendIntoChildren = null)
		{
			if(!this.Span.IntersectsWith(span))
				yield break;

			{
				yield return this;
				if(descendIntoChildren != null && !descendIntoChildren(this))
					yield break;

				foreach(var node in DescendantNodes(span, descendIntoChildren))
					yield return node;
			}
		}

		public IEnumerable<HtmlSyntaxNode> DescendantNodesAndSelf()
		{
			{
				yield return this;
				foreach(var node in DescendantNodes())
					yield return node;
			}
		}

		/// <summary>
		/// Each token appends its full text, trivia included, to the shared builder.
		/// </summary>
		public string ToFullString()
		{
			var tokens = DescendantTokens();
			var builder = new StringBuilder();
			foreach(var token in tokens)
				token.ToFullStringInternal(builder);
			return builder.ToString();
		}

		public override string ToString()
		{
			IEnumerable<SyntaxToken> tokens = DescendantTokens();
			var builder = new StringBuilder();
			foreach(SyntaxToken token in tokens)
				builder.Append(token.ToString());
			return builder.ToString();
		}


	}

	public static class HtmlSyntaxNodeExtensions
	{
		public static TNode GetEmbeddedCodeRootNode<TNode>(this BaseEmbeddedCodeSyntax embeddedCodeNode) where TNode : class
		{
			if(embeddedCodeNode == null)
				return default;
			var tree = embeddedCodeNode.SyntaxTree;
			if(tree == null)
				return default;
			return tree.GetEmbeddedCodeRootNode<TNode>(embeddedCodeNode);
		}
		/// <summary>
		/// Runs from the first item's start to the last item's end, which assumes the list is in
		/// text order. A null or empty list gives the default span (0, 0).
		/// </summary>
		public static TextSpan GetSpan(this IReadOnlyList<HtmlSyntaxNode> nodeList)
		{
			if(nodeList == null || nodeList.Count == 0)
				return default;
			int start = nodeList[0].SpanStart;
			int end = nodeList[nodeList.Count - 1].Span.End;
			return TextSpan.FromBounds(start, end);
		}
		public static TextSpan GetSpan(this IReadOnlyList<SyntaxToken> nodeList)
		{
			if(nodeList == null || nodeList.Count == 0)
				return default;
			int start = nodeList[0].SpanStart;
			int end = nodeList[nodeList.Count - 1].Span.End;
			return TextSpan.FromBounds(start, end);
		}

		/// <summary>
		/// Matches by reference, not Equals. Returns -1 for a null or empty list, or when the node
		/// is absent.
		/// </summary>
		public static int IndexOf(this IReadOnlyList<HtmlSyntaxNode>  nodeList, HtmlSyntaxNode node) {
			if(nodeList==null || nodeList.Count == 0)
				return -1;
			for(int i = 0; i < nodeList.Count; i++)
				if(ReferenceEquals(nodeList[i], node))
					return i;
			return -1;
		}
		/// <summary>
		/// Collects the strict ancestors of the first node, then returns the nearest ancestor of
		/// the second node found among them. Neither node itself counts, so when one is the parent
		/// of the other, the result is that parent's parent. Nodes in unrelated trees give null.
		/// </summary>
		public static HtmlSyntaxNode FindCommonParent(this HtmlSyntaxNode htmlSyntax, HtmlSyntaxNode otherNode) {
			if(htmlSyntax == null || otherNode == null)
				return null;
			var nodesToRoot = new System.Collections.Generic.HashSet<HtmlSyntaxNode>(htmlSyntax.Ancestors());
			foreach(var parent in otherNode.Ancestors()) {
				if(nodesToRoot.Contains(parent))
					return parent;
			}
			return null;
		}
		/// <summary>
		/// index &lt; 1 covers both the first child (0) and not found (-1).
		/// </summary>
		public static HtmlSyntaxNode PreviousSibling(this HtmlSyntaxNode htmlSyntax) {
			if(htmlSyntax?.Parent == null)
				return null;
			var children = htmlSyntax.Parent.Children;
			var index = children.IndexOf(htmlSyntax);
			if(index < 1)
				return null;
			return children[index-1];
			   
		}
		/// <summary>
		/// Returns null for the last child, where index + 1 equals Count.
		/// </summary>
		public static HtmlSyntaxNode NextSibling(this HtmlSyntaxNode htmlSyntax) {
			if(htmlSyntax?.Parent == null)
				return null;
			var children = htmlSyntax.Parent.Children;
			var index = children.IndexOf(htmlSyntax)+1;
			if(index > children.Count-1)
				return null;
			return children[index];
		}
	}
}
