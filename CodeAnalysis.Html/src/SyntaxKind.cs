/*
 * Numbers every kind of node, token and trivia in the HTML and Razor trees within one enumeration,
 * each member given an explicit value. Node types report theirs through the Kind property; for
 * example, EndTagSyntax returns EndTag.
 */
using System;

namespace DevExpress.CodeAnalysis.Html {
    public enum SyntaxKind {
        /// <summary>
        /// Zero is the default of the enum, so an unset kind reads as Unknown.
        /// </summary>
        Unknown = 0,
        StartTag = 1,
        EndTag = 2,
        Element = 3,
        EmptyElement = 4,
        Attribute = 5,
        String = 6,
        Text = 7,
        Document = 8,
        RazorCode = 9,
        RazorDirective = 10,
        RazorBlock = 11,
        AspBlock = 12,
        AspControlDirective = 13,
        Comment = 14,
        TextToken = 15,
        WhiteSpaceToken = 16,
        NewLineToken = 17,
        IdentifierToken = 18,
        LessThanToken = 19,
        SlashGreaterThanToken = 20,
        BangToken = 21,
        SolidusToken = 22,
        QuestionMarkToken = 23,
        DoubleHyphenToken = 24,
        LeftBracketToken = 25,
        CloseAngleToken = 26,
        RightBracketToken = 27,
        EqualsToken = 28,
        DoubleQuoteToken = 29,
        SingleQuoteToken = 30,
        TransitionToken = 31,
        ColonToken = 32,
        RazorCommentToken = 33,
        RazorCommentStarToken = 34,
        RazorCommentTransitionToken = 35,
        EndOfFileToken = 36,
        /// <summary>
        /// Trivia kinds share this enumeration with nodes and tokens, so a single Kind check tells
        /// them apart.
        /// </summary>
        WhitespaceTrivia = 37,
        NewLineTrivia = 38,
        UnknownTrivia = 39,
        LessThanSlashToken = 40,
        LessThanExclamationMinusMinusToken = 41,
        MinusMinusGreaterThanToken = 42,
        /// <summary>
        /// Node kinds from here on follow the token and trivia kinds; the explicit numbers, not the
        /// position, identify each kind.
        /// </summary>
        RazorComment = 43,
        TransitionStarToken = 44,
        StarTransitionToken = 45,
        UnclosedElement = 46,
        RazorExpressionEscape = 47,
        Punctuation = 48,
    }
}
