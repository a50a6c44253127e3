// Stand-in for the paragraph formatting of a Word range (Microsoft.Office.Interop.Word). Word is a
// host program and cannot run here; this class reads and writes the settings of the paragraphs of
// an in-memory DocumentClass that overlap a span.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// In-memory <see cref="ParagraphFormat"/>.
    /// </summary>
    public class ParagraphFormatClass : ParagraphFormat
    {
        /// <summary>
        /// The value Word gives a setting that differs between the paragraphs.
        /// </summary>
        private const int Undefined = 9999999;

        private readonly DocumentClass document;
        private readonly TrackedSpan scope;

        internal ParagraphFormatClass(DocumentClass document, TrackedSpan scope)
        {
            this.document = document;
            this.scope = scope;
        }

        /// <inheritdoc />
        public int KeepWithNext
        {
            get => this.Read(s => s.KeepWithNext);
            set => this.Write(s => s.KeepWithNext = value);
        }

        /// <inheritdoc />
        public int KeepTogether
        {
            get => this.Read(s => s.KeepTogether);
            set => this.Write(s => s.KeepTogether = value);
        }

        private int Read(Func<ParagraphSettings, int> read)
        {
            List<int> values = this.Marks().Select(mark => this.Find(mark)).Select(s => s == null ? 0 : read(s)).Distinct().ToList();
            return values.Count == 1 ? values[0] : Undefined;
        }

        private void Write(Action<ParagraphSettings> write)
        {
            foreach (int mark in this.Marks())
            {
                ParagraphSettings settings = this.Find(mark);
                if (settings == null)
                {
                    settings = new ParagraphSettings(this.document.Track(mark, mark + 1));
                    this.document.ParagraphSettingsList.Add(settings);
                }

                write(settings);
            }

            this.document.Saved = false;
        }

        private ParagraphSettings Find(int mark)
        {
            return this.document.ParagraphSettingsList.FirstOrDefault(s => s.Mark.Start == mark);
        }

        /// <summary>
        /// Gets the positions of the paragraph marks of the paragraphs that overlap the span.
        /// </summary>
        private IEnumerable<int> Marks()
        {
            return this.document.ParagraphSpans()
                .Where(p => p.Start < this.scope.End && this.scope.Start < p.End || (p.Start <= this.scope.Start && this.scope.Start < p.End))
                .Select(p => this.document.Text[p.End - 1] == '\a' ? p.End - 2 : p.End - 1);
        }
    }
}
