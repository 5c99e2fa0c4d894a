/*
 * Defines a contract for building a document: callers emit images, division lines, text and
 * paragraphs in one of four styles, adjust indentation, then save the result with WriteToFile.
 */
using System.Drawing;

namespace PriroRio.Common
{
    public enum FileWriterStyle
    {
        Small,
        Normal,
        LargeBold,
        NormalItalic
    }

    public interface IFileWriter
    {
        void WriteToFile(string filename);

        void IncreaseIndent();

        void DecreaseIndent();

        // drawing commands
        void DrawImageResource(Image image);
        void DrawDivisionLine(bool thick);
        void DrawText(string text, FileWriterStyle textStyle);
        void DrawText(string text, FileWriterStyle textStyle, bool bullet);
        void DrawParagraph(string text, FileWriterStyle textStyle);
        void DrawParagraph(string text, FileWriterStyle textStyle, bool bullet);
    }
}
