// Stand-in for the Syncfusion document libraries (Pdf, Presentation, XlsIO, DocIO and their PDF
// renderers). It does not lay out Office documents: each renderer wraps the input bytes into a
// minimal valid one-page PDF that names the source kind and size, embeds the source file, and
// carries the unlicensed notice.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Syncfusion.DocIO;
using Syncfusion.OfficeChart;

namespace Syncfusion.Pdf
{
    public class PdfDocument
    {
        readonly string _title;
        readonly byte[] _source;
        bool _closed;

        internal PdfDocument(string title, byte[] source)
        {
            _title = title;
            _source = source;
        }

        internal static byte[] ReadAll(Stream stream)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return buffer.ToArray();
        }

        public void Save(Stream stream)
        {
            if (_closed)
                throw new ObjectDisposedException(nameof(PdfDocument));
            var text = new StringBuilder("BT /F1 14 Tf 50 790 Td 20 TL");
            foreach (var line in new[] { _title, $"Source: {_source.Length} bytes (attached)", "Created with an unlicensed copy of the conversion library." })
                text.Append(" (").Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*");
            text.Append(" ET");
            var content = Ascii(text.ToString());

            var objects = new List<byte[]>
            {
                Ascii("<< /Type /Catalog /Pages 2 0 R /Names << /EmbeddedFiles << /Names [(source) 7 0 R] >> >> >>"),
                Ascii("<< /Type /Pages /Kids [3 0 R] /Count 1 >>"),
                Ascii("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>"),
                Ascii("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"),
                Stream($"<< /Length {content.Length} >>", content),
                Stream($"<< /Type /EmbeddedFile /Length {_source.Length} >>", _source),
                Ascii("<< /Type /Filespec /F (source) /EF << /F 6 0 R >> >>")
            };

            var output = new MemoryStream();
            Write(output, Ascii("%PDF-1.4\n"));
            var offsets = new List<long>();
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Add(output.Position);
                Write(output, Ascii($"{i + 1} 0 obj\n"));
                Write(output, objects[i]);
                Write(output, Ascii("\nendobj\n"));
            }
            var xref = output.Position;
            var trailer = new StringBuilder($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                trailer.Append(offset.ToString("D10")).Append(" 00000 n \n");
            trailer.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            Write(output, Ascii(trailer.ToString()));
            output.Position = 0;
            output.CopyTo(stream);
        }

        public void Close() => _closed = true;

        static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);

        static byte[] Stream(string dictionary, byte[] data)
        {
            var result = new MemoryStream();
            Write(result, Ascii(dictionary + "\nstream\n"));
            Write(result, data);
            Write(result, Ascii("\nendstream"));
            return result.ToArray();
        }

        static void Write(Stream stream, byte[] data) => stream.Write(data, 0, data.Length);
    }
}

namespace Syncfusion.Presentation
{
    public interface IPresentation
    {
    }

    public static class Presentation
    {
        /// <summary>
        /// Any bytes are accepted and kept whole without parsing. Syncfusion's Presentation.Open
        /// instead reads the stream as a presentation and throws when it is not one.
        /// </summary>
        public static IPresentation Open(Stream stream) => new PresentationFile(Syncfusion.Pdf.PdfDocument.ReadAll(stream));
    }

    internal class PresentationFile : IPresentation
    {
        internal PresentationFile(byte[] data) => Data = data;

        internal byte[] Data { get; }
    }
}

namespace Syncfusion.PresentationToPdfConverter
{
    using Syncfusion.Pdf;
    using Syncfusion.Presentation;

    public static class PresentationToPdfConverter
    {
        public static PdfDocument Convert(IPresentation presentation) =>
            new PdfDocument("PowerPoint presentation converted to PDF", ((PresentationFile)presentation).Data);
    }
}

namespace Syncfusion.XlsIO
{
    public interface IWorkbook
    {
    }

    public interface IWorkbooks
    {
        IWorkbook Open(Stream stream);
    }

    public interface IApplication
    {
        IWorkbooks Workbooks { get; }
    }

    public class ExcelEngine : IDisposable
    {
        public IApplication Excel { get; } = new ExcelApplication();

        /// <summary>
        /// Frees nothing, whereas Syncfusion's ExcelEngine.Dispose releases the engine and the
        /// workbooks it opened. Workbooks here stay usable after the engine is disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }

    internal class ExcelApplication : IApplication, IWorkbooks
    {
        public IWorkbooks Workbooks => this;

        public IWorkbook Open(Stream stream) => new ExcelWorkbook(Syncfusion.Pdf.PdfDocument.ReadAll(stream));
    }

    internal class ExcelWorkbook : IWorkbook
    {
        internal ExcelWorkbook(byte[] data) => Data = data;

        internal byte[] Data { get; }
    }
}

namespace Syncfusion.XlsIORenderer
{
    using Syncfusion.Pdf;
    using Syncfusion.XlsIO;

    public class XlsIORenderer
    {
        public PdfDocument ConvertToPDF(IWorkbook workbook) =>
            new PdfDocument("Excel workbook converted to PDF", ((ExcelWorkbook)workbook).Data);
    }
}

namespace Syncfusion.OfficeChart
{
    public enum ExportImageFormat
    {
        Jpeg,
        Png
    }
}

namespace Syncfusion.DocIO
{
    public enum FormatType
    {
        Doc,
        Docx
    }
}

namespace Syncfusion.DocIO.DLS
{
    public class WordDocument : IDisposable
    {
        /// <summary>
        /// The stream is read whole without parsing, and the format type is kept only for the PDF
        /// title. Syncfusion's WordDocument instead loads the document in that format and throws on
        /// content that does not match it.
        /// </summary>
        public WordDocument(Stream stream, FormatType type)
        {
            Data = Syncfusion.Pdf.PdfDocument.ReadAll(stream);
            Type = type;
        }

        internal byte[] Data { get; private set; }
        internal FormatType Type { get; }

        public void Dispose() => Data = null;
    }
}

namespace Syncfusion.DocIORenderer
{
    using Syncfusion.DocIO.DLS;
    using Syncfusion.Pdf;

    public class ChartRenderingOptions
    {
        public ExportImageFormat ImageFormat { get; set; } = ExportImageFormat.Png;
    }

    public class DocIORendererSettings
    {
        public ChartRenderingOptions ChartRenderingOptions { get; } = new ChartRenderingOptions();
    }

    public class DocIORenderer : IDisposable
    {
        public DocIORendererSettings Settings { get; } = new DocIORendererSettings();

        public PdfDocument ConvertToPDF(WordDocument document) =>
            new PdfDocument($"Word document ({document.Type}) converted to PDF", document.Data ?? throw new ObjectDisposedException(nameof(WordDocument)));

        public void Dispose()
        {
        }
    }
}
