/*
 * Duplicates either the current selection or the current line of an HTML document, and checks
 * neighbouring code to decide whether the copy should follow a repeating pattern. It collects the
 * tokens in the target span, builds an HtmlDuplicateCodePattern from them, and compares it with
 * the block before the span (the line above, the previous sibling or the preceding tokens). If
 * that fails, it compares with the block after. An exact match with the previous block leads to
 * one more look further back, so two matches can shape the copy. A match taken from the following
 * block clears context.AllowIncrementation. The pattern's prefix and suffix callbacks read naming
 * conventions through the imported NamingService.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DevExpress.CodeAnalysis;
using DevExpress.CodeAnalysis.Naming;
using DevExpress.CodeAnalysis.Html.Syntax;
using DevExpress.CodeAnalysis.Selection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace DevExpress.CodeAnalysis.Html.Features.Selection {
	[Export(typeof(HtmlDuplicateCodeEngine))]
	class HtmlDuplicateCodeEngine {
		/// <summary>
		/// Set by MEF composition; GetPrefix and GetSuffix call it without a null check.
		/// </summary>
		[Import]
		public INamingServices NamingService { get; set; }

		public DuplicatedCode DuplicateSelection(DuplicateCodeContext context) {
			// Both line numbers are -1 because they are only read in Line mode.
			return DuplicateSelectionCore(context, context.Selection, -1, -1, DuplicateCodeMode.Selection);
		}

		public DuplicatedCode DuplicateLine(DuplicateCodeContext context) {
			// The line is the one holding the selection start, so a selection spanning several
			// lines still duplicates only one line.
			int lineNumber = context.GetLineNumber(context.Selection.Start);
			var span = context.CalculateLineSpanFromLineNumber(lineNumber, false);

			return DuplicateSelectionCore(context, span, lineNumber, lineNumber, DuplicateCodeMode.Line);
		}

		DuplicatedCode DuplicateSelectionCore(DuplicateCodeContext context, TextSpan selection, int startLine, int endLine, DuplicateCodeMode mode) {
			// Tokens are gathered from every child of the document root and filtered to those
			// touching the span. Only newline tokens at the very start are dropped; newlines later
			// in the sequence stay.
			SyntaxToken[] tokens = context.GetRoot<HtmlDocumentSyntax>().Children
				.SelectMany(e => e.DescendantTokens(selection))
				.Where(s => CanBeDuplicated(s, selection))
				.SkipWhile(s => s.IsNewLineText())
				.ToArray();

			// Nothing duplicable in the span means there is nothing to copy, so callers receive
			// null.
			if(tokens == null || tokens.Length == 0)
				return null;

			// A single token that strictly contains the selection, such as part of an attribute
			// value, registers the selection in MultiSelect when nothing is registered there yet.
			if(tokens.Length == 1) {
				if(tokens[0].Span != selection && tokens[0].Span.Contains(selection) && context.MultiSelect.Count == 0)
					context.MultiSelect.Add(selection);
			}

			TextSpan previousSpan = default(TextSpan), nextSpan = default(TextSpan);
			SyntaxToken[] previousTokens = null, nextTokens = null;

			int lineCount = endLine - startLine + 1;
			startLine--;
			endLine++;

			if(context.AllowIncrementation) {
				if(mode == DuplicateCodeMode.Line) {
					// Current line above and below
					previousTokens = GetTokensAndSpanOfLineAbove(context, ref startLine, lineCount, tokens[0], out previousSpan);
					nextTokens = GetTokensAndSpanOfLineBelow(context, ref endLine, lineCount, tokens[tokens.Length - 1], out nextSpan);
				} else {
					// Before current selection
					previousTokens = GetTokensAndSpanOfPreviousSelection(tokens, selection, out previousSpan);
					// After current selection
					nextTokens = GetTokensAndSpanOfNextSelection(tokens, selection, out nextSpan);
				}
			}

			var currentPattern = CreateDuplicateCodePattern(selection, tokens);
			var result = new DuplicatedCode(context, selection);

			if(context.AllowIncrementation && currentPattern != null) {
				var previousPattern = CreateDuplicateCodePattern(previousSpan, previousTokens);
				var previousMatch = currentPattern.Matches(previousPattern, previousTokens);
				// After an exact match with the block above, the block above that is examined too.
				// If it also matches exactly, both matches are applied.
				if(previousMatch?.IsExact == true) {
					TextSpan previousPreviousSpan;
					var previousPreviousTokens = mode == DuplicateCodeMode.Line ?
						GetTokensAndSpanOfLineAbove(context, ref startLine, lineCount, previousTokens[0], out previousPreviousSpan) :
						GetTokensAndSpanOfPreviousSelection(previousTokens, previousSpan, out previousPreviousSpan);
					var previousPreviousPattern = CreateDuplicateCodePattern(previousPreviousSpan, previousPreviousTokens);

					var nextToCurrentMatch = currentPattern.Matches(previousPreviousPattern, previousPreviousTokens);
					if(nextToCurrentMatch?.IsExact == true)
						result.ApplyPattern(currentPattern, tokens, previousMatch, nextToCurrentMatch);
					else
						result.ApplyPattern(currentPattern, tokens, previousMatch);

					return result;
				}

				var nextPattern = CreateDuplicateCodePattern(nextSpan, nextTokens);
				var nextMatch = currentPattern.Matches(nextPattern, nextTokens);
				// A match with the following block clears AllowIncrementation on the shared
				// context before the pattern is applied.
				if(nextMatch?.IsExact == true) {
					context.AllowIncrementation = false;
					result.ApplyPattern(currentPattern, tokens, nextMatch);
					return result;
				}

				// Fuzzy matches are accepted only when every part of both the current and the
				// neighbouring pattern is embedded; the previous block is tried first.
				if(currentPattern.Parts.All(p => p.IsEmbedded)) {
					if(previousMatch?.IsFuzzy == true) {
						if(previousPattern.Parts.All(p => p.IsEmbedded)) {
							result.ApplyPattern(currentPattern, tokens, previousMatch);
							return result;
						}
					}
					if(nextMatch?.IsFuzzy == true) {
						if(nextPattern.Parts.All(p => p.IsEmbedded)) {
							context.AllowIncrementation = false;
							result.ApplyPattern(currentPattern, tokens, nextMatch);
							return result;
						}
					}
				}
			}

			// No neighbour matched, so the selection is copied with its own pattern only.
			result.ApplyPattern(currentPattern, tokens);
			return result;
		}

		/// <summary>
		/// For a selection [10,20), a token starting at 20 counts only if it has leading trivia,
		/// and a token ending at 10 counts only if it has trailing trivia. A newline token ending
		/// exactly at 20 is excluded. Any other token counts if its start or end falls inside the
		/// span or it encloses the span.
		/// </summary>
		bool CanBeDuplicated(SyntaxToken token, TextSpan s) {
			if(token.IsMissing) return false;
			if(token.IsNewLineText()) {
				if(token.Span.End == s.End) return false;
			}

			if(token.SpanStart == s.End) return token.LeadingTrivia.Any();//do not allow leading trivia below the end of the selection
			if(token.Span.End == s.Start) return token.TrailingTrivia.Any();//do not allow trailing trivia before the start of the selection

			if(s.Contains(token.Span.Start) || s.Contains(token.Span.End) || token.Span.Contains(s)) return true;
			else return false;//token not inside selection so do not allow
		}

		SyntaxToken[] GetTokensAndSpanOfLineAbove(DuplicateCodeContext context, ref int lineNumber, int lineCount, SyntaxToken firstToken, out TextSpan lineAboveSpan) {
			lineAboveSpan = default(TextSpan);
			var currentLineTokens = new List<SyntaxToken>();
			for(int i = 0; i < lineCount; i++) {
				if(lineNumber < 0)
					return currentLineTokens.ToArray();
				var s = context.CalculateLineSpanFromLineNumber(lineNumber--, true);

				SyntaxToken[] lineAboveTokens = context.GetRoot<HtmlDocumentSyntax>().DescendantTokens(s)
					.Where(token => CanBeDuplicated(token, s))
					.SkipWhile(token => token.IsNewLineText())
					.ToArray();

				// Moves further up while the line has no duplicable tokens, or while its first
				// token is firstToken itself and does not enclose the line, so a token spanning
				// several lines is not treated as its own neighbour. The loop stops at the
				// document start.
				while(s != default(TextSpan) && s.Start > 0 && lineAboveTokens != null && (lineAboveTokens.Length == 0 || lineAboveTokens[0].Span == firstToken.Span && !lineAboveTokens[0].Span.Contains(s))) {
					s = context.CalculateLineSpanFromLineNumber(lineNumber--, true);

					lineAboveTokens = context.GetRoot<HtmlDocumentSyntax>().DescendantTokens(s)
					.Where(token => CanBeDuplicated(token, s))
					.SkipWhile(token => token.IsNewLineText())
					.ToArray();
				}

				lineAboveSpan = lineAboveSpan == default(TextSpan) ? s : TextSpan.FromBounds(s.Start, lineAboveSpan.End);
				currentLineTokens.InsertRange(0, lineAboveTokens);
			}
			return currentLineTokens.ToArray();
		}

		/// <summary>
		/// Mirrors the upward search: it reads lines downward, appends their tokens, and extends
		/// the span to the end of the last line read.
		/// </summary>
		SyntaxToken[] GetTokensAndSpanOfLineBelow(DuplicateCodeContext context, ref int lineNumber, int lineCount, SyntaxToken lastToken, out TextSpan lineBelowSpan) {
			lineBelowSpan = default(TextSpan);
			var currentLineTokens = new List<SyntaxToken>();
			for(int i = 0; i < lineCount; i++) {
				var s = context.CalculateLineSpanFromLineNumber(lineNumber++, true);

				SyntaxToken[] lineBelowTokens = context.GetRoot<HtmlDocumentSyntax>().DescendantTokens(s)
					.Where(token => CanBeDuplicated(token, s))
					.SkipWhile(token => token.IsNewLineText())
					.ToArray();

				while(s != default(TextSpan) && lineBelowSpan.Start > 0 && lineBelowTokens != null && (lineBelowTokens.Length == 0 || lineBelowTokens[0].Span == lastToken.Span)) {
					s = context.CalculateLineSpanFromLineNumber(lineBelowSpan.End + 1, true);
					lineNumber++;

					lineBelowTokens = context.GetRoot<HtmlDocumentSyntax>().DescendantTokens(s)
					.Where(token => CanBeDuplicated(token, s))
					.SkipWhile(token => token.IsNewLineText())
					.ToArray();
				}
				// A line whose span is default leaves the accumulated span unchanged.
				lineBelowSpan = lineBelowSpan == default(TextSpan) ? s : s != default(TextSpan) ? TextSpan.FromBounds(lineBelowSpan.Start, s.End) : lineBelowSpan;
				currentLineTokens.AddRange(lineBelowTokens);
			}
			return currentLineTokens.ToArray();
		}

		/// <summary>
		/// The first and last tokens are those wholly inside the selection. If they cover their
		/// entire common parent node, the parent's previous sibling supplies the tokens and its
		/// full span.
		/// </summary>
		SyntaxToken[] GetTokensAndSpanOfPreviousSelection(SyntaxToken[] tokens, TextSpan selection, out TextSpan previousSpan) {
			previousSpan = default(TextSpan);

			if(tokens == null || tokens.Length == 0)
				return null;

			var firstToken = tokens.FirstOrDefault(t => selection.Contains(t.Span));
			var firstTokenIndex = tokens.IndexOf(firstToken);
			var lastToken = tokens.LastOrDefault(t => selection.Contains(t.Span));

			var commonParent = firstToken.FindCommonParent(lastToken);

			if(commonParent != null) {
				if(firstToken.Span.Start <= commonParent.Span.Start) {
					if(lastToken.Span.End >= commonParent.Span.End) {
						var previousSibling = commonParent.PreviousSibling();
						if(previousSibling != null) {
							previousSpan = previousSibling.FullSpan;
							return previousSibling.DescendantTokens().ToArray();
						}
					}
				}
			}

			var previousToken = firstToken;
			var previousTokens = new Stack<SyntaxToken>();

			// Otherwise it steps back one token at a time. With 5 tokens and the first wholly
			// contained one at index 1, it collects 4 tokens. The stack reverses them into
			// document order, and reaching the document start yields null.
			for(int i = 0; i < tokens.Length - firstTokenIndex; i++) {
				previousToken = previousToken.GetPreviousToken();
				if(previousToken == default(SyntaxToken))
					return null;
				previousTokens.Push(previousToken);
			}
			var result = previousTokens.ToArray();
			previousSpan = TextSpan.FromBounds(result[0].Span.Start, result[result.Length - 1].Span.End);
			return result;
		}

		/// <summary>
		/// Same sibling rule as the previous-selection search, using the next sibling.
		/// </summary>
		SyntaxToken[] GetTokensAndSpanOfNextSelection(SyntaxToken[] tokens, TextSpan selection, out TextSpan nextSpan) {
			nextSpan = default(TextSpan);

			if(tokens == null || tokens.Length == 0)
				return null;

			var firstToken = tokens.FirstOrDefault(t => selection.Contains(t.Span));
			var lastToken = tokens.LastOrDefault(t => selection.Contains(t.Span));

			var commonParent = firstToken.FindCommonParent(lastToken);

			if(commonParent != null) {
				if(firstToken.Span.Start <= commonParent.Span.Start) {
					if(lastToken.Span.End >= commonParent.Span.End) {
						var nextSibling = commonParent.NextSibling();
						if(nextSibling != null) {
							nextSpan = nextSibling.FullSpan;
							return nextSibling.DescendantTokens().ToArray();
						}
					}
				}
			}

			var nextToken = lastToken;
			var nextTokens = new List<SyntaxToken>();

			// The fallback collects as many tokens after the last contained token as the selection
			// has, and returns null at the document end.
			for(int i = 0; i < tokens.Length; i++) {
				nextToken = nextToken.GetNextToken();
				if(nextToken == default(SyntaxToken))
					return null;
				nextTokens.Add(nextToken);
			}
			var result = nextTokens.ToArray();
			nextSpan = TextSpan.FromBounds(result[0].Span.Start, result[result.Length - 1].Span.End);
			return result;
		}

		/// <summary>
		/// Null or empty tokens give a null pattern, which is what Matches receives when a
		/// neighbour is missing. Each token becomes one part measured against the span, and tokens
		/// for which CreateTokenPatternPart returns null are skipped.
		/// </summary>
		HtmlDuplicateCodePattern CreateDuplicateCodePattern(TextSpan span, SyntaxToken[] tokens) {
			if(tokens == null || tokens.Length == 0)
				return null;

			var pattern = new HtmlDuplicateCodePattern(GetPrefix, GetSuffix);

			// Create pattern parts
			for(int i = 0; i < tokens.Length; i++) {
				var token = tokens[i];
				var patternPart = pattern.CreateTokenPatternPart(token, span, false);
				if(patternPart != null) {
					pattern.Add(patternPart);
				}
			}

			return pattern;
		}
		/// <summary>
		/// Gives an empty prefix when the token's parent has no naming convention; otherwise asks
		/// the naming service for the prefix of that convention in the given language.
		/// </summary>
		string GetPrefix(Microsoft.CodeAnalysis.SyntaxToken token, ISemanticModel semantic, string language) {
			NamingConventionType? type = token.Parent.GetNamingConvention(semantic);
			if(type == null) return "";
			return NamingService.GetPrefix(type.Value, language);
		}
		/// <summary>
		/// Same rule as GetPrefix, but for the suffix.
		/// </summary>
		string GetSuffix(Microsoft.CodeAnalysis.SyntaxToken token, ISemanticModel semantic, string language) {
			NamingConventionType? type = token.Parent.GetNamingConvention(semantic);
			if(type == null) return "";
			return NamingService.GetSuffix(type.Value, language);
		}
	}
}
