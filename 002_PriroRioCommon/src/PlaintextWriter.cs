using System;
using System.Drawing;
using System.IO;
using System.Text;

namespace PriroRio.Common
{
    /// <summary>
    /// Outputs a generated document in plain text (.txt) format.
    /// </summary>
    public class PlaintextWriter : IFileWriter
    {
        private const int IndentAmount = 4;
        private const int PageWidth = 80;
        private const char ThinDivisionChar = '-';
        private const char ThickDivisionChar = '=';

        StringBuilder _builder;
        int _indent;

        /// <summary>
        /// Default constructor, initializes internal data structures.
        /// </summary>
        public PlaintextWriter()
        {
            _builder = new StringBuilder();
        }

        /// <summary>
        /// Finish writing and save the document to a file.
        /// </summary>
        /// <param name="filename">Filename to save the document to.</param>
        public void WriteToFile(string filename)
        {
            File.WriteAllText(filename, _builder.ToString());
        }

        /// <summary>
        /// Increase the text indentation.
        /// </summary>
        public void IncreaseIndent()
        {
            _indent++;
        }

        /// <summary>
        /// Decrease the text indentation.
        /// </summary>
        public void DecreaseIndent()
        {
            if (_indent > 0)
                _indent--;
        }

        /// <summary>
        /// Draw an image to the document.  Not supported for plain text.
        /// </summary>
        /// <param name="image">Image to draw.</param>
        public void DrawImageResource(Image image)
        {
            // Not possible in a plaintext file.
        }

        /// <summary>
        /// Draw a division line.
        /// </summary>
        /// <param name="thick">If True, a thick line is drawn, otherwise
        /// a thin one.</param>
        public void DrawDivisionLine(bool thick)
        {
            char c = thick ? ThickDivisionChar : ThinDivisionChar;
            string line = new string(c, PageWidth - (_indent * IndentAmount));
            DrawText(line, FileWriterStyle.Normal);
        }

        /// <summary>
        /// Draws an amount of text onto the document.
        /// </summary>
        /// <param name="text">Text to draw.</param>
        /// <param name="textStyle">Style of the text to draw.</param>
        public void DrawText(string text, FileWriterStyle textStyle)
        {
            _builder.Append(new string(' ', _indent * IndentAmount));
            _builder.Append(text);
            _builder.Append(Environment.NewLine);
        }

        /// <summary>
        /// Draw an amount of text onto the document, optionally as a
        /// bulleted item.
        /// </summary>
        /// <param name="text">Text to draw.</param>
        /// <param name="textStyle">Style of the text to draw.</param>
        /// <param name="bullet">If True, the text is a bulleted item</param>
        public void DrawText(string text, FileWriterStyle textStyle, bool bullet)
        {
            if (bullet)
            {
                DrawText(string.Format("* {0}", text), textStyle);
            }
            else
            {
                DrawText(text, textStyle);
            }
        }

        /// <summary>
        /// Draw a paragraph of text onto the document.
        /// </summary>
        /// <param name="text">Text to draw.</param>
        /// <param name="textStyle">Style of the text to draw.</param>
        public void DrawParagraph(string text, FileWriterStyle textStyle)
        {
            DrawText(text, textStyle);
        }

        /// <summary>
        /// Draw a paragraph of text onto the document, optionally
        /// as a bulleted item.
        /// </summary>
        /// <param name="text">Text to draw.</param>
        /// <param name="textStyle">Style of the text to draw.</param>
        /// <param name="bullet">If True, the text is a bulleted item</param>
        public void DrawParagraph(string text, FileWriterStyle textStyle, bool bullet)
        {
            DrawText(text, textStyle, bullet);
        }
    }
}
