// Stand-in for the analysis framework's duplicate-code patterns over Roslyn tokens (not served by any
// registry): identifiers and literals may change their text, a whole number may step on.
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace DevExpress.CodeAnalysis.Selection {
	public abstract class SyntaxTokenPattern : Pattern<SyntaxToken, SyntaxTrivia, SyntaxNode> {
		readonly Func<SyntaxToken, ISemanticModel, string> getPrefix;
		readonly Func<SyntaxToken, ISemanticModel, string> getSuffix;
		protected SyntaxTokenPattern(Func<SyntaxToken, ISemanticModel, string> getPrefix, Func<SyntaxToken, ISemanticModel, string> getSuffix) {
			this.getPrefix = getPrefix;
			this.getSuffix = getSuffix;
		}
		public override SyntaxTokenPart[] SplitToken(SyntaxToken token, ISemanticModel semanticModel) {
			bool identifier = IsIdentifier(token);
			var changePossibility = token.Value != null ? ChangePossibility.TokenText : ChangePossibility.None;
			return new[] { new SyntaxTokenPart(token.Text, token.Span, token.RawKind, changePossibility, PartType.None,
				identifier ? GetPrefix(token, semanticModel) : string.Empty, identifier ? GetSuffix(token, semanticModel) : string.Empty, 0) };
		}
		public override SyntaxTokenPart[] SplitTrivia(SyntaxTrivia trivia) {
			return new[] { new SyntaxTokenPart(trivia.ToString(), trivia.Span, trivia.RawKind, ChangePossibility.None, PartType.Comment, string.Empty, string.Empty, 0) };
		}
		public override int CoerceNodeKind(SyntaxNode node) => node.RawKind;
		public override bool IsFirstInParentNode(SyntaxToken token) => token.Parent == null || token.Parent.GetFirstToken() == token;
		public override bool IsLastInParentNode(SyntaxToken token) => token.Parent == null || token.Parent.GetLastToken() == token;
		protected override bool CanSkipToken(SyntaxToken token) => token.IsMissing || token.Span.IsEmpty;
		protected override bool CanSkipNode(SyntaxNode node) => node.IsMissing;
		protected override SyntaxToken GetFirstToken(SyntaxNode node) => node.GetFirstToken();
		protected override SyntaxNode GetTokenParent(SyntaxToken token) => token.Parent;
		protected override SyntaxNode GetNodeParent(SyntaxNode node) => node.Parent;
		protected override string GetPrefix(SyntaxToken token, ISemanticModel semantic) => getPrefix(token, semantic);
		protected override string GetSuffix(SyntaxToken token, ISemanticModel semantic) => getSuffix(token, semantic);
		protected override int GetRawKind(SyntaxToken token) => token.RawKind;
		protected override TextSpan GetTokenSpan(SyntaxToken token) => token.Span;
		protected override TextSpan GetTriviaSpan(SyntaxTrivia trivia) => trivia.Span;
		protected override TextSpan GetNodeSpan(SyntaxNode node) => node.Span;
		protected override string GetSymbolDisplayName(ISymbol symbol) => symbol.Name;
		protected override string GetTokenText(SyntaxToken token) => token.Text;
		protected override string GetTriviaText(SyntaxTrivia trivia) => trivia.ToFullString();
		protected override IEnumerable<SyntaxTrivia> GetLeadingTrivia(SyntaxToken token) => token.LeadingTrivia;
		protected override IEnumerable<SyntaxTrivia> GetTrailingTrivia(SyntaxToken token) => token.TrailingTrivia;
		protected override bool HasLeadingTrivia(SyntaxToken token) => token.HasLeadingTrivia;
		protected override bool HasTrailingTrivia(SyntaxToken token) => token.HasTrailingTrivia;
		protected override bool IsSignToken(SyntaxToken token) => token.Text == "-" || token.Text == "+";
		protected override bool TokenSupportsIncrement(SyntaxToken token) => token.Value != null && !(token.Value is string);
		protected override bool ParseNumber(SyntaxToken token, SyntaxTokenPart tokenPart, out long number, out int basePrefix) {
			basePrefix = 10;
			return long.TryParse(tokenPart.Text, NumberStyles.None, CultureInfo.InvariantCulture, out number);
		}
		protected override bool ParseNumber(SyntaxToken token, SyntaxTokenPart tokenPart, out decimal number) {
			return decimal.TryParse(tokenPart.Text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number);
		}
		protected override bool ParseNumber(SyntaxToken token, SyntaxTokenPart tokenPart, out double number) {
			return double.TryParse(tokenPart.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
		}
	}
}
namespace DevExpress.CodeAnalysis.CSharp.Selection {
	using DevExpress.CodeAnalysis.Selection;
	using Microsoft.CodeAnalysis.CSharp;
	public sealed class CSharpDuplicateLinePattern : SyntaxTokenPattern {
		public CSharpDuplicateLinePattern(Func<SyntaxToken, ISemanticModel, string> getPrefix, Func<SyntaxToken, ISemanticModel, string> getSuffix) : base(getPrefix, getSuffix) { }
		protected override bool IsIdentifier(SyntaxToken token) => token.IsKind(SyntaxKind.IdentifierToken);
	}
}
namespace DevExpress.CodeAnalysis.VisualBasic.Selection {
	using DevExpress.CodeAnalysis.Selection;
	using Microsoft.CodeAnalysis.VisualBasic;
	public sealed class VisualBasicDuplicateLinePattern : SyntaxTokenPattern {
		public VisualBasicDuplicateLinePattern(Func<SyntaxToken, ISemanticModel, string> getPrefix, Func<SyntaxToken, ISemanticModel, string> getSuffix) : base(getPrefix, getSuffix) { }
		protected override bool IsIdentifier(SyntaxToken token) => token.IsKind(SyntaxKind.IdentifierToken);
	}
}
