/*
 * Finds numbers, dates and spelled-out numbers in a selected Word range and turns each into a
 * WordParagraphNumberItem stored in listNumericItems. ParseWordBlock runs a regex over the range
 * text, then maps each match back onto a Word Range, moving a shrinking txtRange forward past each
 * accepted value. It builds a context string of up to eight words before the value plus the text
 * after it, and trims the range to bookmark or word boundaries. Markup found through bookmarks is
 * then attached. Revision view, track changes and hidden-bookmark display are changed for the
 * parse and restored in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Common.Utilities;
using Microsoft.Office.Interop.Word;
using Briterel.Crossfire.WordDesigner.Extensions;

namespace Briterel.Crossfire.WordDesigner
{
	public class WordParagraphNumbers : ClientParagraphNumbersBase
	{
		/// <summary>
		/// Digits with optional comma-grouped thousands and an optional decimal part, so "1,234.56"
		/// matches whole; used to pull the numeric part out of a single-token match.
		/// </summary>
		private static readonly Regex regexNumbericOnly = new Regex(@"\d+([,]?\d{3})*(\.\d+)?");

		/// <summary>
		/// Number of words the value's range is widened by on each side when the context is built.
		/// </summary>
		private readonly int ContextRangeToNavigateForFirstLevelHTMLBlockParsing = 16;
		/// <summary>
		/// Maximum count of words kept before the value in the context string.
		/// </summary>
		private readonly int ContextRangeFinalContextArrayCount = 8;

		/// <summary>
		/// Characters at which FindSpaceOnLeft and FindSpaceOnRight stop widening a value's range.
		/// </summary>
		private readonly char[] WordSeparationCharacters = new char[] { ' ', '\n', '\r', '\t', '\v', '.', ',', '?', '"', '\'', '-', '\u00A0', '–', '—' };

		#region Constructor(s)

		public WordParagraphNumbers()
		{
			// Intentionally empty
		}

		#endregion


        #region ParseWordBlock

        /// <summary>
        /// Items found before any exception are kept, because the catch below ends the parse
        /// silently.
        /// </summary>
        public void ParseWordBlock(Range selectedTxtRange, WordDesignDocument noteblock)
        {
			if (selectedTxtRange.Text == null)
			{
				return;
			}

			//----------------------------------------------
			bool showRevisions = selectedTxtRange.Document.ShowRevisions;
			WdRevisionsView savedview = selectedTxtRange.Document.ActiveWindow.View.RevisionsView;
			bool saveTrackChanges = noteblock.DocumentTrackChanges;

			// Revisions are hidden and the Final view forced so the text read from the range
			// reflects the final document.
			if (showRevisions)
			{
				selectedTxtRange.Document.ShowRevisions = false;
			}

			if (savedview != WdRevisionsView.wdRevisionsViewFinal)
			{
				selectedTxtRange.Document.ActiveWindow.View.RevisionsView = WdRevisionsView.wdRevisionsViewFinal;
			}
			//----------------------------------------------

			System.Windows.Forms.Application.DoEvents();

			string regExParseString = selectedTxtRange.Text;

			// Grab the list of numbers (always sorted from the beginning to the end of the text block.
			var regExMatches = this.GenerateReqExMatches(regExParseString);

			//----------------------------------------------
			bool showBookmarks = selectedTxtRange.Document.Bookmarks.ShowHidden;

			// Hidden bookmarks are made visible so they are included in the Bookmarks collection
			// read below.
			if (!showBookmarks)
			{
				selectedTxtRange.Document.Bookmarks.ShowHidden = true;
			}
			//----------------------------------------------

			Range txtRange = selectedTxtRange.Duplicate;
			// Working on a duplicate lets txtRange be narrowed without moving the caller's range.
			Bookmarks parentBookmarks = txtRange.Bookmarks;
			List<BriterelBookMark> briterelBookMarks = new List<BriterelBookMark>();
			// Briterel bookmarks are cached once as plain start, end and text, so boundary fixes do
			// not query COM for every match.
			this.FilterBookmarks(parentBookmarks, ref briterelBookMarks);

			try
			{
                // End index, in the original text, of the latest accepted value; boundary
                // adjustment can move it.
                int previousMatchOffset = 0;
                // Offset in the original text that matches the current start of txtRange.
                int txtRangeOffset = 0;

				// Matches arrive sorted by index, which the forward-only narrowing of txtRange
				// relies on.
				foreach (Match currentMatch in regExMatches)
				{
					if (txtRange.Text == null || txtRange.Text == "")
                    {
                        break;
                    }

                    Range currentRange = txtRange.Duplicate;

                    string contextStr = currentRange.Text;
                    int valuePosition = -1;
                    // Converts the absolute match index into one relative to txtRange; a match at
                    // 40 with txtRangeOffset 25 gives valuePosition 15.
                    if (currentMatch.Captures.Count == 1 && currentMatch.Captures[0].Index > -1)
                    {
                        valuePosition = currentMatch.Captures[0].Index - txtRangeOffset;
                        previousMatchOffset = (currentMatch.Captures[0].Index + currentMatch.Captures[0].Length);
                    }

					// One token takes the numeric path below; several tokens, such as spelled-out
					// numbers, take the else branch.
					string[] splitValues = currentMatch.Value.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries );

                    Range validRange = null;

                    //-------------------------------------------------------
					if (splitValues.Length == 1)
					{
                        // If no digits are found in the match, the whole match is used as the
                        // number.
                        Match numberMatch = regexNumbericOnly.Match(currentMatch.Value.Trim());
                        if (numberMatch == null)
                            continue;

                        if (String.IsNullOrEmpty(numberMatch.Value))
                            numberMatch = currentMatch;
                        
                        if (valuePosition == -1)
                        {
                            valuePosition = contextStr.IndexOf(numberMatch.Value);
                            previousMatchOffset = valuePosition + numberMatch.Value.Length;
                        }

						// currentRange now begins where the value is expected.
						currentRange.Start = currentRange.Start + valuePosition;

						Range finder = currentRange.Duplicate;

						//find the first value that exactly matches the number and the value started at 0 index
						if (!finder.FindValue(numberMatch.Value, true))
							continue;

						// endIndex is the found number's offset inside txtRange: with 100
						// characters in txtRange and 60 from the find to its end, the offset is
						// 40.
						finder.End = txtRange.End;

						string finderString = txtRange.Text;
						string finderSubString = finder.Text;

						int endIndex = finderString.Length - finderSubString.Length;

                        // When the digits sit inside a longer match, the expected position shifts
                        // to where the digits start within it.
                        if (numberMatch.Length < currentMatch.Length)
                            valuePosition += currentMatch.Value.IndexOf(numberMatch.Value);

						//confirm that start position of the number to where the finder knows the valueposition is, there is an exact string match
						if (endIndex != valuePosition || !currentRange.FindValue(numberMatch.Value, true))
							continue;

						// If the range does not already equal the trimmed match, it is grown one
						// character at a time, at most 20 steps each way, until its text is a
						// prefix and a suffix of the match. It is skipped if it still differs.
						if (currentRange.Text == currentMatch.Value.Trim())
								validRange = currentRange.Duplicate;
						else
						{
							int levels = 20;

							if (!currentMatch.Value.StartsWith(currentRange.Text))
							{
								while (levels > 0)
								{
									currentRange.MoveStart(WdUnits.wdCharacter, -1);

									if (currentMatch.Value.StartsWith(currentRange.Text))
										break;

									levels--;
								}
							}

							if (!currentMatch.Value.EndsWith(currentRange.Text))
							{
								levels = 20;
								while (levels > 0)
								{
									currentRange.MoveEnd(WdUnits.wdCharacter, 1);

									if (currentMatch.Value.EndsWith(currentRange.Text))
										break;

									levels--;
								}
							}

							if (currentRange.Text != currentMatch.Value.Trim())
									continue;

							validRange = currentRange.Duplicate;
						}
					}
					else
					{
						// Finds the first word, narrows to the last word and accepts the range
						// once its text equals the whole match. After a failed try it restarts
						// past the first word's occurrence, and gives up when the remaining text
						// is empty or whitespace.
						bool found = false;

						Range ender1 = currentRange.Duplicate;
						Range temp = ender1.Duplicate;
						while (!found)
						{
							if (temp.FindValue(splitValues.First(), true))
								ender1.Start = temp.Start;

							temp.End = ender1.End;

							if (temp.FindValue(splitValues.Last(), true))
								temp.Start = ender1.Start;

							if (string.Equals(temp.Text, currentMatch.Value))
							{
								found = true;

								currentRange.Start = temp.Start;
								currentRange.End = temp.End;

								validRange = currentRange.Duplicate;
							}
							else
							{
								if (string.IsNullOrEmpty(temp.Text) || string.IsNullOrEmpty(temp.Text.Trim()))
									break;

								temp.FindValue(splitValues.First(), true);
								ender1.Start = temp.End;
								temp.Start = ender1.Start;
								temp.End = ender1.End;

								if (string.IsNullOrEmpty(ender1.Text) || string.IsNullOrEmpty(ender1.Text.Trim()))
									break;

							}
						}
					}
					//-------------------------------------------------------

					if (validRange != null)
					{
						// Word 2016 is throwing it off.
						validRange.MoveStart(WdUnits.wdWord, ContextRangeToNavigateForFirstLevelHTMLBlockParsing * -1);

						// Okay. We have a valid range. Let's begin the process of fixing it.

						if (validRange.Start < txtRange.Start)
							validRange.Start = txtRange.Start;

						int valueLength = 0;

						if (!string.IsNullOrEmpty(validRange.Text))
						{
							valueLength = validRange.Text.Length;
							if (valueLength >= currentMatch.Value.Length)
								valueLength = valueLength - currentMatch.Value.Length;
						}

						if (!string.IsNullOrEmpty(validRange.Text))
						{
							// validRange still ends at the match, so the last tokens include the
							// value. The last eight tokens are copied right-aligned into temp.
							// With five tokens, temp[3..7] are filled and temp[0..2] stay null,
							// and appending null adds nothing.
							string[] contextPrefix = validRange.Text.Replace(Environment.NewLine, " ").Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
							string[] temp = new string[ContextRangeFinalContextArrayCount];

							int j = ContextRangeFinalContextArrayCount - 1;
							int initialStartingIndex = 0;

							if (contextPrefix.Length > ContextRangeFinalContextArrayCount)
							{
								initialStartingIndex = contextPrefix.Length - ContextRangeFinalContextArrayCount;
							}

							for (int ctr = contextPrefix.Length - 1; ctr >= initialStartingIndex; ctr--)
							{
								temp[j] = contextPrefix[ctr];
								j--;
							}

							contextPrefix = null;

							// Position of the match in the widened text, used below to cut off
							// everything after it.
							int startIndex = validRange.Text.Replace(Environment.NewLine, " ").LastIndexOf(currentMatch.Value);
							
                            // Word 2016 is throwing it off.
							validRange.MoveEnd(WdUnits.wdWord, ContextRangeToNavigateForFirstLevelHTMLBlockParsing);

							// The end is widened by 16 words but kept inside txtRange; the start
							// is unchanged, so startIndex stays valid.
							if (validRange.End > txtRange.End)
								validRange.End = txtRange.End;

							string[] post = new string[ContextRangeFinalContextArrayCount];

							// tempPost is all widened text following the match, with newlines
							// turned into spaces.
							string tempPost = validRange.Text.Replace(Environment.NewLine, " ").Substring(startIndex + currentMatch.Value.Length, validRange.Text.Replace(Environment.NewLine, " ").Length - (startIndex + currentMatch.Value.Length));
							contextPrefix = tempPost.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

							string strContext = string.Empty;
							StringBuilder sb = new StringBuilder();

							for (int ctr = 0; ctr < temp.Length; ctr++)
							{
								sb.Append(temp[ctr]);
								if (ctr < temp.Length - 1)
									sb.Append(" ");
							}

							// The match is located in the trimmed prefix. With prefix "cost was
							// 42", startIndex is 9. The following text is then appended unchanged,
							// and the whole is trimmed into strContext.
							startIndex = sb.ToString().TrimStart().LastIndexOf(currentMatch.Value);
							sb.Append(tempPost);

							strContext = sb.ToString().Trim();

							// Boundary adjustment runs only for single-token matches and may move
							// currentRange, startIndex and previousMatchOffset.
							if (splitValues.Length == 1)
							{
								AdjustTagBoundaries(ref currentRange, strContext, ref startIndex, ref previousMatchOffset, briterelBookMarks);
							}

							WordParagraphNumberItem numItem = null;

							// A failing item constructor skips the match, and txtRange is not
							// advanced for it.
							try
							{
								numItem = new WordParagraphNumberItem(currentRange, strContext, startIndex);
							}
							catch (Exception)
							{
								continue;
							}

							// Only items with a non-empty value are stored, but txtRange advances
							// either way.
							if (!string.IsNullOrEmpty(numItem.Value))
							{
								string paragraphMarkupId = string.Empty;
								string cellMarkupId = string.Empty;

								//----------------------------------------------

								bool startShowHidden = currentRange.Document.Bookmarks.ShowHidden;
								try
								{
									currentRange.Document.Bookmarks.ShowHidden = true;

									if (currentRange.Bookmarks != null && currentRange.Bookmarks.Count > 0)
									{
										foreach (Bookmark foundbookmark in currentRange.Bookmarks)
										{
											// The first bookmark whose range equals currentRange,
											// exactly or by Equals_LooseLogic, gives the paragraph
											// markup id.
											if (foundbookmark.Range.CompareTo(currentRange) == 0 || foundbookmark.Range.Equals_LooseLogic(currentRange))
											{
												var bookMarkID = WordDesignDocument.ConvertBookmarkIdToGuid(foundbookmark.Name);
												paragraphMarkupId = bookMarkID.ToString();
												break;
											}
										}

										if (!string.IsNullOrEmpty(paragraphMarkupId))
										{
											//Check for table cell markup
											if (currentRange.Tables != null && currentRange.Tables.Count == 1)
											{
												// When the value lies in exactly one table, a
												// bookmark spanning that table's whole range gives
												// the cell markup id.
												var tableRange = currentRange.Tables[1].Range;
												if (tableRange.Bookmarks != null && tableRange.Bookmarks.Count > 0)
												{
													foreach (Bookmark foundbookmark in tableRange.Bookmarks)
													{
														if (foundbookmark.Range.Start == tableRange.Start && foundbookmark.Range.End == tableRange.End)
														{
															var bookMarkID = WordDesignDocument.ConvertBookmarkIdToGuid(foundbookmark.Name);
															cellMarkupId = bookMarkID.ToString();
															break;
														}
													}
												}
											}
										}
									}
								}
								finally
								{
									currentRange.Document.Bookmarks.ShowHidden = startShowHidden;
								}

								//----------------------------------------------

								if (!string.IsNullOrEmpty(paragraphMarkupId))
								{
									// Cell-level markup needs both ids; otherwise paragraph-level
									// markup is used, and with no paragraph id no cache is set.
									if (!string.IsNullOrEmpty(cellMarkupId))
									{
										numItem.MyNuggetFolioCache = noteblock.GetCellLevelMarkup(cellMarkupId, paragraphMarkupId);
									}
									else
									{
										numItem.MyNuggetFolioCache = noteblock.GetParagraphLevelMarkup(paragraphMarkupId);
									}
								}

								this.listNumericItems.Add(numItem);
							}

							// The next search starts after this value, and later match indexes are
							// made relative to it: with an offset of 57, a match at 80 gives
							// valuePosition 23.
							txtRange.Start = currentRange.End;
							txtRangeOffset = previousMatchOffset;
						}
					}
				}
			}
			catch (Exception)
			{
				// Intentionally empty.
			}
			finally
			{
				//----------------------------------------------
				if (selectedTxtRange.Document.ShowRevisions != showRevisions)
					selectedTxtRange.Document.ShowRevisions = showRevisions;

				if (selectedTxtRange.Document.ActiveWindow.View.RevisionsView != savedview)
					selectedTxtRange.Document.ActiveWindow.View.RevisionsView = savedview;

				// Restored to the state captured before parsing began.
				if (noteblock.DocumentTrackChanges != saveTrackChanges)
					noteblock.DocumentTrackChanges = saveTrackChanges;

				// Hidden-bookmark display is switched off again only if it was off on entry.
				if (!showBookmarks)
					selectedTxtRange.Document.Bookmarks.ShowHidden = false;
				//----------------------------------------------
			}
		}

		/// <summary>
		/// Appends a start, end and text snapshot of each Briterel bookmark to the given list;
		/// other bookmarks are ignored.
		/// </summary>
		private void FilterBookmarks(Bookmarks bookmarks, ref List<BriterelBookMark> briterelBookMarks)
		{
			foreach (Bookmark b in bookmarks)
			{
				if (WordDesignDocument.IsBriterelBookmark(b))
					briterelBookMarks.Add(new BriterelBookMark(b.Start, b.End, b.Range.Text));
			}
		}

		/// <summary>
		/// When a Briterel bookmark lies inside the range, the range is shrunk to that bookmark.
		/// Otherwise the range is widened to the nearest separators in strContext. valuePosition
		/// and previousMatchOffset are moved by the same amounts.
		/// </summary>
		public void AdjustTagBoundaries(ref Range txtRange, string strContext, ref int valuePosition, ref int previousMatchOffset, List<BriterelBookMark> bookmarks)
		{
			if (bookmarks == null)
			{
				throw new ArgumentNullException(nameof(bookmarks));
			}
			if (txtRange == null)
			{
				throw new ArgumentNullException(nameof(txtRange));
			}
			if (strContext == null)
			{
				throw new ArgumentNullException(nameof(strContext));
			}

			foreach (var briterelBookmark in bookmarks)
			{
				// A bookmark that covers the range exactly leaves everything unchanged.
				if (briterelBookmark.Start == txtRange.Start && briterelBookmark.End == txtRange.End)
					return;

				// The first listed bookmark that is shorter and lies inside the range shrinks the
				// range. For range 100–110 and bookmark 102–108, the start moves +2 and
				// valuePosition +2, then the end moves −2 and previousMatchOffset −2.
				if (briterelBookmark.Text.Length < txtRange.Text.Length)
				{
					if (briterelBookmark.Start >= txtRange.Start && briterelBookmark.End <= txtRange.End)
					{

						int diff = briterelBookmark.Start - txtRange.Start;
						if (diff != 0)
						{
							txtRange.MoveStart(WdUnits.wdCharacter, diff);
							valuePosition = valuePosition + diff;
						}

						diff = (txtRange.End - briterelBookmark.End) * -1;
						if (diff != 0)
						{
							txtRange.MoveEnd(WdUnits.wdCharacter, diff);
							previousMatchOffset = previousMatchOffset + diff;
						}

						return;
					}
				}
			}

			// If the character before the value is not a space, the start moves left to just after
			// the nearest separator. In "abc x42 y" with valuePosition 5, it moves one character,
			// so valuePosition becomes 4.
			if (valuePosition > 0 && strContext.Substring(valuePosition - 1, 1) != " ")
			{
				int diff = -1 * this.FindSpaceOnLeft(strContext.Substring(0, valuePosition));

				if (diff != 0)
				{
					txtRange.MoveStart(WdUnits.wdCharacter, diff);//start is now further to the right.
					valuePosition = valuePosition + diff;
				}
			}

			// If text follows the value and does not begin with a space, the end extends to the
			// next separator; in "42kg, then" it extends by 2, and previousMatchOffset grows by
			// the same.
			if (strContext.Length - valuePosition - txtRange.Text.Length > 0 && strContext.Substring(valuePosition + txtRange.Text.Length, 1) != " ")
			{
				int diff = this.FindSpaceOnRight(strContext.Substring(valuePosition + txtRange.Text.Length, strContext.Length - valuePosition - txtRange.Text.Length));

				if (diff != 0)
				{
					txtRange.MoveEnd(WdUnits.wdCharacter, diff);
					previousMatchOffset = previousMatchOffset + diff;
				}
			}
		}

		/// <summary>
		/// Counts characters back from the end of str until a separator. It returns 0 when str is
		/// empty or ends with one, and the full length when there is none.
		/// </summary>
		private int FindSpaceOnLeft(string str)
		{
			char[] chars = str.ToCharArray();
			int qty = 0;
			for (int i = 0; i < chars.Length; i++)
			{
				foreach (char c in this.WordSeparationCharacters)
				{
					if (chars[chars.Length - i - 1] == c)
					{
						return qty;
					}
				}
				qty++;
			}

			return qty;
		}

		/// <summary>
		/// Counts characters from the start of str until a separator, returning the full length
		/// when there is none.
		/// </summary>
		private int FindSpaceOnRight(string str)
		{
			char[] chars = str.ToCharArray();
			int qty = 0;
			for (int i = 0; i < chars.Length; i++)
			{
				foreach (char c in this.WordSeparationCharacters)
				{
					if (chars[i] == c)
					{
						return qty;
					}
				}
				qty++;
			}

			return qty;
		}

		/// <summary>
		/// Successful matches of the shared word-number regex, ordered by index; the query runs
		/// lazily when enumerated.
		/// </summary>
		private IEnumerable<Match> GenerateReqExMatches(string inputText)
		{
			var regexMatches = WordToNumberConverter.RegexWordDatesAndWordNumbers.Matches(inputText);

			return from m in regexMatches.OfType<Match>() where m.Success orderby m.Index select m;
		}

		#endregion

		/// <summary>
		/// Snapshot of a bookmark's start, end and text taken when filtered; later edits to the
		/// document are not reflected.
		/// </summary>
		public class BriterelBookMark
		{
			public int Start { get; set; }
			public int End { get; set; }
			public string Text { get; set; }

			public BriterelBookMark(int start, int end, string text)
			{
				this.Start = start;
				this.End = end;
				this.Text = text;
			}
		}
	}
}
