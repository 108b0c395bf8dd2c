/*
 * Reports whether the selection lies between the outer tokens of a start or end tag. A match can
 * optionally be restricted to one tag name, supplied through the tagName parameter that
 * GetParameters declares.
 */
using DevExpress.CodeRush.Foundation.Contexts;
using DevExpress.CodeRush.Foundation.Parameters;
using DevExpress.CodeAnalysis.Html.Syntax;
using DevExpress.CodeAnalysis.Workspaces;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.CodeAnalysis.Text;

namespace DevExpress.CodeAnalysis.Html.Features.Contexts {
    [ExportContextProvider]
    sealed class InOpenTagContextProvider : BaseHtmlContextProvider {
        /// <summary>
        /// Key shared by GetParameters, which declares the parameter, and IsSatisfiedAsync, which
        /// reads it.
        /// </summary>
        const string TagName = "tagName";

        /// <summary>
        /// Despite the name, closing tags match too, because EndTag is accepted alongside
        /// StartTag.
        /// </summary>
        public override Task<bool> IsSatisfiedAsync(IProviderContext context, ParameterCollection parameters) {
            var active = GetActiveNode(context);
            if (active == null)
                return Task.FromResult(false);

            switch (active.Kind) {
                case SyntaxKind.StartTag:
                case SyntaxKind.EndTag:
                    var filter = parameters.GetString(TagName);

                    var selection = context.SelectionSpan;
                    // An empty or missing filter skips the name check, so any tag matches.
                    if (!string.IsNullOrEmpty(filter)) {
                        // The second token of the tag is taken as its name and compared ignoring
                        // case, so a filter of div accepts DIV.
                        var name = active.DescendantTokens().Skip(1).FirstOrDefault().Text;
                        if (!filter.Equals(name, StringComparison.OrdinalIgnoreCase))
                            return Task.FromResult(false);
                    }

                    // The tested span runs from the end of the first token to the start of the
                    // last one, so a selection reaching into either outer token fails. An empty
                    // caret right after the first token passes.
                    var tagSpan = TextSpan.FromBounds(
                        active.GetFirstToken().Span.End,
                        active.GetLastToken().SpanStart);

                    return Task.FromResult(tagSpan.Contains(selection));
            }

            return Task.FromResult(false);
        }

        public override ParameterCollection GetParameters() {
            // Extends the base parameters so the tag name filter is offered, with an empty
            // default.
            var parameters = base.GetParameters();
            var parameter = ParameterCollection.CreateParameter<string>(TagName, string.Empty, string.Empty, true);
            parameters.Add(parameter);

            return parameters;
        }

        public override string Name { get { return "InHtmlOpenTag"; } }

        public override string Description { get { return "Satisfied if caret is located inside open tag."; } }
    }
}
