/*
 * Copies a source mapper's loop data into a destination mapper and then reshapes the destination's
 * rows. CreateTurnaround stores its flags in this mapper's fields and starts FillTokens.
 * FillTokens and HandleChildren then recurse through the loop tree depth first. Each row is filled
 * by CopyTokens, optionally split into packs through item translation, and closed by CommitRow.
 * TransformData spreads a row's grouped values onto cloned rows, and ConsolidateData merges rows
 * whose key tokens match. UpdateMapData swaps in new map data, either patching the client data or
 * rebuilding it through a fresh mapper in upgrade mode.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using EldeNix.Utils;

namespace EldeNix.Map
{
  public partial class TokenMapper : ITokenMapper
  {
    /// <summary>
    /// For each loop marked Transform, visits every traced row and, for each Primary trigger with a
    /// value, clones the row once and writes that group's values onto the clone. Afterwards it
    /// blanks the moved values on the original row. Example: a row whose two groups both have a
    /// nonempty primary ends with two clones, one per group, and the original keeps only its Copy
    /// values.
    /// </summary>
    private void TransformData()
    {
      bool cloneRow;
      DataRow sourceRow;
      int rowIndex;
      string value;
      List<TokenTableEntry> transformedTokens = new List<TokenTableEntry>();

      // Both the transformation flag and the mapper setting must be on; otherwise the method does
      // nothing.
      if (!Transform || !UseTransformation)
        return;

      if (OnDebug != null)
        OnDebug(this, new TokenMapperEventArgs(string.Format("Starting Transformation: {0}", DateTime.Now)));

      GC.Collect();
      GC.WaitForPendingFinalizers();

      // ReadOnly is saved and cleared so SetValue can write, and it is restored on the normal path
      // and in both catch paths.
      bool readOnly = ReadOnly;
      try
      {
        ReadOnly = false;
        foreach (LoopTableEntry loop in loopTables)
        {
          if (!loop.Transform)
            continue;

          LoopTraceSet(loop.Id);
          while (!LoopTraceEof())
          {
            // Holds only the tokens moved out of the current source row, so it is reset for each
            // row.
            transformedTokens.Clear();
            // The source row index is captured before any cloning, because cloning moves
            // loop.RowIndex to the new last row; it is needed to return to the original row at the
            // end.
            rowIndex = loop.RowIndex;
            sourceRow = loop.Rows[rowIndex];

            foreach (TokenTableEntry trigger in tokenTable.Values)
            {
              // Skips triggers on other loops, non-Primary triggers, and triggers whose cell in
              // this row is empty, so an empty primary produces no clone for its group.
              if (trigger.LoopTable != loop || trigger.TransformationType != TransformationType.Primary || sourceRow[trigger.ColumnIndex].ToString().Length == 0)
                continue;

              // Reset per trigger so each group gets its own clone, created lazily on the first
              // nonempty value; a group whose values are all empty adds no row.
              cloneRow = true;
              foreach (TokenTableEntry token in loop.Tokens)
              {
                // Only tokens in the trigger's group that are in use take part.
                if (token.Group != trigger.Group || !token.IsUsed)
                  continue;

                switch (token.TransformationType)
                {
                  case TransformationType.Primary:
                  case TransformationType.Secondary:
                    try
                    {
                      value = sourceRow[token.Column].ToString();
                      if (value.Length > 0)
                      {
                        if (cloneRow)
                        {
                          try
                          {
                            cloneRow = false;
                            // Cloning and then pointing RowIndex at the last row makes the
                            // following SetValue calls write into the new copy rather than the
                            // source row.
                            loop.CloneRow(rowIndex, false);
                            loop.RowIndex = loop.RowCount - 1;
                          }
                          catch (Exception ex)
                          {
                            throw new TokenMapperException("TransformData", ex);
                          }
                        }
                        // The value goes to the destination token on the clone, and the source
                        // token is remembered so it can be blanked on the original row.
                        SetValue(token.TransformationDestinationToken, value);
                        transformedTokens.Add(token);
                      }
                    }
                    catch
                    {
                      SetValue(token.TransformationDestinationToken, "");
                    }
                    break;

                  case TransformationType.Copy:
                    try
                    {
                      value = sourceRow[token.Column].ToString();
                      if (value.Length > 0)
                      {
                        if (cloneRow)
                        {
                          try
                          {
                            cloneRow = false;
                            loop.CloneRow(rowIndex, false);
                            loop.RowIndex = loop.RowCount - 1;
                          }
                          catch (Exception ex)
                          {
                            throw new TokenMapperException("TransformData", ex);
                          }
                        }
                        // Copy tokens keep their value in the same token on the clone and are not
                        // queued for blanking, so the original row keeps it as well.
                        SetValue(token, value);
                      }
                    }
                    catch
                    {
                      SetValue(token, "");
                    }
                    break;
                }
              }
            }

            // Returns to the original row and blanks each moved Primary and Secondary value, so
            // that value then appears only on the clones.
            if (transformedTokens.Count > 0)
            {
              loop.RowIndex = rowIndex;
              foreach (TokenTableEntry token in transformedTokens)
                SetValue(token, "");
            }

            LoopTraceNext();
          }
        }
        ReadOnly = readOnly;
      }
      catch (TokenMapperException)
      {
        ReadOnly = readOnly;
        throw;
      }
      catch (Exception ex)
      {
        ReadOnly = readOnly;
        throw new TokenMapperException("TransformData", ex);
      }

      GC.Collect();
      GC.WaitForPendingFinalizers();

      if (OnDebug != null)
        OnDebug(this, new TokenMapperEventArgs(string.Format("Transformation Complete: {0}", DateTime.Now)));
    }

    /// <summary>
    /// Merges rows that share key values within each token group. Key token values build a sortable
    /// key for every row of the key loop. In each run of equal keys, the first row survives: later
    /// rows add their Sum tokens into it, hand their child rows to it, and are then deleted.
    /// </summary>
    private void ConsolidateData()
    {
      SortedList<string, TokenTableEntry> keyTokens = new SortedList<string, TokenTableEntry>();
      SortedList<string, int> rowKeys = new SortedList<string, int>();
      List<int> duplicateRows = new List<int>();
      string loopPath = "";
      StringBuilder keyBuilder;
      int loopId = 0;

      if (!Consolidate || !UseConsolidation)
        return;

      if (OnDebug != null)
        OnDebug(this, new TokenMapperEventArgs(string.Format("Starting Consolidation: {0}", DateTime.Now)));

      GC.Collect();
      GC.WaitForPendingFinalizers();

      int rowIndex;
      string previousKey, currentKey;
      bool readOnly = ReadOnly;
      try
      {
        ReadOnly = false;
        foreach (TokenList group in Groups.Groups)
        {
          loopPath = "";
          loopId = 0;
          keyTokens.Clear();
          rowKeys.Clear();
          duplicateRows.Clear();

          foreach (TokenTableEntry token in group.Tokens)
          {
            // The first Key token sets the loop path, and a later key replaces it only when its
            // loop path starts with the current one. The deepest nested key loop therefore wins,
            // while a key on a sibling loop does not move it.
            if (token.ConsolidationType == ConsolidationType.Key)
            {
              // Sorted by OrderKey so key parts are always concatenated in the same order; a
              // duplicate OrderKey makes Add throw, which the outer catch wraps.
              keyTokens.Add(token.OrderKey, token);
              if (loopPath.Length == 0 || token.LoopTable.Path.StartsWith(loopPath))
              {
                loopPath = token.LoopTable.Path;
                loopId = token.LoopTable.Id;
              }
            }
          }

          // Groups without any Key token are not consolidated.
          if (keyTokens.Count == 0)
            continue;

          LoopTraceSet(loopId);
          while (!LoopTraceEof())
          {
            keyBuilder = new StringBuilder();
            foreach (TokenTableEntry token in keyTokens.Values)
            {
              keyBuilder.Append(GetValue(token));
              // The separator keeps part boundaries distinct, so values "AB","C" and "A","BC" give
              // different keys.
              keyBuilder.Append('\u00FF');
            }
            // The eight-digit row index makes every key unique for the SortedList and keeps
            // equal-value rows in row order, so the earliest row of a run is the survivor.
            // Example: values X and 5 on row 3 give X, separator, 5, separator, 00000003.
            keyBuilder.Append(LoopTraceIndex.ToString("00000000"));
            rowKeys.Add(keyBuilder.ToString(), LoopTraceIndex);
            LoopTraceNext();
          }

          // previousKey starts null, so the first sorted key always becomes a survivor.
          previousKey = null;
          currentKey = null;
          rowIndex = -1;

          // With fewer than two rows there is nothing to merge.
          if (rowKeys.Count > 1)
          {
            foreach (string key in rowKeys.Keys)
            {
              rowIndex = rowKeys[key];
              // Cuts off the last separator and the row index, so rows compare on key values
              // alone; the example key above becomes X, separator, 5.
              currentKey = key.Substring(0, key.LastIndexOf('\u00FF'));
              if (currentKey == previousKey)
              {
                // This row repeats the survivor's key. LoopTraceIndex still points at the
                // survivor, so AddValue adds each used Sum token into it, and a value AddValue
                // rejects is skipped.
                duplicateRows.Add(rowIndex);
                foreach (TokenTableEntry token in group.Tokens)
                {
                  try
                  {
                    if (token.ConsolidationType == ConsolidationType.Sum && token.IsUsed)
                      AddValue(token, oLoopTraceTable.Rows[rowIndex][token.ColumnIndex].ToString());
                  }
                  catch
                  {
                  }
                }

                // Child rows of the duplicate are reattached to the surviving active row so they
                // remain after the duplicate is deleted.
                foreach (DataRelation relation in oLoopTraceTable.Table.ChildRelations)
                {
                  foreach (DataRow childRow in oLoopTraceTable.Rows[rowIndex].GetChildRows(relation))
                    childRow.SetParentRow(oLoopTraceTable.ActiveRow);
                }
              }
              else
              {
                // A new key value starts a run; making its row active directs the following sums
                // and reparenting to it.
                previousKey = currentKey;
                LoopTraceIndex = rowIndex;
              }
            }

            // Deletion waits until every key has been scanned, so the row indexes held in rowKeys
            // refer to the same rows throughout merging.
            foreach (int duplicateRow in duplicateRows)
              oLoopTraceTable.DeleteRow(oLoopTraceTable.Rows[duplicateRow]);
          }
        }
        ReadOnly = readOnly;
      }
      catch (TokenMapperException)
      {
        ReadOnly = readOnly;
        throw;
      }
      catch (Exception ex)
      {
        ReadOnly = readOnly;
        throw new TokenMapperException("ConsolidateData", ex);
      }

      GC.Collect();
      GC.WaitForPendingFinalizers();

      if (OnDebug != null)
        OnDebug(this, new TokenMapperEventArgs(string.Format("Consolidation Complete: {0}", DateTime.Now)));
    }

    /// <summary>
    /// Picks a fixed token id list, which is longer when PickAndPack is set. If any listed token
    /// already has a consolidation type, that setup is used as is. Otherwise, when the primary item
    /// token exists, the listed tokens form a new group with keys and sums. ConsolidateData still
    /// returns at once unless Consolidate and UseConsolidation are set.
    /// </summary>
    public void ConsolidateLineItems()
    {
      int[] tokenIds;
      if (PickAndPack)
        tokenIds = new int[] { PrimaryItemID, 3077, 2237, 10091, 3001, 3125, 3109, 3841, 3043, 3859, 3550 };
      else
        tokenIds = new int[] { PrimaryItemID, 3077, 3001, 3125, 3109, 3841, 3043, 3859, 3550 };

      TokenTableEntry token = null;
      bool consolidate = false;
      foreach (int tokenId in tokenIds)
      {
        token = (TokenTableEntry)FindToken(tokenId);
        if (token != null && token.ConsolidationType != ConsolidationType.None)
        {
          consolidate = true;
          break;
        }
      }

      if (!consolidate && FindToken(PrimaryItemID) != null)
      {
        // The new group id is one above the highest existing id, or 1 when there is none: ids 2
        // and 5 give 6, and no ids give 0 through DefaultIfEmpty and then 1.
        int groupId = Groups.GroupIds.Select(tokenGroup => tokenGroup).DefaultIfEmpty(0).Max();
        if (groupId <= 0)
          groupId = 1;
        else
          groupId++;

        foreach (int tokenId in tokenIds)
        {
          token = (TokenTableEntry)FindToken(tokenId);
          if (token == null)
            continue;

          // Marks the primary item's loop for consolidation.
          if (token.Id == PrimaryItemID)
            token.LoopTable.Consolidate = true;

          // The primary item and ids 3077, 2237 and 10091 become keys, so rows match on them; the
          // other listed tokens are summed.
          if (tokenId == PrimaryItemID || tokenId == 3077 || tokenId == 2237 || tokenId == 10091)
            token.ConsolidationType = ConsolidationType.Key;
          else
            token.ConsolidationType = ConsolidationType.Sum;

          token.Group = groupId;
          Groups.Add(token);
          consolidate = true;
        }
      }

      if (consolidate)
        ConsolidateData();
    }

    /// <summary>
    /// Finds the node in the new map that matches the active transaction's standard, version,
    /// transaction id and suffix, and returns false when there is none. On success it replaces map
    /// and client data, reruns all calculations and applies the "Update" creation defaults.
    /// </summary>
    public bool UpdateMapData(string NewMapData)
    {
      XmlDocument mapDoc = new XmlDocument();
      try
      {
        mapDoc.InnerXml = NewMapData;
        XmlNode mapNode = mapDoc.SelectSingleNode(BuildMapQuery("", "", oActiveMapNode["Standard"].InnerText, oActiveMapNode["X12Version"].InnerText, oActiveMapNode["TransactionID"].InnerText, "", "", oActiveMapNode["EDFSuffix"].InnerText, ""));
        if (mapNode == null)
          return false;

        string newClientData;
        // When TokenIDs, Segments and Loops are textually identical, the existing client data is
        // kept and only its PrjVersion and EDFPrefix attributes are updated from the new map.
        if (mapNode["TokenIDs"].OuterXml == oActiveMapNode["TokenIDs"].OuterXml
          && mapNode["Segments"].OuterXml == oActiveMapNode["Segments"].OuterXml
          && mapNode["Loops"].OuterXml == oActiveMapNode["Loops"].OuterXml)
        {
          oClientData = new XmlDocument();
          oClientData.InnerXml = ClientData;
          oClientData["NewDataSet"][XML_DATA_EDI_NODE].Attributes["PrjVersion"].InnerText = mapNode.ParentNode["PrjVersion"].InnerText;
          oClientData["NewDataSet"][XML_DATA_EDI_NODE].Attributes["EDFPrefix"].InnerText = mapNode.ParentNode["EDFPrefix"].InnerText;
          newClientData = oClientData.OuterXml;
          oClientData = null;
        }
        else
        {
          // Otherwise a fresh mapper is built on the new map with the same transaction, and the
          // current data is turned around into it from the root (loop id -1).
          TokenMapper newMapper = new TokenMapper();
          newMapper.MapData = NewMapData;
          newMapper.CreateTransaction("", mapNode["Standard"].InnerText, mapNode["X12Version"].InnerText, mapNode["TransactionID"].InnerText, mapNode["EDFSuffix"].InnerText, mapNode.ParentNode["PrjVersion"].InnerText);
          // Upgrade mode is on only for this turnaround; CopyTokens reads it so tokens marked
          // IgnoreOnTurnaround are still carried over.
          bUpgradeMode = true;
          CreateTurnaround(newMapper, false, false, -1);
          bUpgradeMode = false;
          newClientData = newMapper.ClientData;
        }

        MapData = NewMapData;
        ClientData = newClientData;
        ProcessAllCalculations();
        SetCreationDefaults("Update");
        return true;
      }
      catch (TokenMapperException)
      {
        throw;
      }
      catch (Exception ex)
      {
        throw new TokenMapperException("UpdateMapData", ex);
      }
    }

    /// <summary>
    /// Stores the pack and translation flags and the starting loop in this source mapper, where
    /// FillTokens and CopyTokens read them, and fills the destination. The transform step is gated
    /// by this mapper's TransformationExecution, while the consolidation step is gated by the
    /// destination's ConsolidationExecution. Turnaround defaults are applied before creation
    /// defaults.
    /// </summary>
    public void CreateTurnaround(TokenMapper DstMapper, bool AutoPack, bool ItemTranslation, int StartingLoopId)
    {
      try
      {
        bItemTranslation = ItemTranslation;
        bAutoPack = AutoPack;
        iStartingLoopId = StartingLoopId;
        FillTokens(DstMapper, StartingLoopId);

        if ((TransformationExecution & TransformationExecution.Turnaround) == TransformationExecution.Turnaround)
          DstMapper.TransformData();

        if ((DstMapper.ConsolidationExecution & ConsolidationExecution.Turnaround) == ConsolidationExecution.Turnaround)
          DstMapper.ConsolidateData();

        DstMapper.SetTurnaroundDefaults("Turnaround");
        DstMapper.SetCreationDefaults("Turnaround");
      }
      catch (TokenMapperException)
      {
        throw;
      }
      catch (Exception ex)
      {
        throw new TokenMapperException("CreateTurnaround", ex);
      }
    }

    /// <summary>
    /// Same turnaround with item translation always on.
    /// </summary>
    public void CreateTurnaround(TokenMapper DstMapper, bool AutoPack, int StartingLoopId)
    {
      CreateTurnaround(DstMapper, AutoPack, true, StartingLoopId);
    }

    /// <summary>
    /// Same turnaround with auto-pack and item translation both on.
    /// </summary>
    public void CreateTurnaround(TokenMapper DstMapper, int StartingLoopId)
    {
      CreateTurnaround(DstMapper, true, true, StartingLoopId);
    }

    /// <summary>
    /// Fills the destination for one source loop and recurses into its children through
    /// HandleChildren, committing each destination row after its subtree. For each source row it
    /// moves the source index, adds a destination row and copies tokens. On the item loop it may
    /// request item data and split the quantity into packs.
    /// </summary>
    private void FillTokens(TokenMapper DstMapper, int LoopId)
    {
      int loopId, row, rowCount, itemTokenId;
      string itemValue;
      int packCount, pack, remaining, innerPerOuter;
      bool hasPackInfo, packPerItem, noPackLoop, addLoop, found;
      int innerPerOuterTokenId = 0;
      int packQuantityTokenId = 0;
      int itemQuantityTokenId = 0;

      try
      {
        TokenMapperEventArgs request;
        LoopTableEntry srcLoop, dstLoop;

        // At the root or the starting loop, if any direct child loop has rows, only the children
        // are filled and committed, and no tokens are copied at this level.
        if (LoopId < 0 || LoopId == iStartingLoopId)
        {
          bool hasChildRows = false;
          foreach (LoopTableEntry loop in loopTables)
          {
            if (loop.ParentTable != null && loop.ParentTable.Id == LoopId && LoopCount[loop.Id] > 0)
            {
              hasChildRows = true;
              break;
            }
          }

          if (hasChildRows)
          {
            HandleChildren(DstMapper, LoopId);
            DstMapper.CommitRow(LoopId);
            return;
          }
        }

        loopId = LoopId;
        // The root runs once. The order loop also runs once, using only its first source row, when
        // the destination's order loop id is 0 or -1. Any other loop runs once per source row.
        if (loopId <= 0)
          rowCount = 1;
        else if (loopId == TurnaroundOrderLoopID && (DstMapper.TurnaroundOrderLoopID == 0 || DstMapper.TurnaroundOrderLoopID == -1))
          rowCount = 1;
        else
          rowCount = GetLoopCount(loopId);

        // A destination pack loop id of 0 or -1 counts as having no pack loop.
        noPackLoop = DstMapper.TurnaroundPackLoopID == 0 || DstMapper.TurnaroundPackLoopID == -1;

        packPerItem = false;
        // Packing per item follows the destination's PickAndPack, but only on the item loop and
        // only when a pack loop exists.
        if (loopId == TurnaroundItemLoopID && !noPackLoop)
          packPerItem = DstMapper.PickAndPack;

        // The auto-pack and quantity token ids are looked up only here; in every other case they
        // stay 0.
        if (bItemTranslation && bAutoPack && loopId == TurnaroundItemLoopID)
        {
          innerPerOuterTokenId = DstMapper.FindTokenByFunction(TokenFunctionality.AutoPack_InnerPerOuter);
          packQuantityTokenId = DstMapper.FindTokenByFunction(TokenFunctionality.AutoPack_PackQuantity);
          itemQuantityTokenId = DstMapper.FindTokenByFunction(TokenFunctionality.Item_Quantity);
        }

        for (row = 0; row < rowCount; row++)
        {
          if (loopId > 0)
          {
            if (rowCount > 1 && GetLoopIndex(loopId) != row)
              SetLoopIndex(loopId, row);

            // In pure-carton per-item mode a pack row is added before each item row.
            if (packPerItem && DstMapper.PureCarton)
              DstMapper.AddLoop(DstMapper.TurnaroundPackLoopID);

            addLoop = true;
            srcLoop = (LoopTableEntry)FindLoop(loopId);
            dstLoop = (LoopTableEntry)DstMapper.FindLoop(loopId);
            if (dstLoop != null)
            {
              if (row == 0)
              {
                // On the first row, walks from the source loop up to the starting loop. A new row
                // is not added when the destination holds a different loop with the id of the
                // source loop or any of these ancestors, nested under dstLoop's path.
                for (; srcLoop != null && srcLoop.Id != iStartingLoopId && addLoop; srcLoop = (LoopTableEntry)srcLoop.ParentTable)
                {
                  foreach (LoopTableEntry loop in DstMapper.loopTables)
                  {
                    if (loop != dstLoop && loop.Id == srcLoop.Id && loop.Path.StartsWith(dstLoop.Path))
                    {
                      addLoop = false;
                      break;
                    }
                  }
                }
              }
              else
              {
                // On later rows, looks for a source loop nested under this one whose id matches
                // dstLoop or one of its ancestors. It adds a row there when the source has rows
                // for it, except for the pack loop in pure-carton per-item mode, which already got
                // one.
                found = false;
                foreach (LoopTableEntry loop in loopTables)
                {
                  if (loop == srcLoop)
                    continue;

                  if (loop.Path.StartsWith(srcLoop.Path))
                  {
                    for (; dstLoop != null; dstLoop = (LoopTableEntry)dstLoop.ParentTable)
                    {
                      if (loop.Id == dstLoop.Id)
                      {
                        if (LoopCount[loop.Id] > 0 && (!packPerItem || !DstMapper.PureCarton || DstMapper.TurnaroundPackLoopID != loop.Id))
                          DstMapper.AddLoop(loop.Id, true);
                        found = true;
                        break;
                      }
                    }
                  }

                  if (found)
                    break;
                }
              }
            }

            if (addLoop)
              DstMapper.AddLoop(loopId, false);
          }

          CopyTokens(DstMapper, loopId);

          // Item translation needs the flag, the item loop and a configured item loop id other
          // than 0 or -1.
          if (bItemTranslation && loopId == TurnaroundItemLoopID && TurnaroundItemLoopID != 0 && TurnaroundItemLoopID != -1)
          {
            hasPackInfo = false;
            itemTokenId = DstMapper.PrimaryItemID;
            itemValue = GetValue(itemTokenId);
            if (itemValue != "")
            {
              // Sends the primary item value as an Item request to the destination; pack info
              // counts as present when the reply put the inner-per-outer token into FieldList.
              request = new TokenMapperEventArgs(BuildRequest("Item", string.Format("<Item Id=\"{0}\">{1}</Item>", DstMapper.PrimaryItemID, TcXml.SerializeElement(itemValue))));
              DstMapper.RequestItem(request);
              hasPackInfo = DstMapper.FieldList.ContainsKey(innerPerOuterTokenId);
              if (hasPackInfo)
              {
                if (bAutoPack)
                {
                  if (!noPackLoop && (!packPerItem || DstMapper.PureCarton && packPerItem))
                  {
                    try
                    {
                      // Example: inner per outer 12 and quantity 30 give ceil(30/12) = 3 packs
                      // holding 12, 12 and 6. A value of zero or less falls back to the quantity
                      // itself, which gives one pack.
                      innerPerOuter = Conversions.StrToInt(DstMapper.FieldList[innerPerOuterTokenId]);
                      if (innerPerOuter <= 0)
                        innerPerOuter = Conversions.StrToInt(Value[itemQuantityTokenId]);

                      packCount = (int)Math.Ceiling(Conversions.StrToFloat(Value[itemQuantityTokenId]) / innerPerOuter);
                      if (packCount > 0)
                      {
                        remaining = Conversions.StrToInt(Value[itemQuantityTokenId]);
                        for (pack = 0; pack < packCount; pack++)
                        {
                          // In per-item mode the first pack reuses the pack row added before the
                          // item, and each later pack gets a new pack row.
                          if (!packPerItem || pack > 0)
                            DstMapper.AddLoop(DstMapper.TurnaroundPackLoopID);

                          // With pick and pack each extra pack also gets its own item row, and the
                          // tokens are copied into it again.
                          if (DstMapper.PickAndPack && pack > 0)
                            DstMapper.AddLoop(DstMapper.TurnaroundItemLoopID);

                          CopyTokens(DstMapper, DstMapper.TurnaroundItemLoopID);
                          FillItemTranslationTokens(DstMapper);

                          DstMapper.Value[innerPerOuterTokenId] = innerPerOuter.ToString();
                          if (remaining >= innerPerOuter)
                          {
                            DstMapper.Value[packQuantityTokenId] = innerPerOuter.ToString();
                            remaining -= innerPerOuter;
                          }
                          else
                          {
                            DstMapper.Value[packQuantityTokenId] = remaining.ToString();
                            remaining = 0;
                          }

                          // In per-item mode the item's quantity and inner per outer both equal
                          // this pack's quantity, 6 for the last pack in the example.
                          if (packPerItem)
                          {
                            DstMapper.Value[innerPerOuterTokenId] = DstMapper.Value[packQuantityTokenId];
                            DstMapper.Value[itemQuantityTokenId] = DstMapper.Value[packQuantityTokenId];
                          }
                        }
                      }
                      else
                      {
                        FillItemTranslationTokens(DstMapper);
                      }
                    }
                    catch
                    {
                    }
                  }
                  else
                  {
                    FillItemTranslationTokens(DstMapper);
                  }
                }
              }
              else
              {
                FillItemTranslationTokens(DstMapper);
              }
            }

            // Without pack info, including an empty item value, inner per outer and pack quantity
            // both take the item quantity, treating it as a single pack.
            if (!hasPackInfo)
            {
              DstMapper.Value[innerPerOuterTokenId] = DstMapper.Value[itemQuantityTokenId];
              DstMapper.Value[packQuantityTokenId] = DstMapper.Value[itemQuantityTokenId];
            }
          }

          // Children are filled after this row's tokens so their rows sit under it, and the row is
          // committed last.
          HandleChildren(DstMapper, LoopId);
          DstMapper.CommitRow(LoopId);
        }
      }
      catch (TokenMapperException)
      {
        throw;
      }
      catch (Exception ex)
      {
        throw new TokenMapperException(string.Format("FillTokens(NewMapper, {0})", LoopId), ex);
      }
    }

    /// <summary>
    /// Writes each nonempty FieldList entry into the destination token of that id when its loop
    /// exists. When the destination has counters, it then calls GetValue on every counter token in
    /// the affected loops, the item and pack loops included, after the new values are in place.
    /// </summary>
    private void FillItemTranslationTokens(TokenMapper DstMapper)
    {
      List<LoopTableEntry> counterLoops = new List<LoopTableEntry>();
      TokenTableEntry token;
      LoopTableEntry loop;

      for (int i = 0; i < DstMapper.FieldList.Count; i++)
      {
        if (DstMapper.FieldList.Values[i].Length > 0 && DstMapper.TokenLoopExists(DstMapper.FieldList.Keys[i]))
        {
          DstMapper.Value[DstMapper.FieldList.Keys[i]] = DstMapper.FieldList.Values[i];
          if (DstMapper.bHasCounters)
          {
            token = (TokenTableEntry)DstMapper.FindToken(DstMapper.FieldList.Keys[i]);
            if (((LoopTableEntry)token.LoopTable).HasCounters && !counterLoops.Contains(token.LoopTable))
              counterLoops.Add((LoopTableEntry)token.LoopTable);
          }
        }
      }

      if (DstMapper.bHasCounters)
      {
        loop = (LoopTableEntry)DstMapper.FindLoop(DstMapper.TurnaroundItemLoopID);
        if (loop != null && loop.HasCounters && !counterLoops.Contains(loop))
          counterLoops.Add(loop);

        loop = (LoopTableEntry)DstMapper.FindLoop(DstMapper.TurnaroundPackLoopID);
        if (loop != null && loop.HasCounters && !counterLoops.Contains(loop))
          counterLoops.Add(loop);
      }

      if (counterLoops.Count > 0)
      {
        foreach (LoopTableEntry dstLoop in DstMapper.loopTables)
        {
          if (dstLoop.HasCounters && counterLoops.Contains(dstLoop))
          {
            foreach (TokenTableEntry counterToken in dstLoop.Tokens)
            {
              if (counterToken.IsCounter)
                DstMapper.GetValue(counterToken);
            }
          }
        }
      }
    }

    /// <summary>
    /// Commits the loop's children depth first, then this loop's active row if it is not empty. The
    /// loop is then padded to TurnaroundBlankRows empty rows and TurnaroundCopies filled rows.
    /// Example: 3 copies with one filled row adds two rows, each copied from the active row.
    /// </summary>
    private void CommitRow(int LoopId)
    {
      try
      {
        int i, activeRow;
        bool isEmpty;
        int emptyRows, filledRows;

        LoopTableEntry loop = (LoopTableEntry)FindLoop(LoopId);
        if (loop == null)
          return;

        // The active row and its emptiness are captured before the children are committed and rows
        // are added, so later copies come from that row.
        activeRow = loop.RowIndex;
        isEmpty = loop.IsRowEmpty();

        foreach (LoopTableEntry child in loopTables)
        {
          if (child.ParentTable == loop)
            CommitRow(child.Id);
        }

        if (loop.RowCount > 0)
        {
          if (!isEmpty)
            loop.CommitRow();

          emptyRows = 0;
          filledRows = 0;
          if (loop.TurnaroundBlankRows > 0 || loop.TurnaroundCopies > 1)
          {
            for (int rowIndex = 0; rowIndex < loop.RowCount; rowIndex++)
            {
              if (loop.IsRowEmpty(rowIndex))
                emptyRows++;
              else
                filledRows++;
            }
          }

          for (i = emptyRows; i < loop.TurnaroundBlankRows; i++)
            AddLoop(loop.Id);

          if (!isEmpty)
          {
            for (i = filledRows; i < loop.TurnaroundCopies; i++)
            {
              AddLoop(loop.Id);
              foreach (DataColumn column in loop.Table.Columns)
              {
                // Columns whose caption ends in _Id are not copied, so each copy keeps the values
                // its new row received.
                if (!column.Caption.EndsWith("_Id"))
                  loop.Rows[loop.RowIndex][column] = loop.Rows[activeRow][column];
              }
            }
          }
        }
      }
      catch (TokenMapperException)
      {
        throw;
      }
      catch (Exception ex)
      {
        throw new TokenMapperException(string.Format("CommitRow({0})", LoopId), ex);
      }
    }

    /// <summary>
    /// For the source loop with this id, walks the loop and its ancestors and copies each token
    /// into the destination token with the same id. Calculated tokens are skipped, as are
    /// IgnoreOnTurnaround tokens outside upgrade mode. Addresses are filled, and counters are then
    /// read for every loop touched.
    /// </summary>
    private void CopyTokens(TokenMapper DstMapper, int LoopId)
    {
      int i;
      string value;
      LoopTableEntry currentLoop, counterLoop;
      TokenTableEntry dstToken;
      List<LoopTableEntry> counterLoops = new List<LoopTableEntry>();
      List<int> addressLoopIds = new List<int>();

      try
      {
        foreach (LoopTableEntry loop in loopTables)
        {
          if (loop.Id != LoopId)
            continue;

          currentLoop = loop;
          do
          {
            foreach (TokenTableEntry srcToken in currentLoop.Tokens)
            {
              dstToken = (TokenTableEntry)DstMapper.FindToken(srcToken.Id);
              if (srcToken == null || dstToken == null || dstToken.IsGlobalCalculation || dstToken.IsLoopCalculationDependency)
                continue;

              if (dstToken.IgnoreOnTurnaround && !bUpgradeMode)
                continue;

              if (dstToken.IsLoopCalculation)
              {
                LoopTableEntry dstLoop = (LoopTableEntry)dstToken.LoopTable;
                if (dstLoop.RowIndex == -1)
                  DstMapper.AddLoop(dstToken.LoopTable.Id, false);
                // A loop-calculation token gets a marker character in its cell instead of the
                // source value, and a destination row is added first when none is active.
                dstLoop.Rows[dstLoop.RowIndex][dstToken.ColumnIndex] = '\u00FF';
              }
              else
              {
                // ReadOnly matches whether the token is a counter while its values are compared,
                // and it is cleared again before any write and after the walk.
                DstMapper.ReadOnly = dstToken.IsCounter;

                if (DstMapper.bHasCounters && !counterLoops.Contains(dstToken.LoopTable))
                  counterLoops.Add((LoopTableEntry)dstToken.LoopTable);

                if (DstMapper.bHasAddresses && DstMapper.AddressTokens.ContainsKey(dstToken.Id) && !addressLoopIds.Contains(dstToken.LoopTable.Id))
                  addressLoopIds.Add(dstToken.LoopTable.Id);

                // Only a destination still at its default is written. Because the walk goes from
                // the loop to its parents, a value copied from a deeper loop is not overwritten by
                // an ancestor token with the same id.
                if (DstMapper.GetValue(dstToken) == DstMapper.GetDefaultValue(dstToken))
                {
                  value = GetValue(srcToken);
                  if (value.Length > 0)
                  {
                    DstMapper.ReadOnly = false;
                    DstMapper.SetValue(dstToken, value);
                  }
                }
              }
            }
            currentLoop = (LoopTableEntry)currentLoop.ParentTable;
          } while (currentLoop != null);

          DstMapper.ReadOnly = false;
          break;
        }

        if (DstMapper.bHasAddresses)
        {
          foreach (int addressLoopId in addressLoopIds)
            DstMapper.FillAddress(addressLoopId);
        }

        if (DstMapper.bHasCounters)
        {
          for (i = 0; i < counterLoops.Count; i++)
          {
            counterLoop = counterLoops[i];
            while (true)
            {
              foreach (TokenTableEntry token in counterLoop.Tokens)
              {
                if (token.IsCounter)
                  DstMapper.GetValue(token);
              }

              counterLoop = (LoopTableEntry)counterLoop.ParentTable;
              if (counterLoop == null)
                break;

              // An ancestor that appears later in the list is removed because its counters were
              // just read. Example: for the list Item, Order, handling Item reaches Order at index
              // 1 and removes it.
              if (counterLoops.IndexOf(counterLoop) > i)
                counterLoops.RemoveAt(counterLoops.IndexOf(counterLoop));
            }
          }
        }
      }
      catch (TokenMapperException)
      {
        throw;
      }
      catch (Exception ex)
      {
        throw new TokenMapperException(string.Format("CopyTokens(NewMapper, {0})", LoopId), ex);
      }
    }

    /// <summary>
    /// Uses the first loop whose Title matches; an unknown name does nothing.
    /// </summary>
    private void CopyTokens(TokenMapper DstMapper, string LoopName)
    {
      try
      {
        foreach (LoopTableEntry loop in loopTables)
        {
          if (loop.Title == LoopName)
          {
            CopyTokens(DstMapper, loop.Id);
            break;
          }
        }
      }
      catch (TokenMapperException)
      {
        throw;
      }
      catch (Exception ex)
      {
        throw new TokenMapperException("CopyTokens(NewMapper, LoopName)", ex);
      }
    }

    /// <summary>
    /// Fills every direct child of the loop; together with FillTokens calling back here, this makes
    /// a depth-first walk of the loop tree.
    /// </summary>
    private void HandleChildren(TokenMapper DstMapper, int LoopId)
    {
      try
      {
        foreach (LoopTableEntry loop in loopTables)
        {
          if (loop.ParentTable != null && loop.ParentTable.Id == LoopId)
            FillTokens(DstMapper, loop.Id);
        }
      }
      catch (TokenMapperException)
      {
        throw;
      }
      catch (Exception ex)
      {
        throw new TokenMapperException(string.Format("HandleChildren(NewMapper, {0})", LoopId), ex);
      }
    }

    /// <summary>
    /// Uses the first loop whose Title matches; an unknown name does nothing.
    /// </summary>
    private void HandleChildren(TokenMapper DstMapper, string LoopName)
    {
      try
      {
        foreach (LoopTableEntry loop in loopTables)
        {
          if (loop.Title == LoopName)
          {
            HandleChildren(DstMapper, loop.Id);
            break;
          }
        }
      }
      catch (TokenMapperException)
      {
        throw;
      }
      catch (Exception ex)
      {
        throw new TokenMapperException("HandleChildren", ex);
      }
    }
  }
}
