/*
 * Turns Razor page text into an HTML syntax tree, and turns the code embedded in that page into
 * Roslyn C# or Visual Basic nodes. ParseDocument, reached through ParseTree, runs the Razor parser
 * in design-time mode with a code parser chosen by language name. It then hands the block tree to
 * Converter, which walks each span symbol by symbol and builds tags, attributes, strings,
 * comments, text and embedded-code nodes through a stack of open frames. Converter keeps a cursor,
 * pending trivia and that stack as shared state, so its helpers must run in the order its main
 * loop calls them. ParseEmbeddingCode later rebuilds one embedded-code node's text, parses it
 * inside a wrapper whose extra tokens are missing, and moves the result to the code's position in
 * the page. ParseDocument and ParseEmbeddingCode catch every exception and return null.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Web.Razor;
using System.Web.Razor.Parser;
using System.Web.Razor.Parser.SyntaxTree;
using System.Web.Razor.Tokenizer.Symbols;
using DevExpress.CodeAnalysis.Html.Syntax;
using DevExpress.CodeRush.Platform;

namespace DevExpress.CodeAnalysis.Html {
    using CSharpSyntax = Microsoft.CodeAnalysis.CSharp.SyntaxFactory;
    using VisualBasicSyntax = Microsoft.CodeAnalysis.VisualBasic.SyntaxFactory;
    using CSharpSyntaxKind = Microsoft.CodeAnalysis.CSharp.SyntaxKind;
    using VisualBasicSyntaxKind = Microsoft.CodeAnalysis.VisualBasic.SyntaxKind;
    using CSharpNodes = Microsoft.CodeAnalysis.CSharp.Syntax;
    using VisualBasicNodes = Microsoft.CodeAnalysis.VisualBasic.Syntax;
    using SyntaxNode = Microsoft.CodeAnalysis.SyntaxNode;
    using ISymbol = System.Web.Razor.Tokenizer.Symbols.ISymbol;

    public static class SyntaxFactory {
        /// <summary>
        /// Shared empty trivia list given to every token that has no leading or trailing trivia,
        /// including the missing tokens the converter creates.
        /// </summary>
        public static IReadOnlyList<SyntaxTrivia> EmptyTrivia = ImmutableArray.Create<SyntaxTrivia>();
        public static IReadOnlyList<AttributeSyntax> EmptyAttributes = ImmutableArray.Create<AttributeSyntax>();

        /// <summary>
        /// Wraps one parsed C# statement in a method declaration whose return type and name are
        /// empty and whose parentheses and braces are missing tokens. The returned node is shaped
        /// like a member but adds no text beyond the embedded source. ParseStatement's last
        /// argument asks Roslyn to consume the whole text rather than stop after the first
        /// statement.
        /// </summary>
        private static SyntaxNode ParseCSharpCode(string source)
        {
            CSharpNodes.MethodDeclarationSyntax method = CSharpSyntax.MethodDeclaration(CSharpSyntax.IdentifierName(string.Empty), string.Empty);
            // The factory gives the new method real "(" and ")" tokens. Replacing them with
            // missing tokens, while keeping the empty parameter list, removes that text from the
            // node.
            CSharpNodes.ParameterListSyntax parameterList = CSharpSyntax.ParameterList(CSharpSyntax.MissingToken(CSharpSyntaxKind.OpenParenToken),
                method.ParameterList.Parameters, CSharpSyntax.MissingToken(CSharpSyntaxKind.CloseParenToken));
            method = method.WithParameterList(parameterList);

            CSharpNodes.StatementSyntax statement = CSharpSyntax.ParseStatement(source, 0, null, true);
            SyntaxList<CSharpNodes.StatementSyntax> statements = CSharpSyntax.List<CSharpNodes.StatementSyntax>().Add(statement);
            Microsoft.CodeAnalysis.SyntaxToken openBraceToken = CSharpSyntax.MissingToken(CSharpSyntaxKind.OpenBraceToken);
            Microsoft.CodeAnalysis.SyntaxToken closeBraceToken = CSharpSyntax.MissingToken(CSharpSyntaxKind.CloseBraceToken);
            // Missing braces let the block hold the statement without adding "{" or "}" to the
            // node's text.
            CSharpNodes.BlockSyntax block = CSharpSyntax.Block(openBraceToken, statements, closeBraceToken);
            method = method.WithBody(block);
            return method;
        }
        /// <summary>
        /// Puts a class header in front of the functions body so it parses as a class, then
        /// replaces the class keyword and the name with missing tokens so the node's text comes
        /// from functionsSource alone. The name's trivia is kept and the keyword's is dropped. If
        /// the first parsed member is not a class, the cast yields null and the next call throws,
        /// which ParseEmbeddingCode's catch turns into null.
        /// </summary>
        private static SyntaxNode ParseCSharpFunctions(string functionsSource)
        {
            var classDeclaration = CSharpSyntax.ParseCompilationUnit("class C" + functionsSource).Members[0] as CSharpNodes.ClassDeclarationSyntax;
            return classDeclaration.WithIdentifier(CSharpSyntax.MissingToken(classDeclaration.Identifier.LeadingTrivia, CSharpSyntaxKind.IdentifierToken, classDeclaration.Identifier.TrailingTrivia)).WithKeyword(CSharpSyntax.MissingToken(CSharpSyntaxKind.ClassKeyword));
        }
        /// <summary>
        /// The "functions" name is compared case-sensitively here. Every other directive, such as a
        /// section or helper, is parsed as a single statement.
        /// </summary>
        private static SyntaxNode ParseCSharpDirective(string directiveName, string source)
        {
            if (directiveName == "functions")
                return ParseCSharpFunctions(source);
            return ParseCSharpCode(source);
        }
        /// <summary>
        /// Handles a VB block whose text starts and ends with the four-letter keyword that
        /// ParseVisualBasicCode checks for. The inner text is placed between a synthetic "Dim a
        /// =Sub" line and a trailing "Sub", so the "End " inside source closes a multi-line lambda;
        /// e.g. "Code\r\nx = 1\r\nEnd Code" becomes "Dim a =Sub\r\n\r\nx = 1\r\nEnd Sub". The
        /// lambda's statements then move into a Sub block whose keywords carry the original texts.
        /// Null comes back if the text does not parse as a local declaration holding such a lambda.
        /// </summary>
        private static SyntaxNode ParseVisualBasicCodeBlock(string source)
        {
            string sub = "Dim a =Sub\r\n" + source.Substring(4, source.Length - 8) + "Sub";
            // Keeps the original spelling and casing of the opening and closing keywords, since
            // the caller matched them without regard to case.
            string codeKeywordText = source.Substring(0, 4);
            string endCodeKeywordText = source.Substring(source.Length - 4, 4);
            var localDecl = VisualBasicSyntax.ParseExecutableStatement(sub) as VisualBasicNodes.LocalDeclarationStatementSyntax;
            if (localDecl == null)
                return null;
            // Declarators[0] is the synthetic local, and its initializer is the lambda built from
            // the wrapper text.
            var lambda = localDecl.Declarators[0].Initializer.Value as VisualBasicNodes.MultiLineLambdaExpressionSyntax;
            if (lambda == null)
                return null;
            var statements = lambda.Statements;
            // The header's first trailing trivia is the line break the wrapper added right after
            // "Sub". Removing it leaves only trivia that came from source.
            SyntaxTriviaList trivia = lambda.SubOrFunctionHeader.GetTrailingTrivia();
            if (trivia.Count > 0)
                trivia = trivia.RemoveAt(0);
            Microsoft.CodeAnalysis.SyntaxToken endKeywordToken = lambda.EndSubOrFunctionStatement.EndKeyword;
            Microsoft.CodeAnalysis.SyntaxToken endSubOrFunctionKeyWord = lambda.EndSubOrFunctionStatement.BlockKeyword;
            // The Sub keyword token takes the original opening keyword text, so the rebuilt header
            // shows that text instead of "Sub".
            var subStatement = VisualBasicSyntax.SubStatement(string.Empty).WithSubOrFunctionKeyword(VisualBasicSyntax.Token(VisualBasicSyntax.TriviaList(), VisualBasicSyntaxKind.SubKeyword, trivia, codeKeywordText));
            var empty = VisualBasicSyntax.TriviaList();
            // The lambda's "End" token is kept, and its closing "Sub" is swapped for a token that
            // has the original closing keyword text and the same trivia.
            var endSub = VisualBasicSyntax.EndSubStatement(endKeywordToken, VisualBasicSyntax.Token(empty, VisualBasicSyntaxKind.SubKeyword, empty, endCodeKeywordText).WithTriviaFrom(endSubOrFunctionKeyWord));
            return VisualBasicSyntax.SubBlock(subStatement, statements, endSub);
        }
        /// <summary>
        /// Code blocks go to ParseVisualBasicCodeBlock. Anything else is parsed as one executable
        /// statement and wrapped in a Sub block whose header and end tokens have empty text, so the
        /// node's text is the statement alone; a null statement gives null.
        /// </summary>
        private static SyntaxNode ParseVisualBasicCode(string source)
        {
            if (source.StartsWith("Code", StringComparison.OrdinalIgnoreCase) && source.EndsWith("Code", StringComparison.OrdinalIgnoreCase))
                return ParseVisualBasicCodeBlock(source);

            var statement = VisualBasicSyntax.ParseExecutableStatement(source);
            if (statement == null)
                return null;
            SyntaxList<VisualBasicNodes.StatementSyntax> statements = VisualBasicSyntax.List<VisualBasicNodes.StatementSyntax>().Add(statement);
            var subStatement = VisualBasicSyntax.SubStatement(string.Empty).WithSubOrFunctionKeyword(VisualBasicSyntax.Token(VisualBasicSyntaxKind.SubKeyword, string.Empty));
            var empty = VisualBasicSyntax.TriviaList();
            var endSub = VisualBasicSyntax.EndSubStatement(VisualBasicSyntax.Token(empty, VisualBasicSyntaxKind.EndKeyword, empty, string.Empty), VisualBasicSyntax.Token(empty, VisualBasicSyntaxKind.SubKeyword, empty, string.Empty));
            return VisualBasicSyntax.SubBlock(subStatement, statements, endSub);
        }
        /// <summary>
        /// The null-conditional call sends a null directive name to the default case. Lowercasing
        /// makes any casing of "functions" pick the class path, unlike the case-sensitive C# check.
        /// </summary>
        private static SyntaxNode ParseVisualBasicDirective(string directiveName, string source)
        {
            switch (directiveName?.ToLowerInvariant())
            {
                case "functions":
                    return ParseVisualBasicFunctions(source);
                default:
                    return ParseVisualBasicCode(source);
            }
        }
        /// <summary>
        /// Accepts only text ending in "functions" in any casing, the closing word of the VB
        /// functions block; any other text returns null. That tail is replaced by "Class" and
        /// "Class" is put in front, so the body parses as a class block. The class keywords are
        /// then swapped back: the closing one for a token with the original tail text and trivia,
        /// the opening one for an empty token.
        /// </summary>
        private static SyntaxNode ParseVisualBasicFunctions(string functionsSource)
        {
            if (!functionsSource.EndsWith("functions", StringComparison.OrdinalIgnoreCase))
                return null;
            // Keeps the tail with its original casing for the rebuilt closing keyword.
            string endClassKeywordSource = functionsSource.Substring(functionsSource.Length - "functions".Length, "functions".Length);
            // E.g. "\r\nSub A()\r\nEnd Sub\r\nEnd Functions" is parsed as "Class\r\nSub A()\r\nEnd
            // Sub\r\nEnd Class".
            var classDeclaration = VisualBasicSyntax.ParseCompilationUnit("Class" + functionsSource.Substring(0, functionsSource.Length - "functions".Length) + "Class").Members[0] as VisualBasicNodes.ClassBlockSyntax;
            var emptyTrivia = VisualBasicSyntax.TriviaList();
            return classDeclaration.WithEndClassStatement(classDeclaration.EndClassStatement.WithBlockKeyword(VisualBasicSyntax.Token(emptyTrivia, VisualBasicSyntaxKind.ClassKeyword, emptyTrivia,
                endClassKeywordSource).WithTriviaFrom(classDeclaration.EndClassStatement.BlockKeyword))).WithClassStatement(classDeclaration.ClassStatement.WithClassKeyword(VisualBasicSyntax.Token(emptyTrivia, VisualBasicSyntaxKind.ClassKeyword, emptyTrivia, string.Empty)));
        }
        /// <summary>
        /// Builds one HtmlDocumentSyntax from a Razor block tree in a single pass. Each open
        /// construct is a frame on elementStack that collects tokens and nodes until CloseContext
        /// turns it into a node and appends it to the frame below. A start-tag frame is replaced by
        /// an element frame once its "&gt;" is read, and that element frame later takes the
        /// matching end tag. Nested markup inside code blocks gets its own Converter.
        /// </summary>
        class Converter
        {
            /// <summary>
            /// Kind of a frame. CreateNode maps each value to the node built when the frame closes.
            /// </summary>
            enum State
            {
                Document,
                StartTagOrEmptyElement,
                Attribute,
                AttributeValue,
                String,
                Element
            }
            enum QuoteType
            {
                None,
                Single,
                Double
            }
            /// <summary>
            /// One frame: its kind and, in reading order, the tokens and child nodes gathered while
            /// it was on top of the stack.
            /// </summary>
            class ConvertInfo
            {
                public State State;
                public ConvertInfo(State state)
                {
                    State = state;
                    Elements = new List<SyntaxNodeOrToken>();
                }

                public List<SyntaxNodeOrToken> Elements { get; }
            }
            /// <summary>
            /// Open frames. The top frame receives every token and node produced by AddToken,
            /// AddNode or CloseContext, and the bottom frame is the Document frame opened by
            /// ConvertToHierarchy.
            /// </summary>
            Stack<ConvertInfo> elementStack;
            /// <summary>
            /// Pending whitespace, newlines and unmatched symbols. The next ReadToken asked for
            /// leading trivia takes and clears them; in Document or Element frames, AddTextIfNeeded
            /// first turns them into a TextSyntax.
            /// </summary>
            List<SyntaxTrivia> triviaList;
            /// <summary>
            /// Symbols of the span being walked, replaced for every span.
            /// </summary>
            IReadOnlyList<ISymbol> symbols;
            /// <summary>
            /// Cursor into symbols, reset to zero for each span. The Read, Skip and Is helpers
            /// advance it.
            /// </summary>
            int index;
            /// <summary>
            /// Absolute start of the current span. It is added to each symbol's Start.AbsoluteIndex
            /// to give the position stored in tokens and trivia.
            /// </summary>
            int spanOffset;
            /// <summary>
            /// Kind of the top frame. OpenContext sets it, and the main loop reloads it from the
            /// top frame at each step.
            /// </summary>
            State state;
            public Converter()
            {
                elementStack = new Stack<ConvertInfo>();
                triviaList = new List<SyntaxTrivia>();
            }

            /// <summary>
            /// Compares the symbol at index with sequence[0] without skipping, then matches the
            /// rest of sequence against later symbols, skipping non-HTML symbols and, when asked,
            /// whitespace and newlines. It looks only inside the current span, so it returns false
            /// if the span ends first. E.g. with skipWhitespace, the symbols "&lt;", " " and "div"
            /// match OpenAngle then Text.
            /// </summary>
            bool SymbolSequenceMatches(IReadOnlyList<ISymbol> symbols, bool skipWhitespace, bool skipNewLine, int index, params HtmlSymbolType[] sequence)
            {
                if (index >= symbols.Count || ((HtmlSymbol)symbols[index]).Type != sequence[0])
                    return false;
                if (sequence.Length == 1)
                    return true;
                int sequenceIndex = 1;
                for (int i = index + 1; i < symbols.Count; i++)
                {
                    HtmlSymbol symbol = symbols[i] as HtmlSymbol;
                    if (symbol == null)
                        continue;
                    HtmlSymbolType type = symbol.Type;
                    if (skipWhitespace && type == HtmlSymbolType.WhiteSpace)
                        continue;
                    if (skipNewLine && type == HtmlSymbolType.NewLine)
                        continue;
                    if (type != sequence[sequenceIndex])
                        return false;
                    sequenceIndex++;
                    if (sequenceIndex == sequence.Length)
                        return true;
                }
                return false;
            }
            /// <summary>
            /// Works like the overload above, but each step is a predicate, so callers can test
            /// content as well as type. The first symbol is read without a range check; each call
            /// here comes from the main loop while index is still inside symbols.
            /// </summary>
            bool SymbolSequenceMatches(IReadOnlyList<ISymbol> symbols, bool skipWhitespace, bool skipNewLine, int index, params Func<HtmlSymbol, bool>[] sequence)
            {
                HtmlSymbol startSymbol = symbols[index] as HtmlSymbol;
                if (!sequence[0](startSymbol))
                    return false;
                if (sequence.Length == 1)
                    return true;
                int sequenceIndex = 1;
                for (int i = index + 1; i < symbols.Count; i++)
                {
                    HtmlSymbol symbol = symbols[i] as HtmlSymbol;
                    if (symbol == null)
                        continue;
                    HtmlSymbolType type = symbol.Type;
                    if (skipWhitespace && type == HtmlSymbolType.WhiteSpace)
                        continue;
                    if (skipNewLine && type == HtmlSymbolType.NewLine)
                        continue;
                    if (!sequence[sequenceIndex](symbol))
                        return false;
                    sequenceIndex++;
                    if (sequenceIndex == sequence.Length)
                        return true;
                }
                return false;
            }
            /// <summary>
            /// Inside a start tag, any Text symbol at the cursor is taken as an attribute name. The
            /// name gets the pending trivia as leading trivia and no trailing trivia, which leaves
            /// whitespace before "=" for the caller's SkipWhiteSpaces. Callers pass the index field
            /// by reference, and ReadToken advances that same field.
            /// </summary>
            bool IsAttributeStart(IReadOnlyList<ISymbol> symbols, out SyntaxToken nameToken, ref int index)
            {
                nameToken = new SyntaxToken();
                if (!SymbolSequenceMatches(symbols, false, false, index, HtmlSymbolType.Text))
                    return false;
                nameToken = ReadToken(true, false, SyntaxKind.IdentifierToken);
                return true;
            }
            /// <summary>
            /// Matches "/" followed at once by "&gt;" and merges them into one
            /// SlashGreaterThanToken that starts at the slash and keeps the slash's leading trivia.
            /// </summary>
            bool IsEmptyTagClose(IReadOnlyList<ISymbol> symbols, out SyntaxToken syntaxToken, ref int index)
            {
                syntaxToken = new SyntaxToken();
                if (!SymbolSequenceMatches(symbols, false, false, index, HtmlSymbolType.Solidus, HtmlSymbolType.CloseAngle))
                    return false;
                var slash = ReadToken(true, true);
                var angle = ReadToken(true, false);
                syntaxToken = new SyntaxToken(slash.Text + angle.Text, SyntaxKind.SlashGreaterThanToken, slash.SpanStart, slash.LeadingTrivia, angle.TrailingTrivia);
                return true;
            }
            /// <summary>
            /// Matches "&lt;" followed, past any whitespace or newlines, by a Text symbol whose
            /// first character is a letter, so "&lt;div" and "&lt; div" open a tag while "&lt;/" or
            /// "&lt;1" do not. AddTextIfNeeded first turns pending text into its own node, so that
            /// text is not taken as leading trivia of "&lt;". Both tokens read trailing trivia: the
            /// gap after "&lt;" goes to "&lt;", and the gap before the first attribute goes to the
            /// name.
            /// </summary>
            bool IsStartTagOrEmptyElement(IReadOnlyList<ISymbol> symbols, out SyntaxToken startTagToken, out SyntaxToken nameToken, ref int index)
            {
                startTagToken = new SyntaxToken();
                nameToken = new SyntaxToken();
                if (symbols == null)
                    return false;
                bool result = SymbolSequenceMatches(symbols, true, true, index,
                    s => s.Type == HtmlSymbolType.OpenAngle,
                    s => s.Type == HtmlSymbolType.Text && char.IsLetter(s.Content[0]));
                if (!result)
                    return false;
                AddTextIfNeeded();
                startTagToken = ReadToken(true, true, SyntaxKind.LessThanToken); // <
                nameToken = ReadToken(true, true, SyntaxKind.IdentifierToken); // <IDENTIFIER>
                return result;
            }
            bool IsTriviaSymbol(HtmlSymbol symbol)
            {
                return symbol.Type == HtmlSymbolType.WhiteSpace || symbol.Type == HtmlSymbolType.NewLine;

            }
            /// <summary>
            /// Consumes the one symbol at the cursor as a token of the given kind. Leading trivia,
            /// when asked for, is the whole pending list, which is then cleared. Trailing trivia,
            /// when asked for, is every following whitespace or newline symbol, consumed by
            /// ReadTrivia.
            /// </summary>
            SyntaxToken ReadToken(bool readLeadingTrivia, bool readTrailingTrivia, SyntaxKind kind = SyntaxKind.Unknown)
            {
                IReadOnlyList<SyntaxTrivia> leadingTrivia = EmptyTrivia;
                if (readLeadingTrivia)
                {
                    leadingTrivia = triviaList.ToImmutableArray();
                    triviaList.Clear();
                }
                IReadOnlyList<SyntaxTrivia> trailingTrivia = EmptyTrivia;
                ISymbol symbol = symbols[index++];
                if (readTrailingTrivia)
                {
                    trailingTrivia = ReadTrivia(symbols, ref index);
                }
                return new SyntaxToken(symbol.Content, kind, symbol.Start.AbsoluteIndex + spanOffset, leadingTrivia, trailingTrivia);
            }
            /// <summary>
            /// Joins symbolCount consecutive symbols into one token placed at the first of them;
            /// e.g. HtmlComment passes 3 to read "&lt;", "!" and "--" as a single "&lt;!--" token.
            /// Trivia works as in the overload above.
            /// </summary>
            SyntaxToken ReadToken(bool readLeadingTrivia, bool readTrailingTrivia, SyntaxKind kind, int symbolCount = 1)
            {
                IReadOnlyList<SyntaxTrivia> leadingTrivia = EmptyTrivia;
                if (readLeadingTrivia)
                {
                    leadingTrivia = triviaList.ToImmutableArray();
                    triviaList.Clear();
                }
                IReadOnlyList<SyntaxTrivia> trailingTrivia = EmptyTrivia;

                var builder = new StringBuilder(symbolCount);
                int absoluteIndex = symbols[index].Start.AbsoluteIndex + spanOffset;
                for (int i = 0; i < symbolCount; i++)
                {
                    builder.Append(symbols[index++].Content);
                }
                if (readTrailingTrivia)
                {
                    trailingTrivia = ReadTrivia(symbols, ref index);
                }
                return new SyntaxToken(builder.ToString(), kind, absoluteIndex, leadingTrivia, trailingTrivia);
            }
            /// <summary>
            /// Consumes whitespace and newline symbols from the cursor and returns them as trivia.
            /// It stops at the first other HTML symbol or at the end of the span, and steps over
            /// non-HTML symbols without making trivia. Unlike SkipWhiteSpaces, it hands the result
            /// to the caller instead of triviaList.
            /// </summary>
            IReadOnlyList<SyntaxTrivia> ReadTrivia(IReadOnlyList<ISymbol> symbols, ref int index)
            {
                List<SyntaxTrivia> definitelyTrivia = new List<SyntaxTrivia>();
                while (index < symbols.Count)
                {
                    HtmlSymbol htmlSymbol = symbols[index] as HtmlSymbol;
                    if (htmlSymbol != null)
                    {
                        if (!IsTriviaSymbol(htmlSymbol))
                            break;
                        SyntaxKind triviaKind = GetTriviaKind(htmlSymbol);
                        SyntaxTrivia trivia = new SyntaxTrivia(htmlSymbol.Start.AbsoluteIndex + spanOffset, htmlSymbol.Content, triviaKind);
                        definitelyTrivia.Add(trivia);
                    }
                    index++;
                }
                return definitelyTrivia.ToImmutableArray();
            }
            /// <summary>
            /// Matches "&lt;" followed at once by "/" and merges them into one LessThanSlashToken
            /// after flushing pending text into a node. Neither part reads trailing trivia, so
            /// whitespace before the tag name stays for the caller to skip.
            /// </summary>
            bool IsBlockEnd(IReadOnlyList<ISymbol> symbols, out SyntaxToken lessThanSlashToken)
            {
                lessThanSlashToken = new SyntaxToken();
                if (symbols == null)
                    return false;
                bool result = SymbolSequenceMatches(symbols, false, false, index,
                    s => s.Type == HtmlSymbolType.OpenAngle,
                    s => s.Type == HtmlSymbolType.Solidus);
                if (!result)
                    return false;
                AddTextIfNeeded();
                var lessThan = ReadToken(true, false);
                var slash = ReadToken(true, false);
                lessThanSlashToken = new SyntaxToken(lessThan.Text + slash.Text, SyntaxKind.LessThanSlashToken, lessThan.Span.Start, lessThan.LeadingTrivia, slash.TrailingTrivia);
                return result;
            }

            /// <summary>
            /// Reads the text of a quoted attribute value. Each symbol up to the first quote of the
            /// same kind, or the end of the span, becomes a Text token with no trivia, so spaces
            /// inside the value stay tokens. The cursor is left on the closing quote for the String
            /// branch, and an empty value yields one zero-length token at spanStart.
            /// </summary>
            private IReadOnlyList<SyntaxToken> ReadStringTokens(QuoteType quoteType, int spanStart)
            {
                var htmlQuoteType = GetHtmlQuoteType(quoteType);
                var resultList = ImmutableArray.CreateBuilder<SyntaxToken>();
                // When the span's last symbol is a quote of this kind, the scan bound stops before
                // it; otherwise the scan may run to the last symbol. Either way, the break on a
                // matching quote ends the scan at the first such quote.
                int end = symbols.Count - 1;
                if (((HtmlSymbol)symbols[symbols.Count - 1]).Type != htmlQuoteType)
                    end++;
                for (int i = index; i < end; i++)
                {
                    ISymbol symbol = symbols[i];
                    if (((HtmlSymbol)symbol).Type == htmlQuoteType)
                        break;
                    resultList.Add(new SyntaxToken(symbol.Content, SyntaxKind.Text, symbol.Start.AbsoluteIndex + spanOffset, EmptyTrivia, EmptyTrivia));
                    index++;
                }
                if (resultList.Count == 0)
                    resultList.Add(new SyntaxToken(string.Empty, SyntaxKind.Text, spanStart, EmptyTrivia, EmptyTrivia));
                return resultList.ToImmutable();
            }
            /// <summary>
            /// Whitespace and newlines map to their trivia kinds. Any other symbol, such as stray
            /// text the main loop keeps as pending trivia, becomes UnknownTrivia.
            /// </summary>
            SyntaxKind GetTriviaKind(HtmlSymbol symbol)
            {
                switch (symbol.Type)
                {
                    case HtmlSymbolType.WhiteSpace:
                        return SyntaxKind.WhitespaceTrivia;
                    case HtmlSymbolType.NewLine:
                        return SyntaxKind.NewLineTrivia;
                    default:
                        return SyntaxKind.UnknownTrivia;
                }
            }
            /// <summary>
            /// Keeps only the nodes of the Document frame and puts any pending trivia on the
            /// end-of-file token. That token starts at the end of the last trivia, else at the end
            /// of the last node, else at 0, so an empty page gives a zero-length token at 0. When
            /// ConvertToHierarchy closes the Document frame, AddTextIfNeeded has just emptied
            /// triviaList, so the end of the last node is used.
            /// </summary>
            HtmlDocumentSyntax CreateDocument(List<SyntaxNodeOrToken> elements)
            {
                int count = elements.Count;
                ImmutableArray<HtmlSyntaxNode>.Builder nodesBuilder = ImmutableArray.CreateBuilder<HtmlSyntaxNode>(count);
                for (int i = 0; i < count; i++)
                {
                    SyntaxNodeOrToken element = elements[i];
                    if (element.IsNode)
                        nodesBuilder.Add(element.Node);
                }
                IReadOnlyList<SyntaxTrivia> resultTriviaList = triviaList.ToImmutableArray();
                int endOfFileTokenSpanStart = 0;
                if (resultTriviaList.Count > 0)
                    endOfFileTokenSpanStart = resultTriviaList[resultTriviaList.Count - 1].Span.End;
                else if (nodesBuilder.Count > 0)
                    endOfFileTokenSpanStart = nodesBuilder[nodesBuilder.Count - 1].Span.End;
                return new HtmlDocumentSyntax(nodesBuilder.ToImmutable(), new SyntaxToken(string.Empty, SyntaxKind.EndOfFileToken, endOfFileTokenSpanStart, resultTriviaList, EmptyTrivia));
            }
            /// <summary>
            /// The frame holds the name, then "=" if one was read, then the value node. A bare name
            /// such as disabled gets a missing "=" at the end of the name and a TextSyntax holding
            /// one missing token after it.
            /// </summary>
            AttributeSyntax CreateAttribute(List<SyntaxNodeOrToken> elements)
            {
                SyntaxToken attributeNameToken = elements[0].Token;
                SyntaxToken equalsToken = elements.Count > 1 ? elements[1].Token : MissingToken(SyntaxKind.EqualsToken, attributeNameToken.FullSpan.End);
                HtmlSyntaxNode value = elements.Count > 2 ? elements[2].Node : new TextSyntax(ImmutableArray.Create(MissingToken(SyntaxKind.Text, equalsToken.FullSpan.End)));
                return new AttributeSyntax(attributeNameToken, equalsToken, value);
            }
            /// <summary>
            /// The frame holds "&lt;", the name, attribute nodes and possibly a final "/&gt;" or
            /// "&gt;". A final "/&gt;" yields an EmptyElementSyntax, and a final "&gt;" yields a
            /// StartTagSyntax that ends with it. Any other ending, as when the frame is closed
            /// early by an end tag or at the end of the page, gets a missing SlashGreaterThanToken
            /// and so also becomes an EmptyElementSyntax.
            /// </summary>
            HtmlSyntaxNode CreateEmptyElementOrStartTag(List<SyntaxNodeOrToken> elements)
            {
                SyntaxToken openAngleToken = elements[0].Token;
                SyntaxToken identifierToken = elements[1].Token;

                SyntaxNodeOrToken slashOrCloseAngleToken = elements[elements.Count - 1];
                SyntaxToken slashGreaterThanToken = new SyntaxToken();

                bool endWithCloseAngle = slashOrCloseAngleToken.Kind == SyntaxKind.CloseAngleToken;
                bool endWithSlashGreaterThan = slashOrCloseAngleToken.Kind == SyntaxKind.SlashGreaterThanToken;
                if (endWithCloseAngle || endWithSlashGreaterThan)
                    slashGreaterThanToken = slashOrCloseAngleToken.Token;
                else
                    slashGreaterThanToken = MissingToken(SyntaxKind.SlashGreaterThanToken, slashOrCloseAngleToken.FullSpan.End);

                // Attributes are collected from the third item up to the first token. Nodes of
                // other types in that range are left out.
                ImmutableArray<AttributeSyntax>.Builder attributesBuilder = ImmutableArray.CreateBuilder<AttributeSyntax>();
                for (int i = 2; i < elements.Count; i++)
                {
                    var element = elements[i];
                    if (!element.IsNode)
                        break;
                    var attribute = element.Node as AttributeSyntax;
                    if (attribute != null)
                        attributesBuilder.Add(attribute);
                }
                if (slashGreaterThanToken.Kind == SyntaxKind.SlashGreaterThanToken)
                    return new EmptyElementSyntax(openAngleToken, identifierToken, attributesBuilder.ToImmutable(), slashGreaterThanToken);
                return new StartTagSyntax(openAngleToken, identifierToken, attributesBuilder.ToImmutable(), slashGreaterThanToken);
            }
            SyntaxTrivia GetTrivia(HtmlSymbol symbol)
            {
                SyntaxKind kind = GetTriviaKind(symbol);
                return new SyntaxTrivia(symbol.Start.AbsoluteIndex + spanOffset, symbol.Content, kind);
            }
            /// <summary>
            /// Moves whitespace and newline symbols at the cursor into triviaList, so the next
            /// token read with leading trivia carries them. Non-HTML symbols are stepped over.
            /// </summary>
            void SkipWhiteSpaces(IReadOnlyList<ISymbol> symbols)
            {
                while (index < symbols.Count)
                {
                    HtmlSymbol htmlSymbol = symbols[index] as HtmlSymbol;
                    if (htmlSymbol != null)
                    {
                        HtmlSymbolType symbolType = htmlSymbol.Type;
                        if (symbolType != HtmlSymbolType.WhiteSpace && symbolType != HtmlSymbolType.NewLine)
                            break;
                        SyntaxTrivia trivia = GetTrivia(htmlSymbol);
                        triviaList.Add(trivia);
                    }
                    index++;
                }
            }
            /// <summary>
            /// True only when the cursor is inside the span and the symbol there has the given
            /// type.
            /// </summary>
            bool Expect(HtmlSymbolType type)
            {
                if (index >= symbols.Count)
                    return false;
                var symbol = symbols[index] as HtmlSymbol;
                return symbol.Type == type;
            }
            /// <summary>
            /// Makes the same check at index plus lookAheadIndex; e.g. a look-ahead of 1 tests the
            /// symbol after the cursor.
            /// </summary>
            bool Expect(HtmlSymbolType type, int lookAheadIndex)
            {
                int symbolIndex = index + lookAheadIndex;
                if (symbolIndex >= symbols.Count)
                    return false;
                var symbol = symbols[symbolIndex] as HtmlSymbol;
                return symbol.Type == type;
            }
            /// <summary>
            /// Any token other than a single quote counts as a double quote.
            /// </summary>
            QuoteType GetQuoteType(SyntaxToken token)
            {
                if (token.Kind == SyntaxKind.SingleQuoteToken)
                    return QuoteType.Single;
                return QuoteType.Double;
            }
            HtmlSymbolType GetHtmlQuoteType(QuoteType type)
            {
                if (type == QuoteType.Single)
                    return HtmlSymbolType.SingleQuote;
                return HtmlSymbolType.DoubleQuote;
            }

            /// <summary>
            /// Appends to the top frame only, so a frame must be open.
            /// </summary>
            void AddToken(SyntaxToken syntaxToken)
            {
                elementStack.Peek().Elements.Add(new SyntaxNodeOrToken(syntaxToken));
            }
            void AddNode(HtmlSyntaxNode syntaxNode)
            {
                elementStack.Peek().Elements.Add(new SyntaxNodeOrToken(syntaxNode));
            }
            /// <summary>
            /// Sets state at once, so code after the push in the same step sees the new frame kind.
            /// </summary>
            void OpenContext(State state)
            {
                this.state = state;
                var info = new ConvertInfo(state);
                elementStack.Push(info);
            }
            /// <summary>
            /// Reads an HTML comment whose "&lt;!--" starts at the cursor, after flushing pending
            /// text into a node. Each symbol before a "--" followed by "&gt;" becomes a Text token,
            /// and those two symbols become one "--&gt;" token. The search stays in the current
            /// span; if the span ends first, a missing "--&gt;" is placed at the end of the last
            /// content token, or at the end of "&lt;!--" when there is none.
            /// </summary>
            void HtmlComment()
            {
                AddTextIfNeeded();
                SyntaxToken startComment = ReadToken(true, false, SyntaxKind.LessThanExclamationMinusMinusToken, 3);
                SyntaxToken? endComment = null;
                List<SyntaxToken> content = new List<SyntaxToken>();
                int symbolCount = symbols.Count;
                while (index < symbolCount)
                {
                    if (Expect(HtmlSymbolType.DoubleHyphen) && Expect(HtmlSymbolType.CloseAngle, 1))
                    {
                        endComment = ReadToken(false, false, SyntaxKind.MinusMinusGreaterThanToken, 2);
                        break;
                    }
                    content.Add(ReadToken(false, false, SyntaxKind.Text));
                }
                if (endComment == null)
                {
                    int contentCount = content.Count;
                    int spanEnd = contentCount > 0 ? content[contentCount - 1].Span.End : startComment.Span.End;
                    endComment = MissingToken(SyntaxKind.MinusMinusGreaterThanToken, spanEnd);
                }
                CommentSyntax commentSyntax = new CommentSyntax(startComment, content, endComment.Value);
                AddNode(commentSyntax);
            }
            /// <summary>
            /// Converts a statement or expression block. The first flattened span must be a
            /// single-symbol transition; otherwise null comes back and the block is dropped. The
            /// symbols of every later span from Flatten, nested markup included, become TextToken
            /// tokens placed by their span start, and each direct child markup block is also
            /// converted separately into nodes stored alongside.
            /// </summary>
            HtmlSyntaxNode ConvertRazorStatement(Block block)
            {
                var spans = block.Flatten();
                bool first = true;
                SyntaxToken transitionToken = new SyntaxToken();

                var tokenBuilder = ImmutableArray.CreateBuilder<SyntaxToken>();
                foreach (Span span in spans)
                {
                    int offset = span.Start.AbsoluteIndex;
                    if (first)
                    {
                        first = false;
                        if (span.Kind != SpanKind.Transition)
                            return null;
                        var symbols = span.Symbols.ToArray();
                        if (symbols.Length != 1)
                            return null;
                        var transition = symbols[0];
                        transitionToken = new SyntaxToken(transition.Content, SyntaxKind.TransitionToken, transition.Start.AbsoluteIndex + offset);
                        continue;
                    }
                    foreach (var symbol in span.Symbols)
                    {
                        var token = new SyntaxToken(symbol.Content, SyntaxKind.TextToken, symbol.Start.AbsoluteIndex + offset);
                        tokenBuilder.Add(token);
                    }
                }
                // Only direct children are searched, so markup nested deeper inside a child code
                // block is not converted here.
                var markupBlocks = block.Children.Where((ch) => ch.IsBlock).Cast<Block>().Where((b) => b.Type == BlockType.Markup).ToList();
                var nodes = ConvertNestedMarkup(markupBlocks);
                return new RazorCodeSyntax(transitionToken, tokenBuilder, nodes);
            }
            /// <summary>
            /// Each markup block gets a fresh Converter, since a Converter's frames, cursor and
            /// pending trivia belong to one walk. Only the top-level nodes of each result are kept,
            /// not its end-of-file token.
            /// </summary>
            IReadOnlyList<HtmlSyntaxNode> ConvertNestedMarkup(List<Block> markupBlocks)
            {
                ImmutableArray<HtmlSyntaxNode>.Builder nodesBuilder = ImmutableArray.CreateBuilder<HtmlSyntaxNode>();
                for (int i = 0; i < markupBlocks.Count; i++)
                {
                    Converter converter = new Converter();
                    HtmlDocumentSyntax document = converter.ConvertToHierarchy(markupBlocks[i]);
                    nodesBuilder.AddRange(document.Content);
                }
                return nodesBuilder.ToImmutable();
            }
            /// <summary>
            /// Expects the first two flattened spans to open the comment, then content, then two
            /// closing spans when the comment is closed. The two one-symbol opening spans are
            /// joined into one TransitionStarToken. Exactly three spans means there is no closing
            /// pair, so the third span's content is kept and a missing close token is placed after
            /// it. Five or more spans take the last two as the close token and spans 2 through
            /// count-3 as content; e.g. six spans give content from spans 2 and 3.
            /// </summary>
            HtmlSyntaxNode ConvertRazorComment(Block block)
            {
                var spans = block.Flatten().ToArray();
                int count = spans.Length;
                if (count < 3)
                    return null;
                var open1Symbols = spans[0].Symbols.ToArray();
                var open2Symbols = spans[1].Symbols.ToArray();
                if (open1Symbols.Length != 1 || open2Symbols.Length != 1)
                    return null;
                string open1Text = open1Symbols[0].Content;
                string open2Text = open2Symbols[0].Content;
                string open12Text = open1Text + open2Text;
                SyntaxToken longTransition = new SyntaxToken(open12Text, SyntaxKind.TransitionStarToken, spans[0].Start.AbsoluteIndex);
                if (count == 3)
                {
                    SyntaxToken last = longTransition;
                    int offset = spans[2].Start.AbsoluteIndex;
                    List<SyntaxToken> contentTokens = new List<SyntaxToken>();
                    foreach (var symbol in spans[2].Symbols)
                    {
                        string content = symbol.Content;
                        SyntaxKind kind = SyntaxKind.Text;
                        int symbolStart = symbol.Start.AbsoluteIndex + offset;
                        SyntaxToken contentToken = new SyntaxToken(content, kind, symbolStart);
                        contentTokens.Add(contentToken);
                        last = contentToken;
                    }
                    SyntaxToken star2Token = MissingToken(SyntaxKind.StarTransitionToken, last.Span.End);
                    RazorCommentSyntax razorSyntax = new RazorCommentSyntax(longTransition, contentTokens, star2Token);
                    return razorSyntax;
                }
                // Four spans, or closing spans that do not hold one symbol each, give null.
                if (count < 5)
                    return null;
                var close2Symbols = spans[count - 2].Symbols.ToArray();
                var close1Symbols = spans[count - 1].Symbols.ToArray();
                if (close1Symbols.Length != 1 || close2Symbols.Length != 1)
                    return null;
                string close12Text = close2Symbols[0].Content + close1Symbols[0].Content;
                SyntaxToken star2Token2 = new SyntaxToken(close12Text, SyntaxKind.StarTransitionToken, spans[count - 2].Start.AbsoluteIndex);
                var contentTokens2 = new List<SyntaxToken>();
                for (int i = 2; i < count - 2; i++)
                {
                    var startSpan = spans[i];
                    int offset = startSpan.Start.AbsoluteIndex;
                    foreach (var symbol in startSpan.Symbols)
                    {
                        string content = symbol.Content;
                        SyntaxKind kind = SyntaxKind.Text;
                        int symbolStart = symbol.Start.AbsoluteIndex + offset;
                        SyntaxToken contentToken = new SyntaxToken(content, kind, symbolStart);
                        contentTokens2.Add(contentToken);
                    }
                }
                return new RazorCommentSyntax(longTransition, contentTokens2, star2Token2);
            }
            /// <summary>
            /// Converts a directive, functions, helper or section block. The first span must be a
            /// single-symbol transition. The next symbol, in whichever span it falls, becomes the
            /// directive name token, and all later symbols become TextToken tokens.
            /// </summary>
            HtmlSyntaxNode ConvertDirective(Block block)
            {
                var spans = block.Flatten().ToArray();
                SyntaxToken transitionToken = new SyntaxToken();
                SyntaxToken directiveToken = new SyntaxToken();
                bool first = true;
                bool second = true;
                var directiveBuilder = ImmutableArray.CreateBuilder<SyntaxToken>();
                foreach (Span span in spans)
                {
                    int offset = span.Start.AbsoluteIndex;
                    if (first)
                    {
                        first = false;
                        if (span.Kind != SpanKind.Transition)
                            return null;
                        var symbols = span.Symbols.ToArray();
                        if (symbols.Length != 1)
                            return null;
                        var transition = symbols[0];
                        transitionToken = new SyntaxToken(transition.Content, SyntaxKind.TransitionToken, transition.Start.AbsoluteIndex + offset);
                        continue;
                    }
                    foreach (var symbol in span.Symbols)
                    {
                        if (second)
                        {
                            second = false;
                            directiveToken = new SyntaxToken(symbol.Content, SyntaxKind.IdentifierToken, symbol.Start.AbsoluteIndex + offset);
                        }
                        else
                        {
                            var token = new SyntaxToken(symbol.Content, SyntaxKind.TextToken, symbol.Start.AbsoluteIndex + offset);
                            directiveBuilder.Add(token);
                        }
                    }
                }
                // first still true means there were no spans; second still true means no symbol
                // followed the transition. Either case gives null.
                if (first || second)
                    return null;
                return new RazorDirectiveSyntax(transitionToken, directiveToken, directiveBuilder);
            }
            /// <summary>
            /// Statement and expression blocks, comments and directive-like blocks each have a
            /// converter. Any other block type yields null, which callers skip.
            /// </summary>
            HtmlSyntaxNode ConvertEmbeddedCode(Block block)
            {
                switch (block.Type)
                {
                    case BlockType.Statement:
                    case BlockType.Expression:
                        return ConvertRazorStatement(block);
                    case BlockType.Comment:
                        return ConvertRazorComment(block);
                    case BlockType.Directive:
                    case BlockType.Functions:
                    case BlockType.Helper:
                    case BlockType.Section:
                        return ConvertDirective(block);
                    default:
                        return null;
                }
            }
            IReadOnlyList<SyntaxToken> ReadUnquotedAttributeValue(int spanStart)
            {
                var tokenBuilder = ImmutableArray.CreateBuilder<SyntaxToken>();
                int symbolCount = symbols.Count;
                // An unquoted value runs until whitespace, a newline or the tag's ">", or the end of
                // the span. An empty value gets one zero-length token.
                for (int i = index; i < symbolCount; i++)
                {
                    HtmlSymbolType symbolType = ((HtmlSymbol)symbols[i]).Type;
                    if (symbolType == HtmlSymbolType.NewLine || symbolType == HtmlSymbolType.WhiteSpace || symbolType == HtmlSymbolType.CloseAngle)
                        break;
                    // i and the cursor move together, since each pass reads exactly one symbol.
                    // Pending trivia becomes leading trivia of the first value token.
                    SyntaxToken token = ReadToken(true, false, SyntaxKind.TextToken);
                    tokenBuilder.Add(token);
                }
                if (tokenBuilder.Count == 0)
                    tokenBuilder.Add(new SyntaxToken(string.Empty, SyntaxKind.Text, spanStart, EmptyTrivia, EmptyTrivia));
                return tokenBuilder.ToImmutable();
            }
            /// <summary>
            /// Walks one markup block. Code child blocks are converted and appended after flushing
            /// pending text, and those that give no node are skipped. Markup child blocks are
            /// walked recursively with the same frames, so a tag opened in one span can close in a
            /// later one. Each span then runs a small state machine: at each step the top frame's
            /// kind picks which symbol patterns are tried, and a symbol that matches none is kept
            /// as pending trivia. The markup path returns null; its result is what it leaves in
            /// elementStack.
            /// </summary>
            private HtmlSyntaxNode ConvertToHierarchyInternal(Block block)
            {
                if (block.Type != BlockType.Markup)
                    return ConvertEmbeddedCode(block);
                foreach (var child in block.Children)
                {
                    if (child.IsBlock)
                    {
                        Block blockChild = (Block)child;
                        if (blockChild.Type != BlockType.Markup)
                        {
                            HtmlSyntaxNode embeddedCode = ConvertEmbeddedCode(blockChild);
                            if (embeddedCode != null)
                            {
                                AddTextIfNeeded();
                                AddNode(embeddedCode);
                            }
                        }
                        else
                        {
                            ConvertToHierarchyInternal(blockChild);
                        }
                        continue;
                    }
                    var span = (Span)child;
                    // Symbol positions are added to this span start, and the cursor restarts at
                    // the span's first symbol.
                    spanOffset = span.Start.AbsoluteIndex;
                    symbols = (IReadOnlyList<ISymbol>)span.Symbols;
                    index = 0;
                    int symbolsCount = symbols.Count;
                    while (index < symbolsCount)
                    {
                        // The state is reloaded from the top frame at each step, because the
                        // previous step may have pushed or popped frames.
                        var info = elementStack.Peek();
                        state = info.State;
                        switch (state)
                        {
                            case State.Document:
                            case State.Element:
                                // Comments are recognized only between nodes, not inside tags or
                                // attribute values.
                                if (Expect(HtmlSymbolType.OpenAngle) && Expect(HtmlSymbolType.Bang, 1) && Expect(HtmlSymbolType.DoubleHyphen, 2))
                                {
                                    HtmlComment();
                                    continue;
                                }
                                break;
                            case State.String:
                                // The String frame's first item is the open quote read in the
                                // Attribute branch.
                                SyntaxToken quote = info.Elements[0].Token;
                                QuoteType quoteType = GetQuoteType(quote);
                                // A String frame holds only the open quote until its text is read.
                                // Once the text is read it holds two items, or more when embedded
                                // code follows the text, and the closing quote is then consumed.
                                if (info.Elements.Count == 1)
                                {
                                    // The text node takes the rest of the value up to the closing
                                    // quote or the end of the span. The next step, now seeing two
                                    // items, handles the close.
                                    IReadOnlyList<SyntaxToken> textTokens = ReadStringTokens(quoteType, quote.SpanStart);
                                    AddNode(new TextSyntax(textTokens));
                                    continue;
                                }
                                if (info.Elements.Count >= 2)
                                {
                                    HtmlSymbolType closeQuoteHtmlType = GetHtmlQuoteType(quoteType);
                                    if (Expect(closeQuoteHtmlType))
                                    {
                                        var closeQuoteToken = ReadToken(false, false, quote.Kind);
                                        AddToken(closeQuoteToken);
                                    }
                                    // The first close turns the String frame into a StringSyntax
                                    // inside the Attribute frame, and the second turns that into
                                    // an AttributeSyntax inside the start tag. If no closing quote
                                    // is at the cursor, both frames still close and CreateString
                                    // supplies a missing quote.
                                    CloseContext();
                                    CloseContext();
                                    continue;
                                }
                                break;
                            case State.Attribute:
                                // After "=", whitespace and newlines fall through to the default
                                // path and gather as pending trivia, which then leads the quote or
                                // value token.
                                if (!Expect(HtmlSymbolType.WhiteSpace) && !Expect(HtmlSymbolType.NewLine))
                                {
                                    if (Expect(HtmlSymbolType.SingleQuote))
                                    {
                                        OpenContext(State.String);
                                        SyntaxToken token = ReadToken(true, false, SyntaxKind.SingleQuoteToken);
                                        AddToken(token);
                                        continue;
                                    }
                                    if (Expect(HtmlSymbolType.DoubleQuote))
                                    {
                                        OpenContext(State.String);
                                        SyntaxToken token = ReadToken(true, false, SyntaxKind.DoubleQuoteToken);
                                        AddToken(token);
                                        continue;
                                    }
                                    // Without a quote, the value is unquoted text. An empty value
                                    // is placed at the end of the "=" token, the frame's last
                                    // item, and the attribute closes at once.
                                    TextSyntax textSyntax = new TextSyntax(ReadUnquotedAttributeValue(info.Elements.Last().FullSpan.End));
                                    AddNode(textSyntax);

                                    CloseContext();
                                    continue;
                                }
                                break;
                        }
                        SyntaxToken attributeNameToken;
                        // Only inside a start tag does a Text symbol start an attribute.
                        // Whitespace after the name moves to pending trivia, so it leads "=" if
                        // one follows. With no "=", the attribute closes with only its name, and
                        // that whitespace leads the next token.
                        if (state == State.StartTagOrEmptyElement && IsAttributeStart(symbols, out attributeNameToken, ref index))
                        {
                            SkipWhiteSpaces(symbols);
                            OpenContext(State.Attribute);
                            AddToken(attributeNameToken);
                            SyntaxToken equalsToken;
                            if (IsAttributeEqual(symbols, out equalsToken, ref index))
                            {
                                AddToken(equalsToken);
                                continue;
                            }
                            CloseContext();
                            continue;
                        }
                        SyntaxToken openAngleToken;
                        SyntaxToken startTagNameToken;
                        // This is also tried inside an unfinished start tag, so "<" followed by a
                        // name there opens a nested start-tag frame.
                        if (IsStartTagOrEmptyElement(symbols, out openAngleToken, out startTagNameToken, ref index))
                        {
                            OpenContext(State.StartTagOrEmptyElement);
                            AddToken(openAngleToken);
                            AddToken(startTagNameToken);
                            continue;
                        }
                        SyntaxToken slashGreaterThanToken;
                        // "/>" ends the tag as an empty element added to the parent frame.
                        if (state == State.StartTagOrEmptyElement && IsEmptyTagClose(symbols, out slashGreaterThanToken, ref index))
                        {
                            AddToken(slashGreaterThanToken);
                            CloseContext();
                            continue;
                        }
                        // ">" ends a start tag: the tag's frame closes without being added to the
                        // parent, an Element frame is pushed, and the StartTagSyntax becomes that
                        // frame's first item, which CreateElement and ProcessEndTag read back.
                        if (state == State.StartTagOrEmptyElement && Expect(HtmlSymbolType.CloseAngle))
                        {
                            SyntaxToken closeAngleToken = ReadToken(true, false, SyntaxKind.CloseAngleToken);
                            AddToken(closeAngleToken);
                            HtmlSyntaxNode startTag = CloseContext(false);
                            OpenContext(State.Element);
                            AddNode(startTag);
                            continue;
                        }
                        SyntaxToken lessThanSlashToken;
                        // Whitespace after "</" and after the name is moved to pending trivia and
                        // leads the next token read. A name not followed by ">" gets a missing ">"
                        // right after it.
                        if (IsBlockEnd(symbols, out lessThanSlashToken))
                        {
                            SyntaxToken identifierToken = new SyntaxToken();
                            SyntaxToken closeAngleToken = new SyntaxToken();
                            SkipWhiteSpaces(symbols);
                            if (Expect(HtmlSymbolType.Text))
                            {
                                identifierToken = ReadToken(true, false, SyntaxKind.IdentifierToken);
                                SkipWhiteSpaces(symbols);
                                if (Expect(HtmlSymbolType.CloseAngle))
                                {
                                    closeAngleToken = ReadToken(true, false, SyntaxKind.CloseAngleToken);
                                }
                                else
                                {
                                    closeAngleToken = MissingToken(SyntaxKind.CloseAngleToken, identifierToken.FullSpan.End);
                                }
                            }
                            else
                            {
                                // With no name after "</", the name and the ">" become missing
                                // tokens at the same position.
                                identifierToken = MissingToken(SyntaxKind.IdentifierToken, lessThanSlashToken.FullSpan.End);
                                closeAngleToken = MissingToken(SyntaxKind.CloseAngleToken, identifierToken.FullSpan.End);
                            }
                            EndTagSyntax endTagSyntax = new EndTagSyntax(lessThanSlashToken, identifierToken, closeAngleToken);
                            ProcessEndTag(endTagSyntax);
                            continue;
                        }
                        // Text content and any other unmatched symbol become pending trivia.
                        // AddTextIfNeeded later turns a run of them into a TextSyntax; inside a
                        // tag they lead the next token instead. Symbols with empty content are
                        // dropped, and the cursor always advances, so the loop ends.
                        HtmlSymbol trivialSymbol = symbols[index] as HtmlSymbol;
                        if (!string.IsNullOrEmpty(trivialSymbol?.Content))
                        {
                            SyntaxTrivia trivia = GetTrivia(trivialSymbol);
                            triviaList.Add(trivia);
                        }
                        index++;
                    }
                }
                return null;
            }
            /// <summary>
            /// In a Document or Element frame, turns each pending trivia item into a TextToken and
            /// wraps them all in one TextSyntax; e.g. pending "Hello", " " and "world" become a
            /// three-token text node. In other frames the list is left alone, so it becomes leading
            /// trivia of the next token.
            /// </summary>
            void AddTextIfNeeded()
            {
                var info = elementStack.Peek();
                switch (info.State)
                {
                    case State.Document:
                    case State.Element:
                        int triviaListCount = triviaList.Count;
                        if (triviaListCount == 0)
                            return;
                        ImmutableArray<SyntaxToken>.Builder tokenBuilder = ImmutableArray.CreateBuilder<SyntaxToken>(triviaListCount);
                        for (int i = 0; i < triviaListCount; i++)
                        {
                            SyntaxTrivia trivia = triviaList[i];
                            tokenBuilder.Add(new SyntaxToken(trivia.Text, SyntaxKind.TextToken, trivia.SpanStart));
                        }
                        TextSyntax syntax = new TextSyntax(tokenBuilder.ToImmutable());
                        triviaList.Clear();
                        AddNode(syntax);
                        break;
                }
            }
            /// <summary>
            /// Looks down the stack for an Element frame whose start-tag name equals the end tag's
            /// name, ignoring case. Every frame above it closes first, each getting missing parts,
            /// and then the end tag is added to the matching frame before that frame closes. With
            /// no match, all frames down to the Document frame close and the end tag is added there
            /// as a standalone node. E.g. "&lt;a&gt;&lt;b&gt;&lt;/a&gt;" closes b without an end
            /// tag and a with it, while "&lt;a&gt;&lt;/x&gt;" closes a and leaves "&lt;/x&gt;" at
            /// document level.
            /// </summary>
            void ProcessEndTag(EndTagSyntax endTagSyntax)
            {
                var info = elementStack.Peek();
                var tagName = endTagSyntax.NameToken.Text;
                while (info.State != State.Document)
                {
                    if (info.State == State.Element)
                    {
                        StartTagSyntax startTagSyntax = info.Elements[0].Node as StartTagSyntax;
                        if (startTagSyntax != null)
                        {
                            if (string.Equals(startTagSyntax.NameToken.Text, tagName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                info.Elements.Add(new SyntaxNodeOrToken(endTagSyntax));
                                CloseContext();
                                return;
                            }
                        }
                    }
                    CloseContext();
                    info = elementStack.Peek();
                }
                AddNode(endTagSyntax);
            }
            /// <summary>
            /// Pops the top frame and builds its node. The node is appended to the new top frame
            /// unless addNodeToParentContext is false, the node is null, or the stack is now empty;
            /// an empty stack returns null.
            /// </summary>
            HtmlSyntaxNode CloseContext(bool addNodeToParentContext = true)
            {
                if (elementStack.Count < 1)
                    return null;
                var element = elementStack.Pop();
                HtmlSyntaxNode node = CreateNode(element.State, element.Elements);
                if (node != null && addNodeToParentContext && elementStack.Count > 0)
                    elementStack.Peek().Elements.Add(new SyntaxNodeOrToken(node));
                return node;
            }
            HtmlSyntaxNode CreateNode(State state, List<SyntaxNodeOrToken> elements)
            {
                switch (state)
                {
                    case State.Element:
                        return CreateElement(elements);
                    case State.Document:
                        return CreateDocument(elements);
                    case State.StartTagOrEmptyElement:
                        return CreateEmptyElementOrStartTag(elements);
                    case State.Attribute:
                        return CreateAttribute(elements);
                    case State.AttributeValue:
                        return CreateAttributeValue(elements);
                    case State.String:
                        return CreateString(elements);
                    default:
                        return null;
                }
            }
            /// <summary>
            /// The first item is the start tag, a last item that is an EndTagSyntax is the end tag,
            /// and every item between is content. Without an end tag, one is made from three
            /// missing tokens at the end of the last content node, or at the end of the start tag
            /// when there is no content.
            /// </summary>
            HtmlSyntaxNode CreateElement(List<SyntaxNodeOrToken> elements)
            {
                var startTag = elements[0].Node as StartTagSyntax;
                EndTagSyntax endTag = null;
                EndTagSyntax lastEndTag = elements[elements.Count - 1].Node as EndTagSyntax;
                if (lastEndTag != null)
                {
                    endTag = lastEndTag;
                }
                bool endTagIsPresent = endTag != null;
                int count = endTagIsPresent ? elements.Count - 1 : elements.Count;

                var resultBuilder = ImmutableArray.CreateBuilder<HtmlSyntaxNode>();
                for (int i = 1; i < count; i++)
                    resultBuilder.Add(elements[i].Node);

                if (!endTagIsPresent)
                {
                    int spanStart = resultBuilder.Count > 0 ? resultBuilder[resultBuilder.Count - 1].FullSpan.End : startTag.FullSpan.End;
                    endTag = new EndTagSyntax(MissingToken(SyntaxKind.LessThanSlashToken, spanStart),
                        MissingToken(SyntaxKind.IdentifierToken, spanStart), MissingToken(SyntaxKind.CloseAngleToken, spanStart));
                }
                return new ElementSyntax(startTag, resultBuilder.ToImmutable(), endTag);
            }
            /// <summary>
            /// An AttributeValue frame yields its first item's node, or null when it holds nothing.
            /// </summary>
            HtmlSyntaxNode CreateAttributeValue(List<SyntaxNodeOrToken> elements)
            {
                if (elements.Count > 0)
                    return elements[0].Node;
                return null;
            }
            /// <summary>
            /// The frame holds the open quote, then the text node once read, then possibly more
            /// items. With fewer than three items, or a last item of a different kind than the open
            /// quote, the close quote is a missing token at the end of the open quote. With only
            /// the open quote, the text is a missing token as well.
            /// </summary>
            HtmlSyntaxNode CreateString(List<SyntaxNodeOrToken> elements)
            {
                SyntaxToken openQuote = elements[0].Token;
                SyntaxToken closeQuote;
                SyntaxKind quoteKind = openQuote.Kind;
                int count = elements.Count;
                if (count < 3)
                    closeQuote = MissingToken(quoteKind, openQuote.FullSpan.End);
                else
                {
                    closeQuote = elements[count - 1].Token;
                    if (closeQuote.Kind != quoteKind)
                        closeQuote = MissingToken(quoteKind, openQuote.FullSpan.End);
                }
                HtmlSyntaxNode textValue;
                if (count == 1)
                    textValue = new TextSyntax(ImmutableArray.Create(MissingToken(SyntaxKind.TextToken, closeQuote.Span.End)));
                else
                    textValue = elements[1].Node;
                return new StringSyntax(openQuote, textValue, closeQuote);
            }
            /// <summary>
            /// Matches "=" only at the cursor, without skipping, since the caller has already moved
            /// whitespace into pending trivia; that trivia becomes the "=" token's leading trivia.
            /// </summary>
            bool IsAttributeEqual(IReadOnlyList<ISymbol> symbols, out SyntaxToken equalToken, ref int index)
            {
                equalToken = new SyntaxToken();
                if (!SymbolSequenceMatches(symbols, false, false, index, HtmlSymbolType.Equals))
                    return false;
                equalToken = ReadToken(true, false, SyntaxKind.EqualsToken);
                return true;
            }
            /// <summary>
            /// A zero-width token with empty text and no trivia stands for a piece the grammar
            /// expects but the source lacks.
            /// </summary>
            private SyntaxToken MissingToken(SyntaxKind kind, int spanStart)
            {
                return new SyntaxToken(string.Empty, kind, spanStart, EmptyTrivia, EmptyTrivia);
            }

            /// <summary>
            /// Runs one walk. It opens the Document frame, walks the block tree, and closes any
            /// frames still open so unfinished tags and elements get missing parts. It then turns
            /// trailing pending text into a node and closes the Document frame into the result. A
            /// null root gives null.
            /// </summary>
            public HtmlDocumentSyntax ConvertToHierarchy(Block rootBlock)
            {
                if (rootBlock == null)
                    return null;
                OpenContext(State.Document);
                ConvertToHierarchyInternal(rootBlock);
                // Sometimes end tags are missed
                while (elementStack.Count != 1)
                    CloseContext();
                AddTextIfNeeded();
                return CloseContext() as HtmlDocumentSyntax;
            }
        }

        /// <summary>
        /// Parses the page with Razor in design-time mode, using the VB or C# code parser named by
        /// embeddingLanguageName, and C# for any other name. It then converts the block tree and
        /// attaches sourceText to the result. Any exception from the parser or the converter makes
        /// the method return null.
        /// </summary>
        public static HtmlDocumentSyntax ParseDocument(SourceText sourceText, string embeddingLanguageName)
        {
            try
            {
                ParserBase codeParser = GetCodeParser(embeddingLanguageName);
                if (codeParser == null)
                    codeParser = new CSharpCodeParser();
                HtmlMarkupParser htmlParser = new HtmlMarkupParser();
                RazorParser parser = new RazorParser(codeParser, htmlParser);
                parser.DesignTimeMode = true;
                using (StringReader sr = new StringReader(sourceText.ToString()))
                {
                    Block document = parser.Parse(sr).Document;
                    var converter = new Converter();
                    var syntax = converter.ConvertToHierarchy(document);
                    syntax.SourceText = sourceText;
                    return syntax;
                }
            }
            catch
            {

            }
            return null;
        }
        /// <summary>
        /// Matches exact language names only. Any other value, including null, gives null.
        /// </summary>
        static ParserBase GetCodeParser(string language)
        {
            switch (language)
            {
                case "Visual Basic":
                    return new VBCodeParser();
                case "C#":
                    return new CSharpCodeParser();
            }
            return null;
        }
        /// <summary>
        /// The language and template engine come from the file name or extension. The document is
        /// null when ParseDocument failed, and it is wrapped in a tree anyway.
        /// </summary>
        public static SyntaxTree ParseTree(SourceText sourceText, string filePath)
        {
            string embeddedLanguageName = KnownLanguageNames.GetEmbeddedLanguageFromFileNameOrExtension(filePath);
            string templateEngineName = KnownLanguageNames.GetTemplateEngineNameFromFileNameOrExtension(filePath);
            HtmlDocumentSyntax document = ParseDocument(sourceText, embeddedLanguageName);
            return new DevExpress.CodeAnalysis.Html.SyntaxTree(filePath, embeddedLanguageName, templateEngineName, document);
        }
        /// <summary>
        /// Writes the backing field of Roslyn's SyntaxNode Position by reflection. A node parsed
        /// from extracted code text then reports positions from the code's start in the page, e.g.
        /// 120 instead of 0.
        /// </summary>
        static void SetPosition(this SyntaxNode node, int position)
        {
            SetPrivateFieldValue(node, "<Position>k__BackingField", position, typeof(SyntaxNode));
        }
        /// <summary>
        /// Looks the field up on type or, when type is null, on obj's runtime type, among
        /// non-public instance fields. If no field has that name, GetField gives null and SetValue
        /// throws, which ParseEmbeddingCode's catch turns into null.
        /// </summary>
        static void SetPrivateFieldValue(object obj, string fieldName, object newValue, Type type = null)
        {
            var field = (type ?? obj.GetType()).GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
            field.SetValue(obj, newValue);
        }
        /// <summary>
        /// Only the Razor engine with C# or Visual Basic is handled. Other combinations, and any
        /// exception while parsing, give null.
        /// </summary>
        static internal object ParseEmbeddingCode(BaseEmbeddedCodeSyntax codeSyntax, string templateEngineName, string languageName)
        {
            try
            {
                if (templateEngineName == "Razor")
                {
                    switch (languageName)
                    {
                        case "C#":
                            return ParseCSharpRazorEmbedding(codeSyntax);
                        case "Visual Basic":
                            return ParseVisualBasicRazorEmbedding(codeSyntax);
                    }
                }
            }
            catch
            {

            }
            return null;
        }
        /// <summary>
        /// Rebuilds the code text, parses it as code or as a directive, and moves the node to the
        /// first code token's position; kinds other than code and directive give null. The empty
        /// check comes before reading CodeTokens[0], because non-empty text needs at least one
        /// token.
        /// </summary>
        static SyntaxNode ParseVisualBasicRazorEmbedding(BaseEmbeddedCodeSyntax codeSyntax)
        {
            SyntaxKind kind = codeSyntax.Kind;
            string embeddedCode = GetEmbeddedCode(codeSyntax);
            if (string.IsNullOrEmpty(embeddedCode))
                return null;
            int spanStart = codeSyntax.CodeTokens[0].SpanStart;
            switch (kind)
            {
                case SyntaxKind.RazorCode:
                    {
                        var node = ParseVisualBasicCode(embeddedCode);
                        if (node == null)
                            return null;
                        node.SetPosition(spanStart);
                        return node;
                    }
                case SyntaxKind.RazorDirective:
                    {
                        var node = ParseVisualBasicDirective((codeSyntax as RazorDirectiveSyntax).DirectiveToken.Text, embeddedCode);
                        if (node == null)
                            return null;
                        node.SetPosition(spanStart);
                        return node;
                    }
            }
            return null;
        }
        /// <summary>
        /// Follows the same flow as the VB version with the C# parse helpers. The directive name
        /// chooses between the functions class path and the statement path.
        /// </summary>
        static object ParseCSharpRazorEmbedding(BaseEmbeddedCodeSyntax codeSyntax)
        {
            SyntaxKind kind = codeSyntax.Kind;
            string embeddedCode = GetEmbeddedCode(codeSyntax);
            if (string.IsNullOrEmpty(embeddedCode))
                return null;
            int spanStart = codeSyntax.CodeTokens[0].SpanStart;
            switch (kind)
            {
                case SyntaxKind.RazorCode:
                    {
                        var node = ParseCSharpCode(embeddedCode);
                        if (node == null)
                            return null;
                        node.SetPosition(spanStart);
                        return node;
                    }
                case SyntaxKind.RazorDirective:
                    {
                        var node = ParseCSharpDirective((codeSyntax as RazorDirectiveSyntax).DirectiveToken.Text, embeddedCode);
                        if (node == null)
                            return null;
                        node.SetPosition(spanStart);
                        return node;
                    }
            }
            return null;
        }
        /// <summary>
        /// True when any of spans fully contains span.
        /// </summary>
        static bool IsContainsInSpans(TextSpan span, TextSpan[] spans)
        {
            for (int i = 0; i < spans.Length; i++)
            {
                if (spans[i].Contains(span))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Joins the full text of each code token, but replaces any token lying within a child's
        /// span with spaces of the same length. The text keeps every offset while that content
        /// stays out of the C# or VB parser; e.g. tokens "if(x){", "&lt;b&gt;" and "}", with
        /// "&lt;b&gt;" inside a child's span, give "if(x){   }".
        /// </summary>
        static string GetEmbeddedCode(BaseEmbeddedCodeSyntax codeSyntax)
        {
            TextSpan[] tokenSpans = codeSyntax.Children.Select((ch) => ch.Span).ToArray();
            var tokens = codeSyntax.CodeTokens;
            int count = tokens.Count;
            var stringBuilder = new StringBuilder(count);
            for (int i = 0; i < count; i++)
            {
                SyntaxToken token = tokens[i];
                if (IsContainsInSpans(token.Span, tokenSpans))
                    stringBuilder.Append(new string(' ', token.Text.Length));
                else
                    stringBuilder.Append(token.ToFullString());
            }
            return stringBuilder.ToString();
        }
    }
}
