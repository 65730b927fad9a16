/*
 * Builds the pieces of a .docx through the Open XML SDK. Create makes the package, an empty body
 * and a style part whose paragraph styles come from an OxyPlot ReportStyle. The caller then
 * appends to that body paragraphs from CreateParagraph, runs from CreateImageRun (which stores the
 * picture as an image part of the main part) and one section from CreateSection, then disposes the
 * document to save it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using OxyPlot.Reporting;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;

namespace MicrosoftOfficeHelper.Word
{
    /// <summary>
    /// Parts of a .docx shared by WordDocumentHelper and ReportingHelper.WordDocumentReporter.
    /// </summary>
    internal static class WordParts
    {
        /// <summary>
        /// English Metric Units per point: 914400 per inch divided by 72 points per inch.
        /// </summary>
        public const long EmuPerPoint = 12700;

        /// <summary>
        /// Creates the document with its paragraph styles taken from the report style: Normal (body
        /// text), Heading1..n, TableText, TableHeader, TableCaption, FigureText and the custom styles.
        /// </summary>
        public static WordprocessingDocument Create(string path, string title, ReportStyle style, out Body body)
        {
            var document = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document);
            document.PackageProperties.Title = title;
            var mainPart = document.AddMainDocumentPart();
            // The out body is the one placed in the document, so whatever callers append to it is
            // saved.
            mainPart.Document = new Document(body = new Body());

            // Maps each report style to its style id; if two of these properties return equal
            // styles, the initializer's Add throws.
            var ids = new Dictionary<ParagraphStyle, string>
            {
                { style.BodyTextStyle, "Normal" },
                { style.TableTextStyle, "TableText" },
                { style.TableHeaderStyle, "TableHeader" },
                { style.TableCaptionStyle, "TableCaption" },
                { style.FigureTextStyle, "FigureText" },
            };
            // The indexer lets a header style equal to one above take over its entry; e.g. if body
            // text is also the first header style, it becomes Heading1 and no Normal style is
            // written.
            for (int i = 0; i < style.HeaderStyles.Length; i++)
                ids[style.HeaderStyles[i]] = "Heading" + (i + 1);

            var styles = new Styles();
            foreach (var s in ids)
                styles.Append(CreateStyle(s.Value, s.Value, null, s.Key, s.Value == "Normal"));
            foreach (var s in style.CustomStyles)
                styles.Append(CreateStyle(s.StyleId, s.StyleName ?? s.StyleId, s.BasedOn != null && ids.TryGetValue(s.BasedOn, out var b) ? b : null, s, false));
            mainPart.AddNewPart<StyleDefinitionsPart>().Styles = styles;
            return document;
        }

        private static Style CreateStyle(string id, string name, string basedOn, ParagraphStyle ps, bool isDefault)
        {
            var runProperties = new StyleRunProperties(new RunFonts { Ascii = ps.FontFamily, HighAnsi = ps.FontFamily, ComplexScript = ps.FontFamily });
            if (ps.Bold)
                runProperties.Append(new Bold());
            if (ps.Italic)
                runProperties.Append(new Italic());
            // Word takes RRGGBB hex with no alpha, e.g. R=31, G=56, B=100 gives 1F3864.
            runProperties.Append(new Color { Val = string.Format("{0:X2}{1:X2}{2:X2}", ps.TextColor.R, ps.TextColor.G, ps.TextColor.B) });
            // Word sizes are in half-points: 10.5 pt rounds to 21.
            runProperties.Append(new FontSize { Val = ((int)Math.Round(ps.FontSize * 2)).ToString() });

            var style = new Style(new StyleName { Val = name }) { Type = StyleValues.Paragraph, StyleId = id, Default = isDefault };
            if (basedOn != null)
                style.Append(new BasedOn { Val = basedOn });
            // Spacing is in twentieths of a point and truncated: 6 pt before gives 120.
            style.Append(new StyleParagraphProperties(new SpacingBetweenLines
            {
                Before = ((int)(ps.SpacingBefore * 20)).ToString(),
                After = ((int)(ps.SpacingAfter * 20)).ToString(),
            }));
            style.Append(runProperties);
            return style;
        }

        /// <summary>
        /// A paragraph of the given style (null: Normal); line feeds in the text become line breaks.
        /// </summary>
        public static Paragraph CreateParagraph(string text, string styleId, JustificationValues? justification = null, Func<RunProperties> runProperties = null)
        {
            var properties = new ParagraphProperties();
            if (styleId != null)
                properties.Append(new ParagraphStyleId { Val = styleId });
            if (justification.HasValue)
                properties.Append(new Justification { Val = justification.Value });
            var paragraph = new Paragraph(properties);
            // Null text gives one empty Text; "a\r\nb" splits into "a\r" and "b", the carriage
            // return is trimmed and a Break goes between them.
            var lines = (text ?? string.Empty).Split('\n');
            var run = new Run();
            // The factory is called once, so every line shares one set of run properties.
            if (runProperties != null)
                run.Append(runProperties());
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                    run.Append(new Break());
                // Preserve keeps leading and trailing spaces that Word would otherwise drop.
                run.Append(new Text(lines[i].TrimEnd('\r')) { Space = SpaceProcessingModeValues.Preserve });
            }
            paragraph.Append(run);
            return paragraph;
        }

        /// <summary>
        /// A run holding a PNG picture at 96 dpi, scaled down to fit the width.
        /// </summary>
        public static Run CreateImageRun(MainDocumentPart mainPart, string pngFilePath, long maxWidthEmu)
        {
            // Only width and height are read from the header, so the file must be a PNG of at
            // least 24 bytes or the indexing throws.
            var bytes = File.ReadAllBytes(pngFilePath);
            // The PNG header (IHDR) holds width and height as big-endian integers at bytes 16 and 20.
            long cx = (bytes[16] << 24 | bytes[17] << 16 | bytes[18] << 8 | bytes[19]) * 9525L;
            long cy = (bytes[20] << 24 | bytes[21] << 16 | bytes[22] << 8 | bytes[23]) * 9525L;
            // Pixels become EMU at 96 dpi (9525 per pixel). Example: 800×600 px gives
            // 7,620,000×5,715,000; with a limit of 5,080,000 (400 pt), cy scales by 2/3 to
            // 3,810,000. cy is scaled first because it needs the unscaled cx.
            if (cx > maxWidthEmu)
            {
                cy = cy * maxWidthEmu / cx;
                cx = maxWidthEmu;
            }

            var imagePart = mainPart.AddImagePart(ImagePartType.Png);
            using (var stream = new MemoryStream(bytes))
                imagePart.FeedData(stream);
            // The count includes the part just added, so the first picture gets id 1 and the name
            // "Picture 1".
            var id = (uint)mainPart.ImageParts.Count();
            var name = "Picture " + id;

            var picture = new PIC.Picture(
                new PIC.NonVisualPictureProperties(new PIC.NonVisualDrawingProperties { Id = 0U, Name = name }, new PIC.NonVisualPictureDrawingProperties()),
                new PIC.BlipFill(new A.Blip { Embed = mainPart.GetIdOfPart(imagePart) }, new A.Stretch(new A.FillRectangle())),
                new PIC.ShapeProperties(
                    new A.Transform2D(new A.Offset { X = 0L, Y = 0L }, new A.Extents { Cx = cx, Cy = cy }),
                    new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle }));
            // An inline drawing sits in the text line like a character; the same extents appear
            // here and in the picture's transform.
            return new Run(new Drawing(new DW.Inline(
                new DW.Extent { Cx = cx, Cy = cy },
                new DW.EffectExtent { LeftEdge = 0L, TopEdge = 0L, RightEdge = 0L, BottomEdge = 0L },
                new DW.DocProperties { Id = id, Name = name },
                new DW.NonVisualGraphicFrameDrawingProperties(new A.GraphicFrameLocks { NoChangeAspect = true }),
                new A.Graphic(new A.GraphicData(picture) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
            {
                DistanceFromTop = 0U, DistanceFromBottom = 0U, DistanceFromLeft = 0U, DistanceFromRight = 0U
            }));
        }

        /// <summary>
        /// An A4 portrait page with margins in twentieths of a point.
        /// </summary>
        public static SectionProperties CreateSection(double left, double top, double right, double bottom)
        {
            // Page size is in twentieths of a point; margins arrive already converted, and the
            // casts truncate any fraction.
            return new SectionProperties(
                new PageSize { Width = 11906U, Height = 16838U },
                new PageMargin { Left = (uint)left, Top = (int)top, Right = (uint)right, Bottom = (int)bottom, Header = 708U, Footer = 708U, Gutter = 0U });
        }
    }
}
