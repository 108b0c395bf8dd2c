// Stand-in for the analysis framework's duplicate-code engine (not served by any registry): a pattern is
// the list of the parts of its tokens; the copy of a block steps its numbers on when the block next to it
// follows the same pattern.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DevExpress.CodeAnalysis.LanguageSyntax;
using DevExpress.CodeRush.TextEditor;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace DevExpress.CodeAnalysis.Selection {
	public enum DuplicateCodeMode {
		Selection,
		Line
	}
	[Flags]
	public enum ChangePossibility {
		None = 0,
		TokenText = 1,
		RawKind = 2
	}
	public enum PartType {
		None,
		Comment,
		AttributeName,
		TagName,
		ClosingCharsBeforeTagName,
		Disclaimer
	}
	public sealed class DuplicateCodeContext {
		readonly SourceText text;
		object syntaxRoot;
		SyntaxNode root;
		public DuplicateCodeContext(ITextDocument textDocument, SourceText text, TextSpan selection) {
			TextDocument = textDocument;
			this.text = text;
			Selection = selection;
		}
		public ITextDocument TextDocument { get; }
		public string FilePath => TextDocument.FilePath;
		public TextSpan Selection { get; }
		public List<TextSpan> MultiSelect { get; } = new List<TextSpan>();
		public bool AllowIncrementation { get; set; } = true;
		public ISemanticModel SemanticModel { get; private set; }
		public ILanguageSyntaxService SyntaxService { get; private set; }
		public int GetLineNumber(int position) {
			return text.Lines.GetLineFromPosition(position).LineNumber;
		}
		public TextSpan CalculateLineSpanFromLineNumber(int lineNumber, bool includeLineBreak) {
			if(lineNumber < 0 || lineNumber >= text.Lines.Count)
				return default(TextSpan);
			TextLine line = text.Lines[lineNumber];
			return includeLineBreak ? line.SpanIncludingLineBreak : line.Span;
		}
		internal string GetText(TextSpan span) {
			return text.ToString(span);
		}
		/// <summary>
		/// The markup root or the code root given to UpdateSemanticInfo, whichever is a T.
		/// </summary>
		public T GetRoot<T>() where T : class {
			return syntaxRoot as T ?? root as T;
		}
		public void UpdateSemanticInfo(ISemanticModel semanticModel, ILanguageSyntaxService syntaxService, object syntaxRoot, SyntaxNode root) {
			SemanticModel = semanticModel;
			SyntaxService = syntaxService;
			this.syntaxRoot = syntaxRoot;
			this.root = root;
		}
	}
	/// <summary>
	/// The text to insert and where: after the selection, on a line of its own when the selection is a
	/// whole line.
	/// </summary>
	public sealed class DuplicatedCode {
		readonly DuplicateCodeContext context;
		readonly TextSpan selection;
		public DuplicatedCode(DuplicateCodeContext context, TextSpan selection) {
			this.context = context;
			this.selection = selection;
		}
		public int Position => selection.End;
		public string Text { get; private set; }
		public void ApplyPattern<TToken, TTrivia, TNode>(Pattern<TToken, TTrivia, TNode> pattern, TToken[] tokens, PatternMatch<TToken, TNode> match = null, PatternMatch<TToken, TNode> secondMatch = null) {
			string copy = pattern.GetText(tokens, selection, context.AllowIncrementation ? match : null, secondMatch);
			int lineNumber = context.GetLineNumber(selection.Start);
			TextSpan line = context.CalculateLineSpanFromLineNumber(lineNumber, false);
			if(line != selection) {
				Text = copy;
				return;
			}
			TextSpan lineBreak = TextSpan.FromBounds(line.End, context.CalculateLineSpanFromLineNumber(lineNumber, true).End);
			Text = (lineBreak.IsEmpty ? Environment.NewLine : context.GetText(lineBreak)) + copy;
		}
	}
	public sealed class SyntaxTokenPart {
		public SyntaxTokenPart(string text, TextSpan span, int rawKind, ChangePossibility changePossibility, PartType partType, string prefix, string suffix, int numberBase) {
			Text = text;
			Span = span;
			RawKind = rawKind;
			ChangePossibility = changePossibility;
			PartType = partType;
			Prefix = prefix;
			Suffix = suffix;
			NumberBase = numberBase;
		}
		public string Text { get; }
		public TextSpan Span { get; }
		public int RawKind { get; }
		public ChangePossibility ChangePossibility { get; }
		public PartType PartType { get; }
		public string Prefix { get; }
		public string Suffix { get; }
		public int NumberBase { get; }
		/// <summary>
		/// The part cut down to the span, or null when the two do not overlap.
		/// </summary>
		public SyntaxTokenPart Reduce(TextSpan span) {
			TextSpan? overlap = Span.Overlap(span);
			if(overlap == null)
				return null;
			string text = Text.Substring(overlap.Value.Start - Span.Start, overlap.Value.Length);
			return new SyntaxTokenPart(text, overlap.Value, RawKind, ChangePossibility, PartType, Prefix, Suffix, NumberBase);
		}
	}
	/// <summary>
	/// The parts of one token with the token's coerced kind.
	/// </summary>
	public sealed class TokenPatternPart {
		readonly Func<SyntaxTokenPart, long?> parseNumber;
		internal TokenPatternPart(int kind, SyntaxTokenPart[] parts, bool isEmbedded, Func<SyntaxTokenPart, long?> parseNumber) {
			Kind = kind;
			Parts = parts;
			IsEmbedded = isEmbedded;
			this.parseNumber = parseNumber;
		}
		public int Kind { get; }
		public IReadOnlyList<SyntaxTokenPart> Parts { get; }
		public bool IsEmbedded { get; }
		internal long? GetNumber(int index) {
			SyntaxTokenPart part = Parts[index];
			return part.ChangePossibility.HasFlag(ChangePossibility.TokenText) ? parseNumber(part) : null;
		}
	}
	public sealed class PatternMatch<TToken, TNode> {
		internal PatternMatch(TToken[] tokens, IReadOnlyList<TokenPatternPart> parts, bool isExact) {
			Tokens = tokens;
			Parts = parts;
			IsExact = isExact;
		}
		public TToken[] Tokens { get; }
		internal IReadOnlyList<TokenPatternPart> Parts { get; }
		public bool IsExact { get; }
		public bool IsFuzzy => !IsExact;
	}
	public abstract class Pattern<TToken, TTrivia, TNode> {
		readonly List<TokenPatternPart> parts = new List<TokenPatternPart>();
		public IReadOnlyList<TokenPatternPart> Parts => parts;
		public void Add(TokenPatternPart part) {
			parts.Add(part);
		}
		public virtual TokenPatternPart CreateTokenPatternPart(TToken token, TextSpan span, bool isEmbedded = false) {
			return new TokenPatternPart(CoerceTokenKind(token, span), SplitToken(token, null), isEmbedded,
				part => TokenSupportsIncrement(token) && ParseNumber(token, part, out long number, out _) ? number : (long?)null);
		}
		/// <summary>
		/// Null for no pattern. Exact when both have the same parts with the same kinds and texts, where
		/// numbers may differ; fuzzy when the kinds line up but other texts differ; else null.
		/// </summary>
		public PatternMatch<TToken, TNode> Matches(Pattern<TToken, TTrivia, TNode> other, TToken[] tokens) {
			if(other == null || other.parts.Count != parts.Count)
				return null;
			bool exact = true;
			for(int i = 0; i < parts.Count; i++) {
				TokenPatternPart part = parts[i], otherPart = other.parts[i];
				if(part.Kind != otherPart.Kind || part.Parts.Count != otherPart.Parts.Count)
					return null;
				for(int j = 0; j < part.Parts.Count; j++) {
					if(part.Parts[j].RawKind != otherPart.Parts[j].RawKind)
						return null;
					if(part.Parts[j].Text != otherPart.Parts[j].Text && (part.GetNumber(j) == null || otherPart.GetNumber(j) == null))
						exact = false;
				}
			}
			return new PatternMatch<TToken, TNode>(tokens, other.parts, exact);
		}
		/// <summary>
		/// The tokens' text with their trivia, cut to the span. With a match, every number steps on by
		/// its difference from the matched block; a second match, two blocks away, must agree.
		/// </summary>
		internal string GetText(TToken[] tokens, TextSpan span, PatternMatch<TToken, TNode> match, PatternMatch<TToken, TNode> secondMatch) {
			var replacements = new Dictionary<int, Tuple<int, string>>();
			for(int i = 0; match != null && i < parts.Count; i++) {
				for(int j = 0; j < parts[i].Parts.Count; j++) {
					long? number = parts[i].GetNumber(j), matched = match.Parts[i].GetNumber(j), secondMatched = secondMatch?.Parts[i].GetNumber(j);
					if(number == null || matched == null || number == matched || (secondMatch != null && number - secondMatched != 2 * (number - matched)))
						continue;
					TextSpan partSpan = parts[i].Parts[j].Span;
					replacements[partSpan.Start] = Tuple.Create(partSpan.Length, (2 * number.Value - matched.Value).ToString(CultureInfo.InvariantCulture));
				}
			}
			var builder = new StringBuilder();
			foreach(TToken token in tokens) {
				if(HasLeadingTrivia(token))
					foreach(TTrivia trivia in GetLeadingTrivia(token))
						Append(GetTriviaSpan(trivia), GetTriviaText(trivia));
				Append(GetTokenSpan(token), GetTokenText(token));
				if(HasTrailingTrivia(token))
					foreach(TTrivia trivia in GetTrailingTrivia(token))
						Append(GetTriviaSpan(trivia), GetTriviaText(trivia));
			}
			return builder.ToString();
			void Append(TextSpan textSpan, string text) {
				for(int position = Math.Max(textSpan.Start, span.Start); position < Math.Min(textSpan.End, span.End); position++) {
					if(replacements.TryGetValue(position, out var replacement)) {
						builder.Append(replacement.Item2);
						position += replacement.Item1 - 1;
					}
					else
						builder.Append(text[position - textSpan.Start]);
				}
			}
		}
		public virtual int CoerceTokenKind(TToken token, TextSpan span) {
			return CanSkipToken(token) ? 0 : GetRawKind(token);
		}
		public abstract int CoerceNodeKind(TNode node);
		public abstract SyntaxTokenPart[] SplitToken(TToken token, ISemanticModel semanticModel);
		public abstract SyntaxTokenPart[] SplitTrivia(TTrivia trivia);
		public abstract bool IsFirstInParentNode(TToken token);
		public abstract bool IsLastInParentNode(TToken token);
		/// <summary>
		/// The first token of the token's parent node.
		/// </summary>
		public virtual TToken FindMatchingStartingToken(TToken token) {
			return GetFirstToken(GetTokenParent(token));
		}
		protected virtual bool IsOpenToken(TToken token) {
			return IsFirstInParentNode(token);
		}
		protected abstract bool CanSkipToken(TToken token);
		protected abstract bool CanSkipNode(TNode node);
		protected abstract TToken GetFirstToken(TNode node);
		protected abstract TNode GetTokenParent(TToken token);
		protected abstract TNode GetNodeParent(TNode node);
		protected abstract string GetPrefix(TToken token, ISemanticModel semantic);
		protected abstract string GetSuffix(TToken token, ISemanticModel semantic);
		protected abstract int GetRawKind(TToken token);
		protected abstract TextSpan GetTokenSpan(TToken token);
		protected abstract TextSpan GetTriviaSpan(TTrivia trivia);
		protected abstract TextSpan GetNodeSpan(TNode node);
		protected abstract string GetSymbolDisplayName(ISymbol symbol);
		protected abstract string GetTokenText(TToken token);
		protected abstract string GetTriviaText(TTrivia trivia);
		protected abstract IEnumerable<TTrivia> GetLeadingTrivia(TToken token);
		protected abstract IEnumerable<TTrivia> GetTrailingTrivia(TToken token);
		protected abstract bool HasLeadingTrivia(TToken token);
		protected abstract bool HasTrailingTrivia(TToken token);
		protected abstract bool IsIdentifier(TToken token);
		protected abstract bool IsSignToken(TToken token);
		protected abstract bool TokenSupportsIncrement(TToken token);
		protected abstract bool ParseNumber(TToken token, SyntaxTokenPart tokenPart, out long number, out int basePrefix);
		protected abstract bool ParseNumber(TToken token, SyntaxTokenPart tokenPart, out decimal number);
		protected abstract bool ParseNumber(TToken token, SyntaxTokenPart tokenPart, out double number);
		// This engine steps whole numbers only: signs, enum members and digit separators take no part.
		protected virtual SyntaxTokenPart GetNegativeSignPart(SyntaxTokenPart tokenPart, int basePrefix) {
			return null;
		}
		protected virtual bool IncrementEnumValue(DuplicateCodeContext context, PatternMatch<TToken, TNode> matchInTwoLinesAbove, int patternPartIndex, TToken tokenInLineAbove, SyntaxTokenPart tokenPart, TToken token, out string result) {
			result = null;
			return false;
		}
		protected virtual bool SupportsDigitalSeparators(ILanguageSyntaxService syntaxService) {
			return false;
		}
		protected virtual bool SupportsLeadingDigitalSeparators(ILanguageSyntaxService syntaxService) {
			return false;
		}
	}
}
