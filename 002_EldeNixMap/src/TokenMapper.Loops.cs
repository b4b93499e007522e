using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Data;
using System.Linq;
using EldeNix.Utils;

namespace EldeNix.Map
{
	public partial class TokenMapper : ITokenMapper
	{
		#region Loop Methods
		/// <summary>
		/// Looks up the loop by Title and passes its Id to the int overload, which is not shown
		/// here. It returns -1 when no title matches.
		/// </summary>
		public int GetParentLoopId(string LoopName)
		{
			try
			{
				foreach (LoopTableEntry oTable in loopTables)
				{
					if (oTable.Title == LoopName)
					{
						return GetParentLoopId(oTable.Id);
					}
				}
				return -1;
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("GetParentLoopId(LoopName)", Ex); }
		}

		private bool BelongsToParentLoop(LoopTableEntry LoopToCheck, int LoopId, int LoopIndex)
		{
			try
			{
				LoopTableEntry oCurrentLoop = LoopToCheck;
				// Walks up the parent chain until it meets LoopId. It returns false when the chain
				// ends without a match.
				while (oCurrentLoop.Id != LoopId)
				{
					oCurrentLoop = (LoopTableEntry)oCurrentLoop.ParentTable;
					if (oCurrentLoop == null) { return false; }
				}
				// The loop is counted as belonging only when the ancestor with that id is
				// positioned on LoopIndex.
				return (oCurrentLoop.RowIndex == LoopIndex);
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("BelongsToParentLoop", Ex); }
		}

		public int SetLoopIndex(int LoopID, int LoopIndex, bool RefreshChildren)
		{
			LoopTableEntry oLoopEntry = null;
			try
			{
				//find the loop exact loop instance by Id (not Name)
				foreach (LoopTableEntry oTable in loopTables)
				{
					if (oTable.Id == LoopID)
					{
						oLoopEntry = oTable;
						break;
					}
				}
				if (oLoopEntry == null) { return -1; }

                // Loop 0 is a special case: the parent is reset to row 0 without refreshing its
                // children, and this loop's RowIndex is forced to -1 so that it is always
                // reselected below.
                if (LoopID == 0)
                {
                    SetLoopIndex(oLoopEntry.ParentTable.Id, 0, false);
                    oLoopEntry.RowIndex = -1;
                }
				// A RowIndex of -1 means the loop has no row selected yet. Loops with an id of
				// zero or less that have no rows get an empty row first, so Select always has a
				// row to work on.
				if (oLoopEntry.RowIndex == -1)
				{
					if (oLoopEntry.Id <= 0 && oLoopEntry.Table.Rows.Count == 0) { oLoopEntry.AddRow(); }
					oLoopEntry.Select();
				}
				// An index at or beyond RowCount is not stored, so the loop keeps its current
				// position; callers pass values from 0 to RowCount - 1.
				if (LoopIndex < oLoopEntry.RowCount) { oLoopEntry.RowIndex = LoopIndex; }

				//not sure this is required, but I'll leave it in for now
				if(RefreshChildren)
				{
					foreach(LoopTableEntry oTable in loopTables)
					{
						if(oTable.ParentTable == oLoopEntry)
						{
							oTable.RowIndex = -1;
							SetLoopIndex(oTable.Id, 0);
						}
					}
				}
				// The active loop changes only when the loop id is found; an unknown id returns -1
				// and leaves it as it was.
				oActiveLoopTable=oLoopEntry;
				//LoopEntry rather than LoopIndex for 'set'
				return oLoopEntry.RowIndex;
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("SetLoopIndex(LoopID, LoopIndex, RefreshChildren)", Ex); }
		}

		public int SetLoopIndex(int LoopID, int LoopIndex)
		{
			//default behaviour is to refresh the children (ex. after 
			//adding a new block of similar tokens)
			return SetLoopIndex(LoopID, LoopIndex, true);
		}

		public int SetLoopIndex(string LoopName, int LoopIndex)
		{
			try
			{
				foreach (LoopTableEntry oTable in loopTables)
				{
					if (oTable.Name == LoopName)
					{
						return SetLoopIndex(oTable.Id, LoopIndex);
					}
				}
				return -1;
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("SetLoopIndex(LoopName, LoopIndex)", Ex); }
		}

		public int SetLoopIndexByTitle(string LoopTitle, int LoopIndex)
		{
			try
			{
				foreach (LoopTableEntry oTable in loopTables)
				{
					if (oTable.Title == LoopTitle)
					{
						return SetLoopIndex(oTable.Id, LoopIndex);
					}
				}
				return -1;
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("SetLoopIndexByTitle", Ex); }
		}

		public int SetLoopIndexByIdentity(int LoopId, int Identity)
		{
			LoopTableEntry oLoopEntry = null;
			try
			{
				//find the loop exact loop instance by Id (not Name)
				foreach (LoopTableEntry oTable in loopTables)
				{
					if (oTable.Id == LoopId)
					{
						oLoopEntry = oTable;
						break;
					}
				}
				if (oLoopEntry == null) { return -1; }

				// Each pass either returns or drops one deleted or detached row from Rows,
				// Identity and ParentIdentity together, so the three lists stay the same length
				// and the loop ends when no stale match is left.
				do
				{
					int iIndex=oLoopEntry.Identity.IndexOf(Identity);
					if(iIndex >=0)
					{
						//found it
						//unless it's deleted or contains original data (can't revert)
						DataRowState state=(DataRowState) oLoopEntry.Rows[iIndex].RowState;
						// A deleted or detached row still sits in the cached lists; it is dropped
						// from all three lists and the search repeats instead of pointing the loop
						// at a row that no longer holds data.
						if(state == DataRowState.Deleted || state == DataRowState.Detached)
						{
							oLoopEntry.Rows.RemoveAt(iIndex);
							oLoopEntry.Identity.RemoveAt(iIndex);
							oLoopEntry.ParentIdentity.RemoveAt(iIndex);
						}
						else
						{
							return SetLoopIndex(oLoopEntry.Id, iIndex);
						}
					}
					else
					{
						// The identity is not among the rows loaded for the current parent row, so
						// the parent has to be moved to the row that owns it before the child can
						// be found.
						if (oLoopEntry.ParentTable == null) { return -1; }
						//find the correct parent first
						//Identity of parent
						DataRow[] identityMatch = oLoopEntry.Table.Select(string.Format("{0}={1}",
							oLoopEntry.IdentityField,Identity.ToString())
							);
						if(identityMatch == null || identityMatch.Length == 0) {return -1;}

						// The parent is repositioned first, which reloads this loop's rows for
						// that parent; only then can IndexOf find the child.
						if(SetLoopIndexByIdentity(oLoopEntry.ParentTable.Id,
							Convert.ToInt32(
							identityMatch[0][((LoopTableEntry)oLoopEntry.ParentTable).IdentityField]))
							!= -1)
						{
							//now that the parent is correct
							//we can find the correct child
							iIndex=oLoopEntry.Identity.IndexOf(Identity);
							// Stale rows matching the identity are removed one by one until a live
							// row is found or none is left.
							while(iIndex >=0)
							{
								DataRowState state=oLoopEntry.Rows[iIndex].RowState;
								if(state == DataRowState.Deleted || state == DataRowState.Detached)
								{
									oLoopEntry.Rows.RemoveAt(iIndex);
									oLoopEntry.Identity.RemoveAt(iIndex);
									oLoopEntry.ParentIdentity.RemoveAt(iIndex);
									iIndex=oLoopEntry.Identity.IndexOf(Identity);
								}
								else
								{
									return SetLoopIndex(oLoopEntry.Id, iIndex);								
								}
							}
						}
						return -1;
					}					
				}while(true);
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("SetLoopIndexByIdentity(LoopId, Identity)", Ex); }
		}

		public int SetLoopIndexByIdentity(string LoopName, int Identity)
		{
			try
			{
				foreach (LoopTableEntry oTable in loopTables)
				{
					if (oTable.Name == LoopName)
					{
						return SetLoopIndexByIdentity(oTable.Id, Identity);
					}
				}
				return -1;
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("SetLoopIndexByIdentity(LoopName, Identity)", Ex); }
		}

		public int GetLoopIndex(int LoopID)
		{
			try
			{
				foreach (LoopTableEntry oTable in loopTables)
				{
					if (oTable.Id == LoopID)
					{
						return oTable.RowIndex;
					}
				}
				return -1;
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("GetLoopIndex(LoopID)", Ex); }
		}

		public int GetLoopIndex(string LoopName)
		{
			try
			{
				foreach (LoopTableEntry oTable in loopTables)
				{
					if (oTable.Name == LoopName)
					{
						return GetLoopIndex(oTable.Id);
					}
				}
				return -1;
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("GetLoopIndex(LoopName)", Ex); }
		}

		public int GetLoopIndexByTitle(string LoopTitle)
		{
			try
			{
				foreach (LoopTableEntry oTable in loopTables)
				{
					if (oTable.Title == LoopTitle)
					{
						return GetLoopIndex(oTable.Id);
					}
				}
				return -1;
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("GetLoopIndexByTitle(LoopTitle)", Ex); }
		}

		public bool IsLoopEmpty(int LoopID)
		{
			ILoopTableEntry oLoopEntry = FindLoop(LoopID);
			return oLoopEntry == null || ((LoopTableEntry)oLoopEntry).IsRowEmpty();
		}

		// Accepts the current row for all tokens in the loop
		public void CommitLoop(int LoopID)
		{
			ILoopTableEntry oLoopEntry = FindLoop(LoopID);
			if (oLoopEntry != null) { ((LoopTableEntry)oLoopEntry).CommitRow(); }
		}

		public void DeleteLoop(int LoopID, int LoopIndex)
		{
			try
			{
				// Positioning first loads this loop's rows for the current parent; if the row does
				// not exist, RowIndex differs and nothing is deleted.
				SetLoopIndex(LoopID, LoopIndex);
				foreach (LoopTableEntry oLoopEntry in loopTables)
				{
					if(oLoopEntry.Id == LoopID)
					{
						if (oLoopEntry.RowIndex != LoopIndex) { break; }
						//delete all the children
						foreach (LoopTableEntry childLoop in loopTables)
						{
							if(childLoop.ParentTable == oLoopEntry)
							{
								// Row 0 is always deleted, because each deletion shifts the
								// remaining rows down. Children go before the parent row so that
								// no orphaned child rows are left behind.
								while(childLoop.RowCount > 0)
								{
									//always go for the first instance to
									//avoid messing us the indexes
									DeleteLoop(childLoop.Id, 0);
								}
							}
						}
					    //delete the loop
						//this has to be done 'manually' rather than
						//LoopTable.Rows.Remove() to ensure that any
						//child rows (tokens) are also deleted
						oLoopEntry.Table.Rows.Remove(oLoopEntry.Rows[oLoopEntry.RowIndex]);
						//set the current position to the parent token
						//the select the current one
						if(oLoopEntry.ParentTable == null) {break;}
						// Reselecting the parent reloads this loop's rows without the deleted one.
						// After that the original index is reapplied, which may now point at the
						// next row; past the end it is not stored, and the loop keeps its row.
						SetLoopIndex(oLoopEntry.ParentTable.Id,
							((LoopTableEntry)oLoopEntry.ParentTable).RowIndex);
						//reset the positions
						SetLoopIndex(LoopID, LoopIndex);
						break;
					}
				}
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("DeleteLoop(LoopID, LoopIndex)", Ex); }
		}

		public void AddLoop(int LoopID, bool ForceAdd, bool AddChildren)
		{
			try
			{
				foreach (LoopTableEntry oLoopEntry in loopTables)
				{
					if (oLoopEntry.Id == LoopID)
					{
						//Add the parent loop first
						//ensures integrity between hierarchical loops
						//specifically here for Ack
						if (oLoopEntry.ParentTable != null && GetLoopCount(((LoopTableEntry)oLoopEntry.ParentTable).Id) == 0)
						{
							AddLoop(((LoopTableEntry)oLoopEntry.ParentTable).Id, ForceAdd);
						}

						DataRow newRow = oLoopEntry.AddRow();
						// Required children get a row of their own, along with their required
						// descendants. Children with a negative id always get a row, but without
						// their own children.
						foreach (LoopTableEntry oChildLoop in loopTables)
						{
							if (AddChildren && oChildLoop.ParentTable == oLoopEntry && oChildLoop.Required)
							{
								AddLoop(oChildLoop.Id, false);
							}
							else if (oChildLoop.ParentTable == oLoopEntry && oChildLoop.Id < 0)
							{
								//slightly different here: default values 
								//for tables from error tokens
								AddLoop(oChildLoop.Id, false, false);
							}
						}

						//set the default values for all columns 
						//comtaining '@' - ie. value must be retrieved
						foreach (TokenTableEntry token in oLoopEntry.Tokens)
						{
							string value = ((object)token.Column.DefaultValue).ToString();
							if (value.Length > 1 && value.StartsWith("@"))
							{
								int tokenId = Conversions.StrToInt(value.Substring(1));
								if (tokenId > 0)
								{
									newRow[token.ColumnIndex] = GetValue(tokenId);
								}
							}
						}

						// With ForceAdd the row is flagged as modified even though none of its
						// values have been edited yet.
						if (ForceAdd)
						{
							//.net doesn't update the row state until the
							//row is modified so we configure it ourselves
							oLoopEntry.RowIsModified = true;
						}
						break;
					}
				}
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("AddLoop(LoopID, ForceAdd)", Ex); }
		}

		public void AddLoop(int LoopID, bool ForceAdd)
		{
			AddLoop(LoopID, ForceAdd, true);
		}

		public void AddLoop(string LoopName, bool ForceAdd)
		{
			try
			{
				foreach (LoopTableEntry oTable in loopTables)
				{
					if (oTable.Title == LoopName)
					{
						AddLoop(oTable.Id, ForceAdd);
						return;
					}
				}
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("AddLoop(LoopName, ForceAdd)", Ex); }
		}

		public void AddLoop(int LoopID) { AddLoop(LoopID, true, true); }

		public void AddLoop(string LoopName) { AddLoop(LoopName, true); }

		public int GetLoopCount(int LoopID)
		{
			try
			{
				foreach (LoopTableEntry oTable in loopTables)
				{
					if (oTable.Id == LoopID) { return oTable.RowCount; }
				}
				return 0;
			}
			catch (Exception Ex) { throw new TokenMapperException("GetLoopCount(LoopID)", Ex); }
		}

		public int GetLoopCount(string LoopName)
		{
			try
			{
				foreach (LoopTableEntry oTable in loopTables)
				{
					if (oTable.Title == LoopName) { return GetLoopCount(oTable.Id); }
				}
				return 0;
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("GetLoopCount(LoopName)", Ex); }
		}

		public int GetLoopTotalCount(int LoopID)
		{
			try
			{
				foreach (LoopTableEntry oTable in Loops)
				{
					// Counts every row in the underlying DataSet table, across all parent rows,
					// whereas RowCount counts only the rows loaded for the current parent.
					if (oTable.Id == LoopID) { return DataSet.Tables[oTable.Name].Rows.Count; }
				}
				return 0;
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("GetLoopTotalCount(LoopID)", Ex); }
		}

		public int GetAdjustedParentLoop(int TokenID)
		{
			try
			{
				TokenTableEntry tokenInfo = (TokenTableEntry) FindToken(TokenID);
				if (tokenInfo == null) { return -1; }
				// Walks back from the token's segment to the nearest looping segment at the same
				// or a shallower level with a positive loop id. It returns 0 when there is none
				// and -1 when the token or segment is unknown.
				int segIndex = GetSegmentIndex(tokenInfo.Segment);
				if (segIndex == -1) { return -1; }
				int talkingLevel = segmentTable[segIndex].LoopLevel;
				for (; segIndex >= 0; segIndex--)
				{
					if (segmentTable[segIndex].LoopFlag 
						&& segmentTable[segIndex].LoopLevel <= talkingLevel
						&& segmentTable[segIndex].LoopID > 0)
						{
							break;
						}
				}
				if (segIndex < 0) {return 0;}
				return segmentTable[segIndex].LoopID;
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("GetAdjustedParentLoop(TokenID)", Ex); }
		}

		#endregion

		#region Token Navigation Methods
		/// <summary>
		/// Finds the first token that appears in the flat file
		/// </summary>
		public void FirstDataItem()
		{
			try
			{
				SetLoopIndex(0,0);
				// Works on the root loop at index 0 after positioning it on row 0.
				iActiveTokenId = ((LoopTableEntry)loopTables[0]).FirstTokenId;
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("FirstDataItem", Ex); }
		}

		public void NextDataItem()
		{
			try
			{
				TokenTableEntry oTokenEntry = (TokenTableEntry)tokenTable[iActiveTokenId];
				if (oTokenEntry != null)
				{
					// Order of the search: the next token in the same row, then the first child
					// loop with rows, then the next row of this loop, then a sibling loop with
					// rows, then the next row of an ancestor. An active token id of 0 marks the
					// end.
					if (oTokenEntry.Id != ((LoopTableEntry)oTokenEntry.LoopTable).LastTokenId)
					{
						//move to the next token on the same loop
						iActiveTokenId = oTokenEntry.NextId;
						return;
					}
					else
					{
						//look for next child loop with Rows to index
						int iTempIdx = ((LoopTableEntry)oTokenEntry.LoopTable).ThisIndex;
						while ((iTempIdx + 1) < loopTables.Count)
						{
							iTempIdx += 1;
							// This relies on loopTables being in file order, with children listed
							// after their parent.
							if (((LoopTableEntry)(loopTables[iTempIdx])).ParentTable.Path == oTokenEntry.LoopTable.Path
									&& ((LoopTableEntry)(loopTables[iTempIdx])).RowCount > 0)
							{
								iActiveTokenId = ((LoopTableEntry)(loopTables[iTempIdx])).FirstTokenId;
								return;
							}
						}

						//next child loop - look for item with more rows
						iTempIdx = ((LoopTableEntry)oTokenEntry.LoopTable).ThisIndex;
						if (((LoopTableEntry)loopTables[iTempIdx]).RowIndex < (((LoopTableEntry)loopTables[iTempIdx]).RowCount - 1))
						{
							SetLoopIndex(loopTables[iTempIdx].Id, ((LoopTableEntry)loopTables[iTempIdx]).RowIndex + 1);
							iActiveTokenId = ((LoopTableEntry)loopTables[iTempIdx]).FirstTokenId;
							return;
						}

						//next sibling loop
						iTempIdx = ((LoopTableEntry)oTokenEntry.LoopTable).ThisIndex;
						if (oTokenEntry.LoopTable.ParentTable != null)
						{
							while ((iTempIdx + 1) < loopTables.Count)
							{
								iTempIdx += 1;
								if (((LoopTableEntry)(loopTables[iTempIdx])).ParentTable.Path == oTokenEntry.LoopTable.ParentTable.Path
										&& ((LoopTableEntry)(loopTables[iTempIdx])).RowCount > 0)
								{
									iActiveTokenId = ((LoopTableEntry)(loopTables[iTempIdx])).FirstTokenId;
									return;
								}
							}
						}

						//Sibling with more rows
						iTempIdx = ((LoopTableEntry)oTokenEntry.LoopTable).ThisIndex;
						// Steps backwards through loopTables until it reaches a loop with no
						// parent, so the root loop (index 0) is the lower bound.
						while (loopTables[iTempIdx].ParentTable != null)
						{
							iTempIdx -= 1;
							if (((LoopTableEntry)loopTables[iTempIdx]).RowIndex < (((LoopTableEntry)loopTables[iTempIdx]).RowCount - 1))
							{
								SetLoopIndex(loopTables[iTempIdx].Id,((LoopTableEntry)loopTables[iTempIdx]).RowIndex + 1);
								iActiveTokenId = ((LoopTableEntry)loopTables[iTempIdx]).FirstTokenId;
								return;
							}
						}
					}
				}
				//didn't find a new loop-end of the line
				iActiveTokenId = 0;
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("NextDataItem", Ex); }
		}

		public void CopyTemplateLoop(int LoopID)
		{
		}

		public void CopyTemplateLoop(string LoopName)
		{
			try
			{
				foreach (LoopTableEntry oLoopEntry in loopTables)
				{
					if (oLoopEntry.Title == LoopName)
					{
						CopyTemplateLoop(oLoopEntry.Id);
						break;
					}
				}
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("CopyTemplateLoop(LoopName)", Ex); }
		}
		#endregion
		#region Token Lookup Methods
		/// <summary>
		/// Finds a loop table given the loop ID
		/// </summary>
		/// <param name="LoopId">
		/// The ID of the loop to find
		/// </param>
		/// <returns>
		/// The loop table
		/// </returns>
		public ILoopTableEntry FindLoop(int LoopId)
		{
			try
			{
				foreach (ILoopTableEntry oLoopEntry in loopTables)
				{
					if (oLoopEntry.Id == LoopId) { return oLoopEntry; }
				}
				return null;
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("FindLoop(LoopId)", Ex); }
		}

		/// <summary>
		/// Finds a loop table given the loop name
		/// </summary>
		/// <param name="LoopName">
		/// The name of the loop to find
		/// </param>
		/// <returns>
		/// The loop table
		/// </returns>
		public ILoopTableEntry FindLoop(string LoopName)
		{
			try
			{
				foreach (ILoopTableEntry oLoopEntry in loopTables)
				{
					if (oLoopEntry.Name == LoopName) { return oLoopEntry; }
				}
				return null;
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("FindLoop(LoopName)", Ex); }
		}

		/// <summary>
		/// Finds a loop table given the loop title
		/// </summary>
		/// <param name="LoopTitle">
		/// The title of the loop to find
		/// </param>
		/// <returns>
		/// The loop table
		/// </returns>
		public LoopTableEntry FindLoopByTitle(string LoopTitle)
		{
			try
			{
				foreach (LoopTableEntry oLoopEntry in loopTables)
				{
					if (oLoopEntry.Title == LoopTitle) { return oLoopEntry; }
				}
				return null;
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("FindLoopByTitle(LoopTitle)", Ex); }
		}

		/// <summary>
		/// Finds a token given the token ID
		/// </summary>
		/// <param name="TokenId">
		/// The ID of the token to find
		/// </param>
		/// <returns>
		/// The token
		/// </returns>
		public ITokenTableEntry FindToken(int TokenId)
		{
			ITokenTableEntry oTokenEntry = null;
			try
			{
				if (tokenTable.ContainsKey(TokenId))
				{
					oTokenEntry = (ITokenTableEntry)tokenTable[TokenId];
				}

				return oTokenEntry;
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("FindToken(TokenId)", Ex); }
		}

		/// <summary>
		/// Finds a token given the token ID as a string.
		/// </summary>
		/// <param name="TokenId">
		/// The ID of the token to find, may be prefixed with "T".
		/// </param>
		/// <returns>
		/// The token.
		/// </returns>
		public TokenTableEntry FindToken(string TokenId)
		{
			try
			{
				// Accepts ids such as "T25" or "25". Any parse failure, including a null string,
				// returns null instead of throwing.
				if (TokenId.StartsWith("T"))
				{
					return (TokenTableEntry) FindToken(Convert.ToInt32(TokenId.Substring(1)));
				}
				else
				{
					return (TokenTableEntry) FindToken(Convert.ToInt32(TokenId));
				}
			} catch
			{
				return null;
			}
		}
		/// <summary>
		/// Finds the token that follows this one in an ack or response
		/// </summary>
		public TokenTableEntry FindNextToken(TokenTableEntry TokenInfo)
		{
			try
			{
				if (TokenInfo == null) { return null; }
				TokenTableEntry nextToken = (TokenTableEntry) FindToken(TokenInfo.NextId);
				if (nextToken != null 
					&& TokenInfo.LoopTable == nextToken.LoopTable)
				{
					return nextToken;
				}
				else
				{
					return null;
				}
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("FindNextToken", Ex); }
		}

		public TokenTableEntry FindNextToken(int TokenId)
		{
			//slightly clunky but best override method 
			//in case a tokenID is passed in
			return FindNextToken ((TokenTableEntry) FindToken(TokenId));
		}

		public TokenTableEntry FindNextToken(string TokenId)
		{
			//slightly clunky but best override method 
			//in case a tokenID is passed in
			if(TokenId.StartsWith("T"))
			{
				return FindNextToken (Convert.ToInt32(TokenId.Substring(1)));
			}
			else
			{
				return FindNextToken (Convert.ToInt32(TokenId));
			}		}

		/// <summary>
		/// Determines whether the loop for the current token is empty
		/// </summary>
		/// <param name="TokenId">
		/// The ID of the token to find
		/// </param>
		/// <returns>
		/// True if the loop has data, otherwise false
		/// </returns>
		public bool TokenLoopExists(int TokenId)
		{
			//The token must exist in 
			//the collection, loops must have data
			TokenTableEntry tokenInfo;
			if((tokenInfo = (TokenTableEntry) FindToken(TokenId)) != null)
			{
				LoopTableEntry loopTable = (LoopTableEntry) tokenInfo.LoopTable;
				// True only when the token's loop currently points at an existing row.
				if(loopTable.RowCount > 0 
					&& loopTable.RowIndex >= 0 
					&& loopTable.RowIndex < loopTable.RowCount)
				{
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Determines wether a token belongs to a loop
		/// </summary>
		/// <param name="TokenId">
		/// The ID of the token to find
		/// </param>
		/// <param name="LoopId">
		/// The ID of the loop to look in
		/// </param>
		/// <param name="IncludeParentLoops">
		/// Should it also look in the token's (grand)parent loops?
		/// </param>
		/// <returns>
		/// True if the token is contained in the loop, otherwise false
		/// </returns>
		public bool IsTokenInLoop(int TokenId, int LoopId, bool IncludeParentLoops)
		{
			TokenTableEntry oTokenEntry;
			LoopTableEntry oLoopParent = null;
			bool bResult = false;

			try
			{
				if ((oTokenEntry = (TokenTableEntry) FindToken(TokenId)) != null)
				{
					bResult = (oTokenEntry.LoopTable.Id == LoopId);
					// A loop id of 0 also matches tokens in loop -1.
					if (!bResult && LoopId == 0)
					{
						//Parent loops from Ack are referred to by their negative Ids
						//but we just want the closest parent before the error loops
						bResult = (oTokenEntry.LoopTable.Id == -1);
					}
					if (!bResult && IncludeParentLoops)
					{
						oLoopParent = (LoopTableEntry)oTokenEntry.LoopTable;
						while (oLoopParent.ParentTable != null)
						{
							oLoopParent = (LoopTableEntry)oLoopParent.ParentTable;
							bResult = (oLoopParent.Id == LoopId);
							if (bResult) { break; }
						}
					}
				}

				return bResult;
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("IsTokenInLoop", Ex); }
		}

		/// <summary>
		/// Finds the first token with the specified caption
		/// </summary>
		/// <param name="Caption">
		/// The caption of the token to find
		/// </param>
		/// <param name="ItemsOnly">
		/// Exclude non-printed tokens?
		/// </param>
		/// <returns>
		/// The ID of the token to find; -1 if not found
		/// </returns>
		public int FindTokenByCaption(string Caption, bool ItemsOnly)
		{
			int iTokenId = -1;

			foreach (TokenTableEntry oTokenEntry in tokenTable.Values)
			{
				if (oTokenEntry.Caption == Caption)
				{
					// Returns the first match in tokenTable order. With ItemsOnly set, only tokens
					// that have ItemTranslation set are matched.
					if (!ItemsOnly || (ItemsOnly && ((TokenTableEntry)oTokenEntry).ItemTranslation))
					{
						return oTokenEntry.Id;
					}
				}
			}

			return iTokenId;
		}

		/// <summary>
		/// Finds the first token with the specified caption
		/// </summary>
		/// <param name="Caption">
		/// The caption of the token to find
		/// </param>
		/// <returns>
		/// The ID of the token to find; -1 if not found
		/// </returns>
		public int FindTokenByCaption(string Caption)
		{
			return FindTokenByCaption(Caption, false);
		}

		public int FindTokenByFunction(TokenFunctionality func)
        {
            try
            {
				int index = functionTokens.IndexOfKey(func);

				if (index != -1)
					return functionTokens.Values[index].Id;
				else
					return -1;
            }
            catch (TokenMapperException Ex) { throw; }
            catch (Exception Ex) { throw new TokenMapperException("FindTokenByFunction", Ex); }
        }

		public IEnumerable<int> IterateTokensByFunction(TokenFunctionality func, bool bIterateAckMapper = false)
		{
			// Execution is deferred, so the ack mapper is chosen when enumeration starts and not
			// when the method is called.
			TokenMapper mapper = bIterateAckMapper ? oAckMapper : this;

			foreach (var token in mapper.Tokens.Values)
			{
				var tokenInfo = token as TokenTableEntry;

				if (tokenInfo != null && tokenInfo.Functionality == func)
				{
					yield return tokenInfo.Id;
				}
			}
		}

		/// <summary>
		/// Returns the token ID of the first token with the specified functionality
		/// </summary>
		/// <returns>
		/// The ID of the token to find; -1 if not found
		/// </returns>
		public int FindTokenByFunction(TokenFunctionality func, int iGroup)
		{
			try
			{
				// Returns the first token in table order that matches both the group and the
				// functionality.
				var token = tokenTable.Values
					.Where(entry => entry.Group == iGroup && ((TokenTableEntry)entry).Functionality == func)
					.FirstOrDefault();

				if (token != null)
					return token.Id;
				else
					return -1;
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("FindTokenByFunction", Ex); }
		}

		/// <summary>
		/// Finds the functionality that a given token has (if any)
		/// </summary>
		/// <param name="TokenId">
		/// The ID of the token to examine
		/// </param>
		/// <returns>
		/// The token functionality, if any
		/// </returns>
		public TokenFunctionality FindFunctionByToken(int TokenId)
		{
			try
			{
				if (tokenTable.ContainsKey(TokenId))
				{
					return ((TokenTableEntry)tokenTable[TokenId]).Functionality;
				}
				return TokenFunctionality.Undefined;
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("FindFunctionByToken", Ex); }
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// Determines whether a token is a child of another token
		/// </summary>
		/// <param name="ParentTokenId">
		/// The ID of the parent token to find
		/// </param>
		/// <param name="ChildTokenId">
		/// The ID of the child token to find
		/// </param>
		/// <returns>
		/// True if the parent contains the child, otherwise false
		/// </returns>
		public bool IsChildToken(int ParentTokenId, int ChildTokenId)
		{
			try
			{
				TokenTableEntry oParentToken = (TokenTableEntry) FindToken(ParentTokenId);
				TokenTableEntry oTokenEntry = (TokenTableEntry) FindToken(ChildTokenId);
				if (oParentToken == null || oTokenEntry == null) { return false; }
				// This is a prefix match on loop paths, so a token in the same loop counts as a
				// child as well.
				return oTokenEntry.LoopTable.Path.StartsWith(oParentToken.LoopTable.Path);
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("IsChildToken", Ex); }
		}

		public bool IsVariableToken(int TokenId)
		{
			// The range of variable token ids depends on TokenVersion: 1000 to 1999 for version
			// "1", and 500 to 999 otherwise.
			if (TokenVersion == "1")
			{
				return (TokenId >= 1000 && TokenId <= 1999);
			}
			else
			{
				return (TokenId >= 500 && TokenId <= 999);
			}
		}

		public string GetDefaultValue(TokenTableEntry tokenInfo)
		{
			string strValue = "";
			try
			{
				if (tokenInfo != null)
				{
					strValue = ((LoopTableEntry)tokenInfo.LoopTable).Table.Columns[tokenInfo.ColumnIndex].DefaultValue.ToString();
					// Defaults for these formats are stored as codes and shown as display values.
					// If no display value is found, the raw code is returned.
					if (tokenInfo.DataType == DataFormat.Numeric || tokenInfo.DataType == DataFormat.Code
						|| tokenInfo.DataType == DataFormat.ItemCode || tokenInfo.DataType == DataFormat.Boolean)
					{
						//Convert from Code to Value
						string strDisplayValue = GetDisplayValue(tokenInfo, strValue);
						if (strDisplayValue != null) { strValue = strDisplayValue; }
					}
				}
				return strValue;
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("GetDefaultValue", Ex); }
		}

		public string GetDefaultValue(int TokenId)
		{
			return GetDefaultValue((TokenTableEntry)FindToken(TokenId));
		}

		public void SetDefaultValue(TokenTableEntry tokenInfo, string value)
		{
			try
			{
				if (tokenInfo != null)
				{
					// A display value is stored as its code. A value that is already a valid code
					// is kept as it is, and anything else becomes empty.
					if (tokenInfo.DataType == DataFormat.Numeric || tokenInfo.DataType == DataFormat.Code
						||  tokenInfo.DataType == DataFormat.ItemCode || tokenInfo.DataType == DataFormat.Boolean)
					{
						//Convert Value to Code for actual storage
						string strCode = GetLookupValue(tokenInfo, value);
						if (strCode != null) { value = strCode; }
						else
						{
							//Unknown value: clear it unless it is already a valid code
							string strDisplayValue = GetDisplayValue(tokenInfo, value);
							if (strDisplayValue == null) { value = ""; }
						}
					}
					((LoopTableEntry)tokenInfo.LoopTable).Table.Columns[tokenInfo.ColumnIndex].DefaultValue = value;
				}
			}
			catch (TokenMapperException Ex) { throw; }
			catch (Exception Ex) { throw new TokenMapperException("SetDefaultValue", Ex); }
		}

		public void SetDefaultValue(int TokenId, string value)
		{
			SetDefaultValue((TokenTableEntry)FindToken(TokenId), value);
		}

		public bool GetUserManditory(TokenTableEntry tokenInfo)
		{
			if (tokenInfo != null)
			{
				return tokenInfo.UserManditory;
			}
			return false;
		}

		public bool GetUserManditory(int TokenId)
		{
			return GetUserManditory((TokenTableEntry)FindToken(TokenId));
		}

		public void SetUserManditory(TokenTableEntry tokenInfo, bool Manditory)
		{
			if (tokenInfo != null)
			{
				tokenInfo.UserManditory = Manditory;
			}
		}

		public void SetUserManditory(int TokenId, bool Manditory)
		{
			SetUserManditory((TokenTableEntry)FindToken(TokenId), Manditory);
		}

		public string GetUserDefault(TokenTableEntry tokenInfo)
		{
			if (tokenInfo != null)
			{
				if (tokenInfo.UserDefault != null)
				{
					return tokenInfo.UserDefault;
				}
			}
			return "";
		}

		public string GetUserDefault(int TokenId)
		{
			return GetUserDefault((TokenTableEntry)FindToken(TokenId));
		}

		public void SetUserDefault(TokenTableEntry tokenInfo, string Default)
		{
			if (tokenInfo != null)
			{
				string defaultValue = tokenInfo.PartnerDefault;
				// The partner default may point at another token through "@N". It is resolved
				// first so that the comparison is made against the actual value.
				if (defaultValue.Length > 1 && defaultValue.StartsWith("@"))
				{
					int tokenId = Conversions.StrToInt(defaultValue.Substring(1));
					if (tokenId > 0)
					{
						defaultValue = GetValue(tokenId);
					}
				}
				// A null UserDefault means no override is in place, so picking the partner value
				// clears the override. The column default is updated in both cases.
				if (Default == defaultValue)
				{
					//user default back to that set by partner
					tokenInfo.UserDefault = null;
				}
				else
				{
					tokenInfo.UserDefault = Default;
				}
				SetDefaultValue(tokenInfo, Default);
			}
		}

		public void SetUserDefault(int TokenId, string Default)
		{
			SetUserDefault((TokenTableEntry)FindToken(TokenId), Default);
		}

		public string GetSpecialValue(int TokenId)
		{
			switch ((SpecialTokens)TokenId)
			{
				case SpecialTokens.Discount:
					return CreateDiscountTerms();

				case SpecialTokens.Date:
					//date with zero padded year and month			
					string strDatePattern = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
					// Single-letter month and day are widened to two letters and the year to four.
					// For example, "M/d/yy" becomes "MM/dd/yyyy".
					if (strDatePattern.Contains("M") && !strDatePattern.Contains("MM")) { strDatePattern = strDatePattern.Replace("M", "MM"); }
					if (strDatePattern.Contains("d") && !strDatePattern.Contains("dd")) { strDatePattern = strDatePattern.Replace("d", "dd"); }
					if (strDatePattern.Contains("yyyyy")) { strDatePattern = strDatePattern.Replace("yyyyy", "yyyy"); }
					else if (strDatePattern.Contains("yyy") && !strDatePattern.Contains("yyyy")) { strDatePattern = strDatePattern.Replace("yyy", "yyyy"); }
					else if (strDatePattern.Contains("yy") && !strDatePattern.Contains("yyyy")) { strDatePattern = strDatePattern.Replace("yy", "yyyy"); }
					return System.DateTime.Now.ToString(strDatePattern);

				case SpecialTokens.Time:
					// Always a 12-hour clock with AM/PM, whatever the culture.
					return System.DateTime.Now.ToString("hh:mm tt");

				case SpecialTokens.RemoteContact:
					return PartnerName;

				case SpecialTokens.LocalContact:
					return EPPName;

				case SpecialTokens.NewLine:
					return "\r\n";

				case SpecialTokens.Comma:
					return ",";

				case SpecialTokens.Name:
					return TransactionName;

				case SpecialTokens.EBVersion:
					return Version;

				case SpecialTokens.TransType:
					return TransType;

				case SpecialTokens.AbbrEPPName:
					string epp = EPPName; int pos;
					// Cuts the name at the parenthesis and also drops the character just before
					// it, which is the space in "Name (x)". A name that starts with "(" has pos 0,
					// which makes Substring throw.
					if ((pos = epp.IndexOf('(', 0)) >= 0)
					{
						//strip off from open parenthesis
						epp = epp.Substring(0, pos - 1);
					}
					return epp;

				case SpecialTokens.PrintTitle:
					return PrintTitle;

				case SpecialTokens.ExportFormat:
					return ExportFormat;

				// Ids that are not special tokens give an empty string.
				default:
					return "";
			}
		}

		#endregion
	}
}
