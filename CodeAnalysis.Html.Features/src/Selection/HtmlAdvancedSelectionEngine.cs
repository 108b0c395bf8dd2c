/*
 * Grows an HTML or Razor editor selection one syntactic step at a time and prepares Razor
 * documents for the duplicate-code commands. ExpandSelection looks up the parsed HTML tree for the
 * file and hands the selection to ExpandSelectionInternal. That method picks a helper by the kind
 * of node found; most helpers fall back to ExpandSelectionCommon, which grows the selection to the
 * node, then to its parent element's content, then to the element. Embedded Razor code is passed
 * to the C# or Visual Basic selection engines. Only a changed selection is stored through the base
 * class's SaveSelection, and ReduceSelection is left to the base class.
 */
#pragma warning disable CS0169
#pragma warning disable CS0414
#pragma warning disable CS0649
#pragma warning disable CS1591

using System.ComponentModel.Composition;
using DevExpress.CodeAnalysis.CSharp.Selection;
using DevExpress.CodeAnalysis.Html.Syntax;
using DevExpress.CodeAnalysis.LanguageSyntax;
using DevExpress.CodeAnalysis.Selection;
using DevExpress.CodeAnalysis.VisualBasic.Selection;
using DevExpress.CodeAnalysis.Workspaces;
using DevExpress.CodeRush.Foundation.Selection;
using DevExpress.CodeRush.TextEditor;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using System;
using System.Collections.Generic;

namespace DevExpress.CodeAnalysis.Html.Features.Selection {

    /// <summary>
    /// Exported through MEF as an IAdvancedSelectionEngine; the [Import] properties are filled by
    /// composition, and any of them may still be null.
    /// </summary>
    [Export(typeof(IAdvancedSelectionEngine))]
    internal sealed class HtmlAdvancedSelectionEngine : BaseSelectionEngine, IAdvancedSelectionEngine {
        [Import]
        public IHtmlLanguageService HtmlLanguageService { get; set; }
        [Import]
        public CSharpAdvancedSelection CSharpAdvancedSelection { get; set; }
        [Import]
        public VisualBasicAdvancedSelection VisualBasicAdvancedSelection { get; set; }
        /// <summary>
        /// Asks the C# or Visual Basic engine to grow a selection inside an embedded code block's
        /// own syntax tree. It returns the selection unchanged when there is no tree, no embedded
        /// root, an unknown language, or when the language engine throws. Callers treat an
        /// unchanged span as "no expansion here".
        /// </summary>
        TextSpan ExpandSelectionForEmbedding(BaseEmbeddedCodeSyntax baseEmbeddedCodeSyntax, TextSpan selection) {
            SyntaxTree syntaxTree = baseEmbeddedCodeSyntax.SyntaxTree;
            if (syntaxTree == null)
                return selection;
            SyntaxNode root = syntaxTree.GetEmbeddedCodeRootNode<SyntaxNode>(baseEmbeddedCodeSyntax);
            if (root == null)
                return selection;
            string language = root.Language;
            try {
                switch (language) {
                    case "C#":
                        return CSharpAdvancedSelection.ExpandSelection(root, selection);
                    case "Visual Basic":
                        return VisualBasicAdvancedSelection.ExpandSelection(root, selection);
                }
            }
            catch { }
            return selection;
        }
        /// <summary>
        /// Finds the smallest node covering the selection and picks the rule for that node's kind.
        /// The `as` casts depend on each kind matching its syntax class. Comments go straight to
        /// FullSpan, which also takes in their trivia.
        /// </summary>
        TextSpan ExpandSelectionInternal(HtmlDocumentSyntax syntaxRoot, TextSpan selection) {
            HtmlSyntaxNode htmlSyntaxNode = syntaxRoot.FindNode(selection);
            if (htmlSyntaxNode == null)
                return selection;
            switch (htmlSyntaxNode.Kind) {
                case SyntaxKind.RazorCode:
                case SyntaxKind.RazorDirective:
                    return ExpandForEmbeddedCode(selection, htmlSyntaxNode as BaseEmbeddedCodeSyntax);
                case SyntaxKind.Attribute:
                    return ExpandForAttribute(selection, htmlSyntaxNode as AttributeSyntax);
                case SyntaxKind.StartTag:
                    return ExpandForStartTag(selection, htmlSyntaxNode as StartTagSyntax);
                case SyntaxKind.EndTag:
                    return ExpandForEndTag(selection, htmlSyntaxNode as EndTagSyntax);
                case SyntaxKind.EmptyElement:
                    return ExpandForEmptyElement(selection, htmlSyntaxNode as EmptyElementSyntax);
                case SyntaxKind.Element:
                    return ExpandForElement(selection, htmlSyntaxNode as ElementSyntax);
                case SyntaxKind.Comment:
                    return htmlSyntaxNode.FullSpan;
            }
            return ExpandSelectionCommon(htmlSyntaxNode, selection);
        }
        /// <summary>
        /// Selects the element's content first, as long as the content span passes the
        /// NotEqualsAndContains test against the selection; otherwise it falls back to the common
        /// rule.
        /// </summary>
        TextSpan ExpandForElement(TextSpan selection, ElementSyntax element) {
            TextSpan contentSpan = element.Content.GetSpan();
            if (contentSpan.NotEqualsAndContains(selection))
                return contentSpan;
            return ExpandSelectionCommon(element, selection);
        }
        /// <summary>
        /// Steps from the name token, to the whole end tag, to the parent element. With the caret
        /// inside "div" of "&lt;/div&gt;", the first call returns the name token. The next call
        /// returns "&lt;/div&gt;", and the one after that returns the enclosing element.
        /// </summary>
        TextSpan ExpandForEndTag(TextSpan selection, EndTagSyntax endTag) {
            if (endTag.Span == selection)
                return endTag.Parent.Span;
            TextSpan nameToken = endTag.NameToken.Span;
            if (nameToken.NotEqualsAndContains(selection))
                return nameToken;
            return endTag.Span;
        }
        /// <summary>
        /// Tries the span of the block's HTML children first. It then tries the language engine,
        /// and finally the common rule. A call to ExpandSelectionForEmbedding that returns the same
        /// span means the language engine could not grow it, so the method moves on.
        /// </summary>
        TextSpan ExpandForEmbeddedCode(TextSpan selection, BaseEmbeddedCodeSyntax embeddedCode) {
            IReadOnlyList<HtmlSyntaxNode> children = embeddedCode.Children;
            if (children.Count > 0) {
                TextSpan embeddedContentSpan = children.GetSpan();
                if (embeddedContentSpan.NotEqualsAndContains(selection))
                    return embeddedContentSpan;
            }
            TextSpan expandedSpan = ExpandSelectionForEmbedding(embeddedCode, selection);
            if (expandedSpan != selection)
                return expandedSpan;
            return ExpandSelectionCommon(embeddedCode,selection);
        }
        /// <summary>
        /// The tag name is tried first, then the parent element once the whole tag is selected. If
        /// the parent element spans exactly the start tag, the common rule climbs further from the
        /// parent, so the selection still grows. When part of a tag with children is selected, the
        /// children's span comes before the full tag.
        /// </summary>
        TextSpan ExpandForStartTag(TextSpan selection, StartTagSyntax startTag) {
            TextSpan nameTokenSpan = startTag.NameToken.Span;
            if (nameTokenSpan != selection && nameTokenSpan.Contains(selection))
                return nameTokenSpan;
            if (startTag.Span == selection) {
                if (startTag.Parent.Span == selection)
                    return ExpandSelectionCommon(startTag.Parent, selection);
                return startTag.Parent.Span;
            }
            IReadOnlyList<HtmlSyntaxNode> children = startTag.Children;
            // A start tag with no children has no inner range to try, so it goes straight to the
            // whole tag.
            if (children.Count == 0)
                return startTag.Span;
            TextSpan childrenSpan = children.GetSpan();
            if (childrenSpan.NotEqualsAndContains(selection))
                return childrenSpan;
            return startTag.Span;
        }
        /// <summary>
        /// Works like a start tag: the name token, then the span of the children, then the common
        /// rule. The common rule climbs once the whole empty element is selected.
        /// </summary>
        TextSpan ExpandForEmptyElement(TextSpan selection, EmptyElementSyntax emptyElement) {
            TextSpan nameToken = emptyElement.NameToken.Span;
            if (nameToken != selection && nameToken.Contains(selection))
                return nameToken;
            TextSpan childSpan = emptyElement.Children.GetSpan();
            if (childSpan.NotEqualsAndContains(selection))
                return childSpan;
            return ExpandSelectionCommon(emptyElement,selection);
        }
        /// <summary>
        /// If the whole attribute is selected, the selection grows to span all of the parent's
        /// children. With `&lt;img src="a" alt="b"/&gt;` and `src="a"` selected, it covers from src
        /// through alt="b". With fewer than two children it goes straight to the parent. Otherwise
        /// the value comes before the name, and the whole attribute comes last.
        /// </summary>
        TextSpan ExpandForAttribute(TextSpan selection, AttributeSyntax attribute) {
            if (attribute.Span == selection) {
                IReadOnlyList<HtmlSyntaxNode> children = attribute.Parent.Children;
                if (children.Count < 2)
                    return attribute.Parent.Span;
                return children.GetSpan();
            }
            TextSpan valueSpan = attribute.Value.Span;
            if (valueSpan != selection && valueSpan.Contains(selection))
                return valueSpan;
            TextSpan nameTokenSpan = attribute.NameToken.Span;
            if (nameTokenSpan.NotEqualsAndContains(selection))
                return nameTokenSpan;
            return attribute.Span;
        }
        /// <summary>
        /// The common climbing rule. A partly selected node grows to the node itself. A fully
        /// selected node grows to its parent, or to the parent element's content when that content
        /// is strictly larger. A root node returns the selection unchanged, so ExpandSelection
        /// saves nothing.
        /// </summary>
        TextSpan ExpandSelectionCommon(HtmlSyntaxNode syntaxNode, TextSpan selection) {
            if (syntaxNode.Span != selection)
                return syntaxNode.Span;
            if (syntaxNode.Parent == null)
                return selection;
            ElementSyntax element = syntaxNode.Parent as ElementSyntax;
            if (element == null) {
                // A Razor code parent goes back through the embedded-code rule, so its HTML
                // children and language engines get a turn before the whole block.
                if (syntaxNode.Parent.Kind == SyntaxKind.RazorCode)
                    return ExpandForEmbeddedCode(selection, syntaxNode.Parent as BaseEmbeddedCodeSyntax);
                return syntaxNode.Parent.Span;
            }
            // An element with no content has no content span to try, so the whole element is
            // returned.
            if (element.Content.Count == 0)
                return element.Span;
            TextSpan contentSpan = element.Content.GetSpan();
            if (contentSpan != selection && contentSpan.Contains(selection))
                return contentSpan;
            return element.Span;
        }
        /// <summary>
        /// Public entry point. It returns the input unchanged when there is no view, no language
        /// service or no parsed document for the view's file path.
        /// </summary>
        public TextSpan ExpandSelection(ITextView textView, TextSpan selection) {
            if (textView == null || HtmlLanguageService == null)
                return selection;
            HtmlDocumentSyntax syntaxRoot = HtmlLanguageService.GetDocument(textView.TextDocument.FilePath)?.Root;
            if (syntaxRoot == null)
                return selection;
            TextSpan newSelection = ExpandSelectionInternal(syntaxRoot, selection);
            // The old selection is saved only when the selection really grew, so a later
            // ReduceSelection does not step back to an identical span.
            if (newSelection == selection)
                return selection;
            SaveSelection(selection);
            return newSelection;
        }

        /// <summary>
        /// A null view returns the input; otherwise the base class overload does the reduction.
        /// </summary>
        public TextSpan ReduceSelection(ITextView textView, TextSpan selection) {
            if (textView == null)
                return selection;
            return ReduceSelection(selection);
        }
        
        /// <summary>
        /// HTML has no identifier lookup here. The span is returned as given, and isDeclaration is
        /// always false.
        /// </summary>
        public TextSpan FindIdentifierSpan(ITextDocument textDocument, TextSpan span, string name, out bool isDeclaration) {
            isDeclaration = false;
            return span;
        }

        public override string GetLanguage() {
            return "HTML";
        }
        /// <summary>
        /// Word-replacing paste is not offered for HTML; null means no text change.
        /// </summary>
        public TextChange? PasteReplaceWord(ITextView textView, TextSpan selection, string clipboardText) {
            return null;
        }


        /// <summary>
        /// Smart select yields an empty span at the caret instead of a computed range.
        /// </summary>
        public TextSpan SmartSelect(ITextView textView, int position) {
            return new TextSpan(position, 0);
        }

        /// <summary>
        /// Routes the interface's SaveSelection to the base class implementation, so outside
        /// callers and ExpandSelection store into the same place.
        /// </summary>
        void IAdvancedSelectionEngine.SaveSelection(TextSpan textSpan) {
            SaveSelection(textSpan);
        }
        [Import]
        public HtmlDuplicateCodeEngine DuplicateCodeEngine { get; set; }
        [Import]
        public ILanguageFeatures LanguageFeatures { get; set; }
        /// <summary>
        /// Requires, in this order, the HTML tree, the Roslyn document, its semantic model and its
        /// syntax root. It returns null as soon as one is missing.
        /// </summary>
        public DuplicatedCode DuplicateSelection(DuplicateCodeContext context) {
            HtmlDocumentSyntax syntaxRoot = HtmlLanguageService.GetDocument(context.FilePath)?.Root;
            if (syntaxRoot == null)
                return null;
            Microsoft.CodeAnalysis.Document document = context.TextDocument.GetCodeAnalysisDocument();
            if (document == null)
                return null;
            SemanticModel semanticModel = document.GetSemanticModelSync();
            if (semanticModel == null)
                return null;
            SyntaxNode root = document.GetSyntaxRootSync();
            if (root == null)
                return null;
            // This is null when no LanguageSyntaxService is registered for the model's language.
            var syntaxVersionService = LanguageFeatures.GetFeature<LanguageSyntaxService>(semanticModel.Language)?.GetSyntaxVersionService(semanticModel.SyntaxTree?.Options);
            DevExpress.CodeAnalysis.ISemanticModel iSemanticModel = null;
            // The Roslyn model is wrapped together with the HTML syntax tree for C# and Visual
            // Basic only. For any other language, iSemanticModel stays null when it is passed to
            // the context.
            switch (semanticModel.Language) {
                case "C#":
                    iSemanticModel = new CSharpRazorSemanticModel(semanticModel, syntaxRoot.SyntaxTree);
                    break;
                case "Visual Basic":
                    iSemanticModel = new VisualBasicRazorSemanticModel(semanticModel, syntaxRoot.SyntaxTree);
                    break;
            }
            context?.UpdateSemanticInfo(iSemanticModel, syntaxVersionService, syntaxRoot, root);
            return DuplicateCodeEngine?.DuplicateSelection(context);
        }

        /// <summary>
        /// Does the same preparation as DuplicateSelection, including the Razor semantic model
        /// wrapper, and then asks the HTML duplicate engine to duplicate the current line.
        /// </summary>
        public DuplicatedCode DuplicateLine(DuplicateCodeContext context) {
            HtmlDocumentSyntax syntaxRoot = HtmlLanguageService.GetDocument(context.FilePath)?.Root;
            if (syntaxRoot == null)
                return null;
            Microsoft.CodeAnalysis.Document document = context.TextDocument.GetCodeAnalysisDocument();
            if (document == null)
                return null;
            SemanticModel semanticModel = document.GetSemanticModelSync();
            if (semanticModel == null)
                return null;
            SyntaxNode root = document.GetSyntaxRootSync();
            if (root == null)
                return null;
            var syntaxVersionService = LanguageFeatures.GetFeature<LanguageSyntaxService>(semanticModel.Language)?.GetSyntaxVersionService(semanticModel.SyntaxTree?.Options);
            DevExpress.CodeAnalysis.ISemanticModel iSemanticModel = null;
            switch (semanticModel.Language) {
                case "C#":
                    iSemanticModel = new CSharpRazorSemanticModel(semanticModel, syntaxRoot.SyntaxTree);
                    break;
                case "Visual Basic":
                    iSemanticModel = new VisualBasicRazorSemanticModel(semanticModel, syntaxRoot.SyntaxTree);
                    break;
            }
            context?.UpdateSemanticInfo(iSemanticModel, syntaxVersionService, syntaxRoot, root);
            return DuplicateCodeEngine?.DuplicateLine(context);
        }
    }
}
