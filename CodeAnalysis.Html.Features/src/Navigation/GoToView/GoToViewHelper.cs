/*
 * Maps a selection in an MVC controller or a Razor view to the lowercased path of the view file it
 * names, or to an empty string when none is found. GetViewFilePath takes the view branch when an
 * HTML root is given, reading a string constant passed to a known partial or view helper.
 * Otherwise it takes the controller branch, reading the viewName argument of View or PartialView
 * or falling back to the enclosing action's name. Small dispatchers pick the C# or Visual Basic
 * helper by the node's Language, and ResolveView turns the name into a path that must exist in the
 * compilation or on disk.
 */
using System;
using System.IO;
using System.Linq;

using DevExpress.CodeAnalysis.CSharp;
using DevExpress.CodeAnalysis.Html.Syntax;
using DevExpress.CodeAnalysis.VisualBasic;
using DevExpress.CodeRush.Platform;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

using CSharpSyntax = Microsoft.CodeAnalysis.CSharp.Syntax;
using VBSyntax = Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace DevExpress.CodeAnalysis.Html.Features.Navigation.GoToView {
    internal sealed class GoToViewHelper {
        /// <summary>
        /// Strips a trailing "Controller" in any case, so "HomeController.cs" gives "Home". A file
        /// name without that suffix gives an empty string, which makes the caller look directly in
        /// the Views folder.
        /// </summary>
        private static string GetControllerViewsDirectoryName(string filePath) {
            string fileName = Path.GetFileNameWithoutExtension(filePath);
            if(fileName.EndsWith("Controller", StringComparison.InvariantCultureIgnoreCase))
                return fileName.Remove(fileName.Length - "Controller".Length);
            return string.Empty;
        }
        /// <summary>
        /// Unescapes URI escapes, turns forward slashes into backslashes and lowercases, so
        /// "C:/Proj/My%20Views/A.cshtml" becomes "c:\proj\my views\a.cshtml".
        /// </summary>
        static string NormalizePhysicalPath(string rawPath) {
            return Uri.UnescapeDataString(rawPath).Replace("/", "\\").ToLowerInvariant();
        }
        /// <summary>
        /// A path counts as present if any syntax tree in the compilation has that file path
        /// (ignoring case) or a file exists on disk at that path.
        /// </summary>
        static bool Contains(string filePath, Compilation compilation) {
            if(compilation.SyntaxTrees.Any(t => string.Equals(t.FilePath, filePath, StringComparison.OrdinalIgnoreCase)))
                return true;
            if(File.Exists(filePath))
                return true;
            return false;
        }

        /// <summary>
        /// Returns the resolved path only when it exists; otherwise a bare view name is retried
        /// under the shared views folder.
        /// </summary>
        private static string ResolveView(string viewNameOrPath, string activeFilePath, Compilation compilation) {
            string solved = ResolveViewCore(viewNameOrPath, activeFilePath, compilation);
            if(string.IsNullOrEmpty(solved))
                return string.Empty;
            if(Contains(solved, compilation))
                return solved;
            // The lowercase search works because every non-empty result of ResolveViewCore has
            // passed through NormalizePhysicalPath. For example, "c:\proj\views\home\index.cshtml"
            // is cut before its last "\views\" and rebuilt as "c:\proj\views\shared\index.cshtml".
            const string searchString = @"\views\";
            int idx = solved.LastIndexOf(searchString);
            // A name written with a slash or backslash is an explicit path and gets no shared
            // fallback, and a path with no views folder has nowhere to fall back to.
            if(idx < 0 || viewNameOrPath.Contains("/") || viewNameOrPath.Contains(@"\"))
                return string.Empty;
            string newPath = solved.Remove(idx) + @"\views\shared\";
            solved = Path.Combine(newPath, Path.GetFileName(solved));
            if(Contains(solved, compilation))
                return NormalizePhysicalPath(solved);
            return string.Empty;
        }
        /// <summary>
        /// Tries the cases in order: a relative path with "..", an app-relative "~" path, a name
        /// used from an HTML file, and then a name used from a controller, which maps to
        /// Views\&lt;controller name&gt;.
        /// </summary>
        private static string ResolveViewCore(string viewNameOrPath, string activeFilePath, Compilation compilation) {
            if (string.IsNullOrEmpty(viewNameOrPath))
                return string.Empty;
            if(viewNameOrPath.Contains("..")) {
                // A relative path is resolved against the active file's folder, and Uri collapses
                // the ".." segments.
                var absoluteUri = new Uri(Path.Combine(Path.GetDirectoryName(activeFilePath), viewNameOrPath));
                return NormalizePhysicalPath(absoluteUri.AbsolutePath);
            }
            if (viewNameOrPath.StartsWith("~")) {
                // The folder three levels above the active file is the base. For
                // "c:\proj\Views\Home\Index.cshtml" that is "c:\proj", so
                // "~/Views/Shared/_Nav.cshtml" becomes "c:\proj\views\shared\_nav.cshtml".
                var previousFolder = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(activeFilePath)));
                var path = System.Web.VirtualPathUtility.ToAbsolute(viewNameOrPath, "/");
                // Separators are trimmed on both sides so that the join below puts exactly one
                // backslash between the base and the path.
                path = path.Trim('/').Trim('\\');
                path = previousFolder.Trim('/').Trim('\\') + @"\" + path;
                return NormalizePhysicalPath(path);
            }
            // A C# compilation appends .cshtml and a Visual Basic one .vbhtml; any other language
            // appends nothing.
            string extension = GetExtension(compilation.Language);
            // A name used from within an HTML file is looked up in that file's own folder.
            if(KnownLanguageNames.GetLanguageFromFileNameOrExtension(activeFilePath) == "HTML") {
                return NormalizePhysicalPath(Path.Combine(Path.GetDirectoryName(activeFilePath), viewNameOrPath + extension));
            }
            if(string.IsNullOrEmpty(activeFilePath))
                return string.Empty;
            string directoryName = GetControllerViewsDirectoryName(activeFilePath);
            // For example, the active file "C:\Proj\Controllers\HomeController.cs" with the name
            // "Index" in C# gives "c:\proj\views\home\index.cshtml", because the two
            // GetDirectoryName calls climb from the controller file to the project folder.
            return NormalizePhysicalPath(Path.Combine(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(activeFilePath)), "Views", directoryName), viewNameOrPath + extension));
        }

        static string GetExtension(string language) {
            switch(language) {
                case "C#":
                    return ".cshtml";
                case "Visual Basic":
                    return ".vbhtml";
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// This dispatcher and the three below route on SyntaxNode.Language; any language other
        /// than C# or Visual Basic yields null or false, and each caller then returns an empty
        /// path.
        /// </summary>
        static SyntaxNode GetControllerActionNode(SyntaxNode activeNode) {
            if(activeNode.Language == "C#")
                return GetControllerActionNodeForCSharp(activeNode);
            if(activeNode.Language == "Visual Basic")
                return GetControllerActionNodeVisualBasic(activeNode);
            return null;
        }
        /// <summary>
        /// Both outputs are cleared first because C# requires out parameters to be assigned on
        /// every path, including the default branch.
        /// </summary>
        static bool TryGetArgumentAndExpression(TextSpan selection, SyntaxNode activeNode, out SyntaxNode argument, out SyntaxNode expression) {
            argument = null;
            expression = null;
            switch(activeNode.Language) {
                case "C#":
                    return TryGetArgumentAndExpressionForCSharp(selection, activeNode, out argument, out expression);
                case "Visual Basic":
                    return TryGetArgumentAndExpressionForVisualBasic(selection, activeNode, out argument, out expression);
                default:
                    return false;
            }
        }
        static IParameterSymbol GetParameterSymbolForArgument(SyntaxNode syntaxNode, SemanticModel semantic) {
            switch(syntaxNode.Language) {
                case "C#":
                    return GetParameterSymbolForCSharpArgument(syntaxNode, semantic);
                case "Visual Basic":
                    return GetParameterSymbolForVisualBasicArgument(syntaxNode, semantic);
                default:
                    return null;
            }
        }
        static SyntaxNode GetParentInvocation(SyntaxNode from) {
            switch(from.Language) {
                case "C#":
                    return GetParentInvocationForCSharp(from);
                case "Visual Basic":
                    return GetParentInvocationForVisualBasic(from);
                default:
                    return null;
            }
        }

        static string GetViewFilePathFromHtml(HtmlDocumentSyntax html, SemanticModel semantic, TextSpan selection) {
            var embedded  = html.FindNode(selection, false) as BaseEmbeddedCodeSyntax;
            if(embedded == null)
                return string.Empty;
            var csharp    = embedded.GetEmbeddedCodeRootNode<SyntaxNode>() as CSharpSyntax.BaseMethodDeclarationSyntax;
            if(csharp == null)
                return string.Empty;
            var activeNode = csharp.FindNode(selection);
            SyntaxNode argument, expression;
            if(!TryGetArgumentAndExpression(selection, activeNode, out argument, out expression))
                return string.Empty;
            var compilation = semantic.Compilation;
            // The embedded code gets its own semantic model; the outer model supplies only the
            // compilation and the view's file path.
            var embeddedSemantic = compilation.GetSemanticModel(embedded);
            if(embeddedSemantic == null)
                return string.Empty;
            if(!IsKnownViewNameParameterSymbol(GetParameterSymbolForArgument(argument, embeddedSemantic)))
                return string.Empty;
            var constant = embeddedSemantic.GetConstantValue(expression);
            // A null literal or a non-string constant gives no view name.
            if(!constant.HasValue || constant.Value == null)
                return string.Empty;
            var constantString = constant.Value as string;
            if(constantString == null)
                return string.Empty;
            return ResolveView(constantString, semantic.SyntaxTree.FilePath, compilation);
        }
        /// <summary>
        /// A parameter is accepted only when both its containing method's full name and its own
        /// name match: partialViewName for the partial helpers and viewName for View and
        /// PartialView. A null symbol returns false.
        /// </summary>
        static bool IsKnownViewNameParameterSymbol(IParameterSymbol parameterSymbol) {
            if(parameterSymbol == null)
                return false;
            string containerFullName = parameterSymbol.ContainingSymbol?.GetFullName();
            string parameterName = parameterSymbol.Name;
            switch(containerFullName) {
                case "System.Web.Mvc.Html.PartialExtensions.Partial":
                case "System.Web.Mvc.Html.PartialExtensions.RenderPartial":
                case "Microsoft.AspNetCore.Mvc.Rendering.HtmlHelperPartialExtensions.Partial":
                case "Microsoft.AspNetCore.Mvc.Rendering.HtmlHelperPartialExtensions.PartialAsync":
                case "Microsoft.AspNetCore.Mvc.Rendering.HtmlHelperPartialExtensions.RenderPartial":
                case "Microsoft.AspNetCore.Mvc.Rendering.HtmlHelperPartialExtensions.RenderPartialAsync":
                    return parameterName == "partialViewName";
                case "System.Web.Mvc.Controller.View":
                case "System.Web.Mvc.Controller.PartialView":
                case "Microsoft.AspNetCore.Mvc.View":
                case "Microsoft.AspNetCore.Mvc.PartialView":
                    return parameterName == "viewName";
                default:
                    return false;
            }
        }
        static bool IsInsideArgumentOrArgumentList(TextSpan selection, SyntaxNode target) {
            switch(target?.Language) {
                case "C#":
                    return IsInsideArgumentOrArgumentListCSharp(selection, target);
                case "Visual Basic":
                    return IsInsideArgumentOrArgumentListVisualBasic(selection, target);
                default:
                    return false;
            }
        }
        /// <summary>
        /// Any exception in either branch is caught and reported as an empty string, the same
        /// result as finding no view.
        /// </summary>
        public static string GetViewFilePath(HtmlDocumentSyntax htmlRoot, SemanticModel semantic, TextSpan selection) {
            try {
                if(htmlRoot != null)
                    return GetViewFilePathFromHtml(htmlRoot, semantic, selection);
                return GetViewFilePathFromController(semantic, selection);
            }
            catch { }
            return string.Empty;
        }

        private static string GetViewFilePathFromController(SemanticModel semantic, TextSpan selection) {
            if(semantic == null)
                return string.Empty;
            var compilation = semantic.Compilation;
            var document = semantic.SyntaxTree;
            if(document == null)
                return string.Empty;
            // System.Web.Mvc is tried first and then ASP.NET Core; a compilation that has neither
            // Controller type yields an empty path.
            INamedTypeSymbol viewControllerType = compilation.GetTypeByMetadataName("System.Web.Mvc.Controller") ?? compilation.GetTypeByMetadataName("Microsoft.AspNetCore.Mvc.Controller");
            if(viewControllerType == null)
                return string.Empty;
            var activeNode = document.GetRoot().FindNode(selection);
            if(activeNode == null)
                return string.Empty;
            // The selection must lie strictly inside an argument list or on an argument; otherwise
            // no view is looked up.
            if(!IsInsideArgumentOrArgumentList(selection, activeNode))
                return string.Empty;
            var invocation = GetParentInvocation(activeNode);
            if(invocation == null)
                return string.Empty;
            IMethodSymbol method = semantic.GetSymbolInfo(invocation).Symbol as IMethodSymbol;
            if(method == null)
                return string.Empty;
            string methodName = method.Name;
            // Only calls to methods named View or PartialView go on; when an argument is selected,
            // the parameter's declaring type is also checked below.
            if(methodName != "View" && methodName != "PartialView")
                return string.Empty;
            string viewNameOrPath = null;
            SyntaxNode argumentSyntax;
            SyntaxNode expressionSyntax;
            // With an argument under the selection, the view name is that argument's string
            // constant. Otherwise, for example with the caret between the parentheses of return
            // View(); inside an action named About, the action's own name "About" becomes the view
            // name.
            if(TryGetArgumentAndExpression(selection, activeNode, out argumentSyntax, out expressionSyntax)) {
                var parameterSymbol = GetParameterSymbolForArgument(argumentSyntax, semantic);
                if(parameterSymbol?.Name != "viewName")
                    return string.Empty;
                // The parameter must be declared on the Controller type itself, so viewName
                // parameters of other methods are ignored.
                if(!viewControllerType.Equals(parameterSymbol.ContainingType))
                    return string.Empty;
                var constant = semantic.GetConstantValue(expressionSyntax);
                if(!constant.HasValue)
                    return string.Empty;
                var constantValue = constant.Value;
                if(!(constantValue is string))
                    return string.Empty;
                viewNameOrPath = constantValue as string;
            }
            else {
                var actionMethodSyntax = GetControllerActionNode(activeNode);
                if(actionMethodSyntax == null)
                    return string.Empty;
                var actionMethod = semantic.GetDeclaredSymbol(actionMethodSyntax);
                if(actionMethod == null)
                    return string.Empty;
                var actionMethodContainingType = actionMethod.ContainingType;
                if(actionMethodContainingType == null)
                    return string.Empty;
                // The action-name fallback applies only inside classes that derive from the
                // resolved Controller type.
                if(!actionMethodContainingType.DescendsFrom(viewControllerType))
                    return string.Empty;
                viewNameOrPath = actionMethod.Name;
            }
            if(!string.IsNullOrWhiteSpace(viewNameOrPath))
                return ResolveView(viewNameOrPath, document.FilePath, compilation);
            return string.Empty;
        }
        static SyntaxNode GetControllerActionNodeForCSharp(SyntaxNode activeNode) {
            return activeNode.GetParent<CSharpSyntax.MethodDeclarationSyntax>();
        }
        static bool TryGetArgumentAndExpressionForCSharp(TextSpan selection, SyntaxNode activeNode, out SyntaxNode argument, out SyntaxNode expression) {
            if(activeNode is CSharpSyntax.ArgumentListSyntax) {
                // When the found node is the argument list itself, the first argument whose span
                // intersects the selection is chosen; otherwise the nearest ArgumentSyntax among
                // the node and its ancestors is used.
                var firstArgumentSyntax = ((CSharpSyntax.ArgumentListSyntax)activeNode).Arguments.FirstOrDefault(x => x.Span.IntersectsWith(selection));
                if(firstArgumentSyntax != null) {
                    argument = firstArgumentSyntax;
                    expression = firstArgumentSyntax.Expression;
                    return expression != null;
                }
            }
            var argumentSyntax = activeNode.AncestorsAndSelf().FirstOrDefault(n => n is CSharpSyntax.ArgumentSyntax) as CSharpSyntax.ArgumentSyntax;
            expression = argumentSyntax?.Expression;
            argument = argumentSyntax;
            return argument != null && expression != null;
        }
        static bool IsInsideArgumentOrArgumentListCSharp(TextSpan selection, SyntaxNode node) {
            var argumentList = node?.GetParentOrSelf<CSharpSyntax.ArgumentListSyntax>();
            // The selection must be strictly inside the list's span, parentheses included. For
            // View() spanning 10 to 12, a caret at 11 passes, while a caret at 10 or 12 does not.
            if(argumentList != null)
                return argumentList.Span.Start < selection.Start && argumentList.Span.End > selection.End;
            return node?.GetParentOrSelf<CSharpSyntax.ArgumentSyntax>() != null;
        }
        static IParameterSymbol GetParameterSymbolForCSharpArgument(SyntaxNode syntaxNode, SemanticModel semantic) {
            var argumentSyntax = syntaxNode as CSharpSyntax.ArgumentSyntax;
            if(argumentSyntax == null)
                return null;
            return semantic.GetParameterForArgument(argumentSyntax);
        }
        static SyntaxNode GetParentInvocationForCSharp(SyntaxNode from) {
            return from.GetParent<CSharpSyntax.InvocationExpressionSyntax>();
        }

        static SyntaxNode GetControllerActionNodeVisualBasic(SyntaxNode activeNode) {
            return activeNode.GetParent<VBSyntax.MethodBlockSyntax>();
        }
        static bool TryGetArgumentAndExpressionForVisualBasic(TextSpan selection, SyntaxNode activeNode, out SyntaxNode argument, out SyntaxNode expression) {
            if(activeNode is VBSyntax.ArgumentListSyntax) {
                var firstArgumentSyntax = ((VBSyntax.ArgumentListSyntax)activeNode).Arguments.FirstOrDefault(x => x.Span.IntersectsWith(selection));
                if(firstArgumentSyntax != null) {
                    argument = firstArgumentSyntax;
                    // Visual Basic arguments give their expression through GetExpression rather
                    // than through a property.
                    expression = firstArgumentSyntax.GetExpression();
                    return expression != null;
                }
            }
            var argumentSyntax = activeNode.AncestorsAndSelf().FirstOrDefault(n => n is VBSyntax.ArgumentSyntax) as VBSyntax.ArgumentSyntax;
            expression = argumentSyntax?.GetExpression();
            argument = argumentSyntax;
            return argument != null && expression != null;
        }
        static bool IsInsideArgumentOrArgumentListVisualBasic(TextSpan selection, SyntaxNode node) {
            var argumentList = node?.GetParentOrSelf<VBSyntax.ArgumentListSyntax>();
            if(argumentList != null)
                return argumentList.Span.Start < selection.Start && argumentList.Span.End > selection.End;
            // Outside any argument list, only an enclosing simple argument counts.
            return node?.GetParentOrSelf<VBSyntax.SimpleArgumentSyntax>() != null;
        }
        static IParameterSymbol GetParameterSymbolForVisualBasicArgument(SyntaxNode syntaxNode, SemanticModel semantic) {
            var argumentSyntax = syntaxNode as VBSyntax.ArgumentSyntax;
            if(argumentSyntax == null)
                return null;
            // The parameter lookup is called on the argument itself, with the semantic model
            // passed in.
            return argumentSyntax.GetParameterForArgument(semantic);
        }
        static SyntaxNode GetParentInvocationForVisualBasic(SyntaxNode from) {
            return from.GetParent<VBSyntax.InvocationExpressionSyntax>();
        }
    };
}
