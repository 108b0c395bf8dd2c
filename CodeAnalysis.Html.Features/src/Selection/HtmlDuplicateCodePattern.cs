/*
 * Adapts the generic duplicate-code pattern to HTML and Razor syntax trees: how tokens split into
 * comparable parts, which kind each token and node compares as, and where a token sits within its
 * parent. Tokens inside Razor code blocks go to a C# or Visual Basic pattern that is created
 * lazily. Each markup token is mapped to the embedded Roslyn token found at its start position,
 * and that token is used only when its span covers the whole markup token. The prefix and suffix
 * callbacks are used only by the embedded pattern; markup tokens get empty prefixes and suffixes.
 * Number parsing tries the invariant culture first, then the current culture.
 */
using DevExpress.CodeAnalysis.Html.Syntax;
using DevExpress.CodeAnalysis.LanguageSyntax;
using DevExpress.CodeAnalysis.Selection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DevExpress.CodeAnalysis.Html.Features.Selection {
	public class HtmlDuplicateCodePattern : Pattern<SyntaxToken, SyntaxTrivia, HtmlSyntaxNode> {
		/// <summary>
		/// Set by EnsureEmbeddedCodePattern on first use and then reused for every later embedded
		/// block, whatever that block's language.
		/// </summary>
		SyntaxTokenPattern embeddedCodePattern;
		/// <summary>
		/// Takes a token, a semantic model and a language name. It is only called from the lambdas
		/// in EnsureEmbeddedCodePattern, which pass "C#" or "Visual Basic".
		/// </summary>
		readonly Func<Microsoft.CodeAnalysis.SyntaxToken, ISemanticModel, string, string> getPrefix;
		readonly Func<Microsoft.CodeAnalysis.SyntaxToken, ISemanticModel, string, string> getSuffix;
		public HtmlDuplicateCodePattern(Func<Microsoft.CodeAnalysis.SyntaxToken, ISemanticModel, string, string> getPrefix, Func<Microsoft.CodeAnalysis.SyntaxToken, ISemanticModel, string, string> getSuffix) {
			this.getPrefix = getPrefix;
			this.getSuffix = getSuffix;
		}
		/// <summary>
		/// A token inside a Razor code block becomes an embedded part only if one Roslyn token
		/// covers it. For example, a markup token spanning 10..13 over a Roslyn token spanning
		/// 10..11 is not covered, so the method returns null instead of a part.
		/// </summary>
		public override TokenPatternPart CreateTokenPatternPart(SyntaxToken token, TextSpan span, bool isEmbedded = false) {
			if((token.Parent is RazorCodeSyntax embeddedCode) && embeddedCode.GetEmbeddedCodeRootNode<SyntaxNode>() is SyntaxNode embeddedCodeRoot && embeddedCodeRoot.Span.Contains(token.SpanStart)) {
				EnsureEmbeddedCodePattern(embeddedCodeRoot);
				Microsoft.CodeAnalysis.SyntaxToken embeddedToken = embeddedCodeRoot.FindToken(token.SpanStart);
				if(embeddedToken.Span.Contains(token.Span))
					return embeddedCodePattern.CreateTokenPatternPart(embeddedToken, span, isEmbedded: true);
				return null;
			}
			return base.CreateTokenPatternPart(token, span, isEmbedded);
		}
		/// <summary>
		/// Empty and unclosed elements compare as Element, so a self-closing tag and a regular
		/// element can match as the same node kind.
		/// </summary>
		public override int CoerceNodeKind(HtmlSyntaxNode node) {
			if(node.Kind == SyntaxKind.EmptyElement || node.Kind == SyntaxKind.UnclosedElement)
				return (int)SyntaxKind.Element;
			return (int)node.Kind;
		}
		public override int CoerceTokenKind(SyntaxToken token, TextSpan span) {
			// Skipped tokens map to Unknown, so missing, zero-length and escape tokens never take
			// part in kind comparison.
			if(CanSkipToken(token))
				return (int)SyntaxKind.Unknown;
			// Embedded tokens take their kind from the C# or VB pattern, so code inside a Razor
			// block is compared by its own language's token kinds.
			if((token.Parent is RazorCodeSyntax embeddedCode) && embeddedCode.GetEmbeddedCodeRootNode<SyntaxNode>() is SyntaxNode embeddedCodeRoot && embeddedCodeRoot.Span.Contains(token.SpanStart)) {
				EnsureEmbeddedCodePattern(embeddedCodeRoot);
				Microsoft.CodeAnalysis.SyntaxToken embeddedToken = embeddedCodeRoot.FindToken(token.SpanStart);
				if(embeddedToken.Span.Contains(token.Span))
					return embeddedCodePattern.CoerceTokenKind(embeddedToken, span);
				// An embedded markup token that does not map onto a single embedded token gets
				// kind Unknown, the same as a skipped token.
				return (int)SyntaxKind.Unknown;
			}
			return (int)token.Kind;
		}
		protected override bool CanSkipToken(SyntaxToken token) {
			return token.IsMissing || token.IsKind(SyntaxKind.RazorExpressionEscape) || token.Span.IsEmpty;
		}
		/// <summary>
		/// No HTML node is ever skipped, so every node takes part in the comparison.
		/// </summary>
		protected override bool CanSkipNode(HtmlSyntaxNode node) {
			return false;
		}
		protected override SyntaxToken GetFirstToken(HtmlSyntaxNode node) {
			return node.GetFirstToken();
		}
		/// <summary>
		/// Not an override; IsLastInParentNode uses it for the non-embedded case.
		/// </summary>
		protected SyntaxToken GetLastToken(HtmlSyntaxNode node) {
			return node.GetLastToken();
		}
		/// <summary>
		/// HTML numbers have no separate sign part, so this returns the default part.
		/// </summary>
		protected override SyntaxTokenPart GetNegativeSignPart(SyntaxTokenPart tokenPart, int basePrefix) => default(SyntaxTokenPart);
		protected override HtmlSyntaxNode GetTokenParent(SyntaxToken token) {
			return token.Parent;
		}
		protected override HtmlSyntaxNode GetNodeParent(HtmlSyntaxNode node) {
			return node.Parent;
		}
		/// <summary>
		/// Markup tokens get no prefix or suffix; the prefix and suffix callbacks apply only inside
		/// embedded code.
		/// </summary>
		protected override string GetPrefix(SyntaxToken token, ISemanticModel semantic) => string.Empty;
		protected override int GetRawKind(SyntaxToken token) {
			return (int)token.Kind;
		}
		protected override TextSpan GetTokenSpan(SyntaxToken token) {
			return token.Span;
		}
		protected override TextSpan GetTriviaSpan(SyntaxTrivia trivia) {
			return trivia.Span;
		}
		protected override TextSpan GetNodeSpan(HtmlSyntaxNode node) {
			return node.Span;
		}
		protected override string GetSuffix(SyntaxToken token, ISemanticModel semantic) => string.Empty;
		protected override string GetSymbolDisplayName(ISymbol symbol) => string.Empty;
		protected override string GetTokenText(SyntaxToken token) {
			return token.Text;
		}
		protected override string GetTriviaText(SyntaxTrivia trivia) {
			return trivia.Text;
		}
		protected override IEnumerable<SyntaxTrivia> GetLeadingTrivia(SyntaxToken token) {
			return token.LeadingTrivia;
		}
		protected override IEnumerable<SyntaxTrivia> GetTrailingTrivia(SyntaxToken token) {
			return token.TrailingTrivia;
		}
		protected override bool HasLeadingTrivia(SyntaxToken token) {
			return token.LeadingTrivia.Count > 0;
		}
		protected override bool HasTrailingTrivia(SyntaxToken token) {
			return token.TrailingTrivia.Count > 0;
		}
		/// <summary>
		/// Enum increment never applies to markup: the method always reports failure with an empty
		/// result.
		/// </summary>
		protected override bool IncrementEnumValue(DuplicateCodeContext context, PatternMatch<SyntaxToken, HtmlSyntaxNode> matchInTwoLinesAbove, int patternPartIndex, SyntaxToken tokenInLineAbove, SyntaxTokenPart tokenPart, SyntaxToken token, out string result) {
			result = string.Empty;
			return false;
		}
		/// <summary>
		/// A token with no parent counts as first. An embedded token is first only if one Roslyn
		/// token covers it and the embedded pattern reports it as first. Otherwise the token is
		/// compared with its parent's first token.
		/// </summary>
		public override bool IsFirstInParentNode(SyntaxToken token) {
			if(token.Parent == null)
				return true;
			if((token.Parent is RazorCodeSyntax embeddedCode) && embeddedCode.GetEmbeddedCodeRootNode<SyntaxNode>() is SyntaxNode embeddedCodeRoot && embeddedCodeRoot.Span.Contains(token.SpanStart)) {
				EnsureEmbeddedCodePattern(embeddedCodeRoot);
				Microsoft.CodeAnalysis.SyntaxToken embeddedToken = embeddedCodeRoot.FindToken(token.SpanStart);
				return embeddedToken.Span.Contains(token.Span) && embeddedCodePattern.IsFirstInParentNode(embeddedToken);
			}
			return GetFirstToken(token.Parent) == token;
		}
		protected override bool IsIdentifier(SyntaxToken token) => false;
		/// <summary>
		/// Mirrors IsFirstInParentNode, but compares against the parent's last token.
		/// </summary>
		public override bool IsLastInParentNode(SyntaxToken token) {
			if(token.Parent == null)
				return true;
			if((token.Parent is RazorCodeSyntax embeddedCode) && embeddedCode.GetEmbeddedCodeRootNode<SyntaxNode>() is SyntaxNode embeddedCodeRoot && embeddedCodeRoot.Span.Contains(token.SpanStart)) {
				EnsureEmbeddedCodePattern(embeddedCodeRoot);
				Microsoft.CodeAnalysis.SyntaxToken embeddedToken = embeddedCodeRoot.FindToken(token.SpanStart);
				return embeddedToken.Span.Contains(token.Span) && embeddedCodePattern.IsLastInParentNode(embeddedToken);
			}
			return GetLastToken(token.Parent) == token;
		}
		/// <summary>
		/// Only punctuation, "&lt;" and close-angle tokens can be open tokens; every other kind
		/// returns false before the base check runs.
		/// </summary>
		protected override bool IsOpenToken(SyntaxToken token) {
			if(token.Kind != SyntaxKind.Punctuation && token.Kind != SyntaxKind.LessThanToken && token.Kind != SyntaxKind.CloseAngleToken)
				return false;
			return base.IsOpenToken(token);
		}
		protected override bool IsSignToken(SyntaxToken token) => false;
		/// <summary>
		/// For embedded code, the embedded pattern finds the matching start token. That Roslyn
		/// token's span is then mapped back to the first markup token inside it. If no markup token
		/// is found there, or no Roslyn token covers the input, the base search is used instead.
		/// </summary>
		public override SyntaxToken FindMatchingStartingToken(SyntaxToken token) {
			if((token.Parent is RazorCodeSyntax embeddedCode) && embeddedCode.GetEmbeddedCodeRootNode<SyntaxNode>() is SyntaxNode embeddedCodeRoot && embeddedCodeRoot.Span.Contains(token.SpanStart)) {
				EnsureEmbeddedCodePattern(embeddedCodeRoot);
				Microsoft.CodeAnalysis.SyntaxToken embeddedToken = embeddedCodeRoot.FindToken(token.SpanStart);
				if(embeddedToken.Span.Contains(token.Span)) {
					Microsoft.CodeAnalysis.SyntaxToken matchingStart = embeddedCodePattern.FindMatchingStartingToken(embeddedToken);
					SyntaxToken parentToken = embeddedCode.DescendantTokens(matchingStart.Span).FirstOrDefault();
					if(parentToken != default(SyntaxToken))
						return parentToken;
				}
			}
			return base.FindMatchingStartingToken(token);
		}
		/// <summary>
		/// basePrefix is always 10 because markup has no hex or binary literals. The invariant
		/// culture is tried before the current culture.
		/// </summary>
		protected override bool ParseNumber(SyntaxToken token, SyntaxTokenPart tokenPart, out long number, out int basePrefix) {
			number = 0;
			basePrefix = 10;
			return long.TryParse(tokenPart.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
				|| long.TryParse(tokenPart.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out number);
		}
		/// <summary>
		/// For example, "2.5" parses as 2.5 under the invariant culture. "2,5" fails there, but
		/// parses as 2.5 when the current culture uses a comma as its decimal separator.
		/// </summary>
		protected override bool ParseNumber(SyntaxToken token, SyntaxTokenPart tokenPart, out decimal number) {
			number = 0;
			return decimal.TryParse(tokenPart.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
				|| decimal.TryParse(tokenPart.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out number);
		}
		protected override bool ParseNumber(SyntaxToken token, SyntaxTokenPart tokenPart, out double number) {
			number = 0;
			return double.TryParse(tokenPart.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
				|| double.TryParse(tokenPart.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out number);
		}
		/// <summary>
		/// Every branch returns at most one part, except the trivia branch. A missing token returns
		/// an empty array. The comment markers "&lt;!--" and "--&gt;" become fixed Comment parts.
		/// For identifiers, attribute, tag and end-tag names may change both text and raw kind,
		/// while other identifiers may change only their text.
		/// </summary>
		public override SyntaxTokenPart[] SplitToken(SyntaxToken token, ISemanticModel semanticModel) {
			if(token.IsMissing)
				return Array.Empty<SyntaxTokenPart>();
			switch(token.Kind) {
				case SyntaxKind.LessThanExclamationMinusMinusToken:
				case SyntaxKind.MinusMinusGreaterThanToken:
					return new SyntaxTokenPart[] { new SyntaxTokenPart(token.ToString(), token.Span, (int)token.Kind, ChangePossibility.None, PartType.Comment, string.Empty, string.Empty, 0) };
				case SyntaxKind.IdentifierToken:
					if(token.Parent is AttributeSyntax attribute && attribute.NameToken == token)
						return new SyntaxTokenPart[] { new SyntaxTokenPart(token.ToString(), token.Span, (int)token.Kind, ChangePossibility.TokenText | ChangePossibility.RawKind, PartType.AttributeName, string.Empty, string.Empty, 0) };
					if((token.Parent is StartTagSyntax startTag && startTag.NameToken == token)
						|| (token.Parent is EmptyElementSyntax emptyTag && emptyTag.NameToken == token))
						return new SyntaxTokenPart[] { new SyntaxTokenPart(token.ToString(), token.Span, (int)token.Kind, ChangePossibility.TokenText | ChangePossibility.RawKind, PartType.TagName, string.Empty, string.Empty, 0) };
					if(token.Parent is EndTagSyntax endTag && endTag.NameToken == token)
						return new SyntaxTokenPart[] { new SyntaxTokenPart(token.ToString(), token.Span, (int)token.Kind, ChangePossibility.TokenText | ChangePossibility.RawKind, PartType.ClosingCharsBeforeTagName, string.Empty, string.Empty, 0) };
					return new SyntaxTokenPart[] { new SyntaxTokenPart(token.ToString(), token.Span, (int)token.Kind, ChangePossibility.TokenText, PartType.None, string.Empty, string.Empty, 0) };
				case SyntaxKind.Text:
				case SyntaxKind.TextToken:
					// Text inside a string value becomes one part that covers all of that value's
					// text tokens, so every token of the value returns the same merged part. For
					// example, tokens at 5..8 and 9..12 give a part spanning 5..12.
					if(token.Parent is TextSyntax text && text.Parent is StringSyntax stringSyntax) {
						IReadOnlyList<SyntaxToken> tokens = text.TextTokens;
						string partText;
						TextSpan span;
						if(tokens.Count == 1) {
							partText = token.ToString();
							span = token.Span;
						}
						else {
							partText = string.Concat(tokens.Select(t => t.ToString()));
							span = TextSpan.FromBounds(tokens[0].SpanStart, tokens.Last().Span.End);
						}
						return new SyntaxTokenPart[] { new SyntaxTokenPart(partText, span, (int)token.Kind, ChangePossibility.TokenText | ChangePossibility.RawKind, PartType.Disclaimer, string.Empty, string.Empty, 0) };
					}
					// Text inside a Razor code block is handed to the embedded pattern when one
					// Roslyn token covers it.
					if(token.Parent is RazorCodeSyntax razorCode && razorCode.GetEmbeddedCodeRootNode<SyntaxNode>() is SyntaxNode embeddedCodeRoot) {
						EnsureEmbeddedCodePattern(embeddedCodeRoot);
						Microsoft.CodeAnalysis.SyntaxToken embeddedToken = embeddedCodeRoot.FindToken(token.SpanStart);
						if(embeddedToken.Span.Contains(token.Span))
							return embeddedCodePattern.SplitToken(embeddedToken, semanticModel);
						// When the token falls inside trivia, the trivia parts are clipped to the
						// token span and returned.
						Microsoft.CodeAnalysis.SyntaxTrivia trivia = embeddedToken.GetAllTrivia().FirstOrDefault(t => t.Span.Contains(token.Span));
						if(trivia != default(Microsoft.CodeAnalysis.SyntaxTrivia)) {
							SyntaxTokenPart[] insideTriviaParts = embeddedCodePattern.SplitTrivia(trivia);
							// Trivia parts that reach outside the token are narrowed to the token
							// span with Reduce, and parts that reduce to the default value are
							// dropped. If no trivia covers the token, the code falls through to
							// plain text handling.
							if(insideTriviaParts.Any(p => !token.Span.Contains(p.Span))) {
								List<SyntaxTokenPart> applicableTriviaParts = new List<SyntaxTokenPart>();
								foreach(var p in insideTriviaParts) {
									SyntaxTokenPart reduced = p.Reduce(token.Span);
									if(reduced != default(SyntaxTokenPart))
										applicableTriviaParts.Add(reduced);
								}
								insideTriviaParts = applicableTriviaParts.ToArray();
							}
							return insideTriviaParts;
						}
					}
					// Whitespace-only text is treated as a fixed Comment part, so layout
					// differences never count as changeable content.
					if(string.IsNullOrWhiteSpace(token.Text))
						return new SyntaxTokenPart[] { new SyntaxTokenPart(token.ToString(), token.Span, (int)token.Kind, ChangePossibility.None, PartType.Comment, string.Empty, string.Empty, 0) };
					return new SyntaxTokenPart[] { new SyntaxTokenPart(token.ToString(), token.Span, (int)token.Kind, ChangePossibility.TokenText, PartType.None, string.Empty, string.Empty, 0) };
				// Any other token kind becomes one part that cannot change.
				default:
					return new SyntaxTokenPart[] { new SyntaxTokenPart(token.ToString(), token.Span, (int)token.Kind, ChangePossibility.None, PartType.None, string.Empty, string.Empty, 0) };
			}
		}
		/// <summary>
		/// Only C# and Visual Basic roots create a pattern; any other language leaves the field as
		/// it was. The language name given here is what the prefix and suffix callbacks receive.
		/// </summary>
		void EnsureEmbeddedCodePattern(SyntaxNode codeRoot) {
			switch(codeRoot.Language) {
				case LanguageNames.CSharp:
					embeddedCodePattern = embeddedCodePattern ?? new CSharp.Selection.CSharpDuplicateLinePattern((t, m) => getPrefix(t, m, "C#"), (t, m) => getSuffix(t, m, "C#"));
					break;
				case LanguageNames.VisualBasic:
					embeddedCodePattern = embeddedCodePattern ?? new VisualBasic.Selection.VisualBasicDuplicateLinePattern((t, m) => getPrefix(t, m, "Visual Basic"), (t, m) => getSuffix(t, m, "Visual Basic"));
					break;
			}
		}
		/// <summary>
		/// Each trivia becomes one fixed Comment part covering its whole span.
		/// </summary>
		public override SyntaxTokenPart[] SplitTrivia(SyntaxTrivia trivia) {
			return new SyntaxTokenPart[] { new SyntaxTokenPart(trivia.ToString(), trivia.Span, (int)trivia.Kind, ChangePossibility.None, PartType.Comment, string.Empty, string.Empty, 0) };
		}
		/// <summary>
		/// Markup numbers have no digit separators, either leading or between digits.
		/// </summary>
		protected override bool SupportsDigitalSeparators(ILanguageSyntaxService syntaxService) {
			return false;
		}
		protected override bool SupportsLeadingDigitalSeparators(ILanguageSyntaxService syntaxService) {
			return false;
		}
		/// <summary>
		/// Every token reports that it supports increment; whether a value can actually be stepped
		/// depends on the ParseNumber overloads succeeding.
		/// </summary>
		protected override bool TokenSupportsIncrement(SyntaxToken token) {
			return true;
		}
	}
}
