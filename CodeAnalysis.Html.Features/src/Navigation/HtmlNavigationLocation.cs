/*
 * Describes a source location for the navigation UI: its file path, span, line and offset, plus
 * display info built from a syntax string with the related-view icon. It always reports itself as
 * being in source and never as being in metadata.
 */
using System;

using DevExpress.CodeAnalysis.Navigation;
using Microsoft.CodeAnalysis.Text;

using SyntaxLocationInfo = DevExpress.CodeAnalysis.Navigation.SyntaxLocationInfo;

namespace DevExpress.CodeAnalysis.Html.Features.Navigation {
    internal sealed class HtmlNavigationLocation : ILocationWithInfo {
        public HtmlNavigationLocation() {
        }
        public HtmlNavigationLocation(string filePath, string syntaxString, TextSpan sourceSpan, int line, int offset) {
            FilePath = filePath;
            Info = new SyntaxLocationInfo { SyntaxString = syntaxString, IconKind = IconKind.GoToRelatedView };
            SourceSpan = sourceSpan;
            Line = line;
            Offset = offset;
        }
        public string FilePath { get; internal set; }
        public ILocationInfo Info { get; internal set; }
        public bool IsInMetadata { get { return false; } }
        public bool IsInSource { get { return true; } }
        public int Line { get; internal set; }
        public int Offset { get; internal set; }
        public TextSpan SourceSpan { get; internal set; }
        /// <summary>
        /// Equals falls back to object equality, so two locations match only when they are the same
        /// instance.
        /// </summary>
        public bool Equals(ILocationWithInfo other) { return base.Equals(other); }
    };
}
