using System;
using System.IO;
using PdfSharp.Fonts;

namespace DordeVan {
    /// <summary>
    /// Serves the reports' Calibri faces from the Windows fonts folder; PDFsharp finds no font by itself.
    /// </summary>
    class CalibriFontResolver : IFontResolver {
        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) {
            return new FontResolverInfo(isBold ? (isItalic ? "calibriz" : "calibrib") : (isItalic ? "calibrii" : "calibri"));
        }

        public byte[] GetFont(string faceName) {
            return File.ReadAllBytes(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), faceName + ".ttf"));
        }
    }
}
