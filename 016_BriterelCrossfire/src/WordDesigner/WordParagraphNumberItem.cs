/*
 * Wraps one number found in a Word range as an editable item. The constructor caches the range's
 * text value and rewrites the surrounding context so the value sits at the given position. It then
 * builds a numeric template from that context. ResetValue later rebinds the item to the current
 * Word selection and patches the context to match.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Microsoft.Office.Interop.Word;
using Briterel.Crossfire.WordDesigner.Extensions;

namespace Briterel.Crossfire.WordDesigner
{
	public class WordParagraphNumberItem : ParagraphNumberItemBase
	{
        /// <summary>
        /// This is the large text block
        /// </summary>
        private string _textValue = string.Empty;

		public Range ValueRange
		{
			get;
			set;
		}

		[SuppressMessage("ReSharper", "ConvertToAutoProperty")]
		public override string Value
		{
			get
			{
				return _textValue;
			}
			set
			{
				// Setting Value writes straight into the Word document through ValueRange and
				// updates the cached text in the same statement.
				this.ValueRange.Text = _textValue = value;
			}
		}

		public WordParagraphNumberItem(Range range, string strContext, int valuePosition)
		{
			this.ValueRange = range;
			_textValue = range.TextValue();
			this.ValuePosition = valuePosition;

			// When TextValue() differs from the raw range text, the raw text at valuePosition in
			// the context is swapped for it, so the context and Value agree before the template is
			// built.
			if (_textValue.Equals(range.Text, StringComparison.OrdinalIgnoreCase))
				this.ValueContext = strContext;
			else
			{
				StringBuilder strOut = new StringBuilder(strContext);

				strOut.Replace(range.Text, _textValue, valuePosition, range.Text.Length);
				this.ValueContext = strOut.ToString();
			}

			this.StructuralContext = new NumericContextTemplate(this.ValueContext, Value, valuePosition);
		}

		public override void SelectValue()
		{
			this.ValueRange.Select();
		}

		public override void ResetValue()
		{
			this.ValueRange = this.ValueRange.Document.Application.Selection.Range;
			string strValue = this.ValueRange.TextValue();

			// Only the first occurrence of the old value in ValueContext is replaced. If it is
			// absent the context stays as it was, but the cached value still switches to the
			// selection's text.
			int index = ValueContext.IndexOf(_textValue);

			if (index >= 0)
			{
				StringBuilder strOut = new StringBuilder(ValueContext);

				strOut.Replace(_textValue, strValue, index, _textValue.Length);
				ValueContext = strOut.ToString();
			}

			_textValue = strValue;
		}
	}
}
