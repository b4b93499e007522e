using System;
using System.Xml;
using System.Data;
using System.Collections;
using System.Collections.Generic;

using EldeNix.Utils;
using EldeNix.Map;
using EldeNix.Tokenizer.X12;
using EldeNix.Tokenizer.Identifier;

namespace EldeNix.Map
{
    public partial class TokenMapper : ITokenMapper
    {
        #region Public implementation and properties

        /// <summary>Retrieves the string value from the specified token, with
        /// specific options.
        /// </summary>
        /// <param name="tokenInfo">Reference object to the token information</param>
        /// <returns>Returns an empty string, if the token does not contain any value
        /// or the loop level has been disabled for that token.</returns>
        public string GetValue(TokenTableEntry tokenInfo, TokenMapperValueOptions options)
        {
            TokenMapperEventArgs e;
            TokenMapper.LoopTableEntry t;
            string s, sTemp = "";
            bool b, bDirty = false;
            bool bSaveCheckParentLoop = CheckParentLoop;
            
            try
            {
                if (tokenInfo == null)
                {
                    return "";
                }
                if (OnDebug != null)
                {
                    OnDebug(this, new TokenMapperEventArgs(string.Format("Getting value for token {0}", tokenInfo.Id)));
                }
                // Ids 13 and below are special tokens. They get their value from GetSpecialValue
                // and never touch a loop table.
                if (tokenInfo.Id <= 13)
                {
                    sTemp = GetSpecialValue(tokenInfo.Id);
                    switch ((SpecialTokens)tokenInfo.Id)
                    {
                        case SpecialTokens.TokenCount:
                        case SpecialTokens.ArrayCount:
                        case SpecialTokens.OverallFormatStructure:
                            // These special values are recomputed on every read, so they are
                            // always written back to the row.
                            bDirty = true;
                            break;
                    }
                    if (tokenInfo.IsDirty)
                    {
                        bDirty = true;
                    }
                }
                else
                {
                    if (CheckParentLoop)
                    {
                        b = (tokenInfo.LoopTable.Id == ParentLoopToCheck);
                        // A ParentLoopToCheck of 0 also accepts tokens that sit directly in the
                        // top-level loop, whose id is -1.
                        if (!b && ParentLoopToCheck == 0)
                        {
                            b = (tokenInfo.LoopTable.Id == -1);
                        }
                        if (!b)
                        {
                            t = (TokenMapper.LoopTableEntry)tokenInfo.LoopTable;
                            // Loop ids below -1 mark nested levels. The walk climbs parents until
                            // it meets ParentLoopToCheck or reaches a level with id -1 or higher.
                            while (t.Id < -1 && tokenInfo.LoopTable.ParentTable != null)
                            {
                                t = (TokenMapper.LoopTableEntry)t.ParentTable;
                                if (b = (t.Id == ParentLoopToCheck))
                                {
                                    break;
                                }
                            }
                        }
                        // A token outside the checked parent loop reads as empty. It still becomes
                        // the active token, so later lookups see it as last touched.
                        if (!b)
                        {
                            iActiveTokenId = tokenInfo.Id;
                            return "";
                        }
                    }
                    try
                    {
                        // The parent-loop check is switched off while alias, calculated and
                        // concatenated values are resolved. Nested GetValue calls for other tokens
                        // would otherwise come back empty. The finally block restores the caller's
                        // setting.
                        CheckParentLoop = false;
                        if (EditMode && tokenInfo.EditorType != EditorTypes.None)
                        {
                            e = new TokenMapperEventArgs(this.BuildRequest(tokenInfo));
                            this.RequestTokenValue(e);
                            if (!e.Cancel)
                            {
                                sTemp = e.Response;
                                switch (tokenInfo.DataType)
                                {
                                    case DataFormat.IntegerNumber:
                                    case DataFormat.WholeNumber:
                                    case DataFormat.NumericLeadingZeros:
                                    case DataFormat.DoubleNumber:
                                    case DataFormat.FiveDigitTime:
                                    case DataFormat.IntegerNumberOptional:
                                    case DataFormat.WholeNumberOptional:
                                    case DataFormat.DoubleNumberOptional:
                                        // A lone decimal point from the editor means nothing was
                                        // entered.
                                        if (sTemp == ".")
                                        {
                                            sTemp = "";
                                        }
                                        break;
                                    case DataFormat.Picklist:
                                    case DataFormat.Listbox:
                                    case DataFormat.PicklistEditable:
                                    case DataFormat.ListboxEditable:
                                        // The display text is returned for comparisons, or when
                                        // neither Raw nor UseListValues asks for the stored code.
                                        // If the code is not in the lookup list, the code itself
                                        // is returned.
                                        if ((options & TokenMapperValueOptions.Comparison) == TokenMapperValueOptions.Comparison ||
                                            (options & TokenMapperValueOptions.Raw) == 0 && !this.UseListValues)
                                        {
                                            s = GetDisplayValue(tokenInfo, sTemp);
                                            if (s != null)
                                            {
                                                sTemp = s;
                                            }
                                        }
                                        break;
                                }
                                return sTemp;
                            }
                        }
                        if (tokenInfo.AliasOf != 0)
                        {
                            // An alias reads its target's raw value and then converts it to its
                            // own format. For example, a target holding "5" for a whole number
                            // becomes "5.00" for an alias with two decimals, when the formats
                            // produce that.
                            sTemp = GetValue(tokenInfo.AliasToken, options | TokenMapperValueOptions.Raw);
                            sTemp = Conversions.UnFormatValue(tokenInfo, Conversions.FormatValue(tokenInfo.AliasToken, sTemp));
                            switch (tokenInfo.DataType)
                            {
                                case DataFormat.Picklist:
                                case DataFormat.Listbox:
                                case DataFormat.PicklistEditable:
                                case DataFormat.ListboxEditable:
                                    if ((options & TokenMapperValueOptions.Comparison) == TokenMapperValueOptions.Comparison ||
                                        (options & TokenMapperValueOptions.Raw) == 0 && !this.UseListValues)
                                    {
                                        s = GetDisplayValue(tokenInfo, sTemp);
                                        if (s != null)
                                        {
                                            sTemp = s;
                                        }
                                    }
                                    break;
                            }
                            // The alias value is marked dirty only when it differs from the copy
                            // cached in this token's own column. An empty value against DBNull
                            // does not count as a change.
                            if (((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).RowIndex != -1)
                            {
                                if (!(((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).ActiveRow[tokenInfo.ColumnIndex] is System.DBNull))
                                    bDirty = ((string) ((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).Rows[((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).RowIndex][
                                        tokenInfo.ColumnIndex] != sTemp);
                                else
                                    bDirty = sTemp.Length > 0;
                            }
                        }
                        else
                        {
                            switch (tokenInfo.DataType)
                            {
                                case DataFormat.PackedString:
                                    if (tokenInfo.IsDirty)
                                    {
                                        // A Raw read of a dirty packed string returns the stored
                                        // column as it is and does not rebuild it. The dirty flag
                                        // therefore stays set for the next non-raw read.
                                        if ((options & TokenMapperValueOptions.Raw) != 0)
                                        {
                                            if (((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).RowIndex != -1)
                                            {
                                                sTemp = ((TokenMapper.LoopTableEntry)tokenInfo.LoopTable).Rows[((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).RowIndex][
                                                        tokenInfo.ColumnIndex].ToString();
                                            }
                                        }
                                        else
                                        {
                                            switch (tokenInfo.SubType)
                                            {
                                                case SubFormat.ConcatNoDestValues:
                                                    sTemp = GetFirstToken(tokenInfo.Calculation);
                                                    break;
                                                case SubFormat.ConcatWithDestValues:
                                                    sTemp = GetFirstToken(tokenInfo.Calculation);
                                                    break;
                                                case SubFormat.ConcatTokens:
                                                    sTemp = FindFromTokens(tokenInfo.Calculation);
                                                    break;
                                            }
                                            // A rebuilt packed string is written back through
                                            // SetValue, so its column and dirty flag are
                                            // refreshed. This happens only when the loop has a
                                            // current row.
                                            if (!ReadOnly)
                                            {
                                                if (((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).RowIndex != -1)
                                                {
                                                    SetValue(tokenInfo, sTemp);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).RowIndex != -1)
                                        {
                                            sTemp = ((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).Rows[((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).RowIndex][
                                                tokenInfo.ColumnIndex].ToString();
                                        }
                                    }
                                    // Packed strings return early and skip the trim, counter and
                                    // write-back steps that follow.
                                    iActiveTokenId = tokenInfo.Id;
                                    return sTemp;
                                case DataFormat.LiteralString:
                                    sTemp = tokenInfo.Default;
                                    bDirty = tokenInfo.IsDirty;
                                    break;
                                case DataFormat.LoopCounter:
                                    switch (tokenInfo.SubType)
                                    {
                                        case SubFormat.GetParentLoopCounter:
                                            // The sub-type names and methods look crossed:
                                            // GetParentLoopCounter reads GetLoopCount and
                                            // GetParentLoopCount reads GetLoopIndex. SetValue
                                            // pairs them the same way, so both keep this pairing.
                                            sTemp = GetLoopCount(Convert.ToInt32(tokenInfo.Calculation)).ToString();
                                            bDirty = tokenInfo.IsDirty;
                                            break;
                                        case SubFormat.GetParentLoopCount:
                                            sTemp = GetLoopIndex(Convert.ToInt32(tokenInfo.Calculation)).ToString();
                                            bDirty = tokenInfo.IsDirty;
                                            break;
                                    }
                                    break;
                                case DataFormat.Empty:
                                    sTemp = "";
                                    break;
                                case DataFormat.Picklist:
                                case DataFormat.Listbox:
                                case DataFormat.PicklistEditable:
                                case DataFormat.ListboxEditable:
                                    if (((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).RowIndex != -1)
                                    {
                                        sTemp = ((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).Rows[((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).RowIndex][
                                            tokenInfo.ColumnIndex].ToString();
                                    }
                                    if ((options & TokenMapperValueOptions.Comparison) != TokenMapperValueOptions.Comparison &&
                                        ((options & TokenMapperValueOptions.Raw) != 0 || this.UseListValues))
                                    {
                                        break;
                                    }
                                    s = GetDisplayValue(tokenInfo, sTemp);
                                    if (s == null)
                                    {
                                        break;
                                    }
                                    sTemp = s;
                                    break;
                                case DataFormat.IntegerNumber:
                                case DataFormat.WholeNumber:
                                case DataFormat.NumericLeadingZeros:
                                case DataFormat.DoubleNumber:
                                case DataFormat.FiveDigitTime:
                                case DataFormat.IntegerNumberOptional:
                                case DataFormat.WholeNumberOptional:
                                case DataFormat.DoubleNumberOptional:
                                    // A calculation is evaluated only while the token is dirty. If
                                    // its conditions fail, the value becomes empty. Either way the
                                    // result is cached in the row by the write-back below.
                                    if (tokenInfo.Calculation.Length > 0 && tokenInfo.IsDirty)
                                    {
                                        this.ProcessConditions(tokenInfo.Calculation, "", 
                                                                out s, out b);
                                        if (b)
                                        {
                                            sTemp = GetCalcValue(s, "");
                                        }
                                        else
                                        {
                                            sTemp = "";
                                        }
                                        bDirty = true;
                                    }
                                    else if (((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).RowIndex != -1)
                                    {
                                        sTemp = ((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).Rows[((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).RowIndex][
                                            tokenInfo.ColumnIndex].ToString();
                                    }
                                    sTemp = Conversions.ReFormatValue(tokenInfo, sTemp);
                                    break;
                                default:
                                    if (tokenInfo.Calculation.Length > 0 && tokenInfo.IsDirty)
                                    {
                                        this.ProcessConditions(tokenInfo.Calculation, "", 
                                                            out s, out b);
                                        if (b)
                                        {
                                            sTemp = GetConcatenatedValue(s, "");
                                        }
                                        else
                                        {
                                            sTemp = "";
                                        }
                                        bDirty = true;
                                    }
                                    else if (((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).RowIndex != -1)
                                    {
                                        sTemp = ((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).Rows[((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).RowIndex][
                                            tokenInfo.ColumnIndex].ToString();
                                    }
                                    switch (tokenInfo.DataType)
                                    {
                                        case DataFormat.TextArea:
                                        case DataFormat.TextAreaSmall:
                                        case DataFormat.TextAreaMedium:
                                        case DataFormat.TextAreaX12:
                                            sTemp = Conversions.ReFormatValue(tokenInfo, sTemp);
                                            break;
                                    }
                                    break;
                            }
                        }
                    }
                    finally
                    {
                        CheckParentLoop = bSaveCheckParentLoop;
                    }
                }
                // List values and unescaped XML keep their whitespace. Everything else is trimmed
                // before it is cached or returned.
                switch (tokenInfo.DataType)
                {
                    case DataFormat.Picklist:
                    case DataFormat.Listbox:
                    case DataFormat.PicklistEditable:
                    case DataFormat.ListboxEditable:
                    case DataFormat.XmlUnescaped:
                        break;
                    default:
                        sTemp = sTemp.Trim();
                        break;
                }
                // An empty counter token asks the host for the next counter number, outside
                // upgrade and creation mode. Functionality value 134 maps to counter 1, and 135
                // maps to counter 2.
                if (!bUpgradeMode && !bCreating && tokenInfo.IsCounter && sTemp.Length == 0)
                {
                    e = new TokenMapperEventArgs(this.BuildRequest("CounterValue", 
                                                    string.Format("<CounterNumber>{0}</CounterNumber>", (Int32)tokenInfo.Functionality - 134 + 1)));
                    RequestCounterValue(e);
                    bDirty = true;
                    sTemp = e.Response;
                }
                else switch (tokenInfo.Functionality)
                {
                    case TokenFunctionality.Envelope_ControlStandardsID:
                        if (sTemp.Length == 0)
                        {
                            // An empty control standards id falls back to the repetition
                            // separator.
                            sTemp = this.sRepetitionSeparator;
                        }
                        break;
                }
                if (!ReadOnly)
                {
                    // The write-back happens only when something changed and the loop has a
                    // current row. A read never adds a row.
                    if (bDirty && ((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).RowIndex != -1)
                    {
                        ((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).Rows[((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).RowIndex][tokenInfo.ColumnIndex] = sTemp;
                        tokenInfo.IsDirty = false;
                    }
                }
                iActiveTokenId = tokenInfo.Id;
                return sTemp;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException(string.Format("GetValue({0}, {1})", tokenInfo.Id, options.ToString()), ex);
            }
        }

        /// <summary>Retrieves the string value from the specified token, using the
        /// raw data from the tokenMapper generated file.
        /// </summary>
        /// <remarks>This method optionally accepts an Enum flag for retrieval
        /// of token-mapper spreadsheet values in either raw or processing methods.
        /// e.g.: Use this method to retrieve the display representation of a
        /// lookup.</remarks>
        /// <param name="TokenId">Token identifier of the item to retrieve</param>
        /// <returns>Returns an empty string, if the token does not contain any value
        /// or the loop level has been disabled for that token.</returns>
        public string GetValue(TokenMapper.TokenTableEntry tokenInfo)
        {
            return GetValue(tokenInfo, TokenMapperValueOptions.None);
        }

        /// <summary>Retrieves the string value from the specified token, using the
        /// raw data from the tokenMapper generated file.
        /// </summary>
        /// <remarks>This method optionally accepts an Enum flag for retrieval
        /// of token-mapper spreadsheet values in either raw or processing methods.
        /// e.g.: Use this method to retrieve the display representation of a
        /// lookup.</remarks>
        /// <param name="TokenId">Token identifier of the item to retrieve</param>
        /// <returns>Returns an empty string, if the token does not contain any value
        /// or the loop level has been disabled for that token.</returns>
        public string GetValue(int TokenId, TokenMapperValueOptions options)
        {
            TokenTableEntry tokenInfo = (TokenTableEntry) FindToken(TokenId);
            if (tokenInfo == null)
            {
                // Is it a special token?
                iActiveTokenId = TokenId;
                return GetSpecialValue(TokenId);
            }
            return GetValue(tokenInfo, options);
        }

        /// <summary>Retrieves the string value from the specified token, using the
        /// raw data from the tokenMapper generated file.
        /// </summary>
        /// <remarks>This method optionally accepts an Enum flag for retrieval
        /// of token-mapper spreadsheet values in either raw or processing methods.
        /// e.g.: Use this method to retrieve the display representation of a
        /// lookup.</remarks>
        /// <param name="TokenId">Token identifier of the item to retrieve</param>
        /// <returns>Returns an empty string, if the token does not contain any value
        /// or the loop level has been disabled for that token.</returns>
        public string GetValue(int TokenId)
        {
            return GetValue(TokenId, TokenMapperValueOptions.None);
        }

        /// <summary>Function that parses token qualifiers and returns the tokenised value
        /// </summary>
        /// <param name="Qualifier">Tokenised string to be parsed.</param>
        /// <param name="ElementPos">Returns Element Position as an integer.</param>
        /// <param name="SubElementPos">Returns Sub Element Position as an integer.</param>
        /// <param name="Value">Returns value referenced by qualifier as a string, or null
        /// if the qualifier contains no value.</param>
        public void ParseQualifier(string Qualifier, out int ElementPos, out int SubElementPos, out string Value)
        {
            // This tracks how deep the nested braces go. The leading {...} token reference is
            // skipped until the braces balance.
            int i = 0;
            int StartPos = 0;
            int QPos = 0;

            try
            {
                ElementPos = 0;
                SubElementPos = 0;
                Value = null;
                while (QPos < Qualifier.Length)
                {
                    if (Qualifier[QPos] == '{')
                    {
                        i++;
                    }
                    else if (Qualifier[QPos] == '}')
                    {
                        i--;
                    }
                    QPos++;
                    if (i == 0)
                    {
                        break;
                    }
                }
                i = 0;
                // After the reference come dash-separated fields, for example "{T12}-3.2-ABC". The
                // text between the first and second dash is "element.subelement", giving element 3
                // and sub-element 2. The text after the second dash is the value, here "ABC".
                while (QPos < Qualifier.Length)
                {
                    if (Qualifier[QPos] == '-')
                    {
                        i++;
                    }
                    else
                    {
                        QPos++;
                        continue;
                    }
                    switch (i)
                    {
                        case 1:
                            StartPos = QPos + 1;
                            break;
                        case 2:
                            string[] Array = Qualifier.Substring(StartPos, QPos - StartPos).Split(new Char[] { '.' });
                            ElementPos = Convert.ToInt32(Array[0]);
                            if (Array.Length > 1)
                            {
                                SubElementPos = Convert.ToInt32(Array[1]);
                            }
                            StartPos = QPos + 1;
                            break;
                    }
                    QPos++;
                }
                // The value is set only when at least two dashes follow the reference. With fewer,
                // Value stays null and both positions stay 0.
                if (i > 1)
                {
                    Value = Qualifier.Substring(StartPos);
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException("ParseQualifier", ex);
            }
        }

        /// <summary>Sets the string value to the specified token.
        /// </summary>
        /// <param name="tokenInfo">Reference object to the token information</param>
        /// <param name="value">String value of the data to be encoded with this token.</param>
        public void SetValue(TokenMapper.TokenTableEntry tokenInfo, string value, TokenMapperValueOptions options)
        {
            int i, j;
            string s;
            int iCalcPos, iSubCalcPos;
            bool b;
            bool bAlias = ((options & TokenMapperValueOptions.Alias) != 0);
            bool bRaw = ((options & TokenMapperValueOptions.Raw) != 0);

            try
            {
                // A read-only mapper ignores every write, including writes to aliases and envelope
                // trailers.
                if (ReadOnly)
                {
                    return;
                }
                if (tokenInfo != null)
                {
                    if (OnDebug != null)
                    {
                        OnDebug(this, new TokenMapperEventArgs(string.Format("Setting value for token {0} to \"{1}\"", tokenInfo.Id, value)));
                    }
                    // A write to an alias goes to its target, converted into the target's format.
                    // The target then fans the value out to its other aliases, so the alias column
                    // is never written directly.
                    if (tokenInfo.AliasOf != 0 && !bAlias)
                    {
                        if (!string.IsNullOrEmpty(value))
                        {
                            SetValue(tokenInfo.AliasToken, 
                                Conversions.UnFormatValue(tokenInfo.AliasToken, 
                                    Conversions.FormatValue(tokenInfo, value)), options & TokenMapperValueOptions.Raw);
                        }
                        else
                        {
                            SetValue(tokenInfo.AliasToken, value, options & TokenMapperValueOptions.Raw);
                        }
                        return;
                    }
                    switch (tokenInfo.DataType)
                    {
                        case DataFormat.PackedString:
                            switch (tokenInfo.SubType)
                            {
                                // A ConcatTokens packed string is built from other tokens and has
                                // no sources to split into. The value given is stored as it is.
                                case SubFormat.ConcatTokens:
                                    break;
                                case SubFormat.ConcatNoDestValues:
                                    SetAllTokens(tokenInfo.Calculation, value, options);
                                    break;
                                case SubFormat.ConcatWithDestValues:
                                    SetSecondToken(tokenInfo.Calculation, value, options);
                                    break;
                            }
                            break;
                        case DataFormat.LiteralString:
                            // A literal token always stores its own default, whatever the caller
                            // passed.
                            value = tokenInfo.Default;
                            break;
                        case DataFormat.LoopCounter:
                            switch (tokenInfo.SubType)
                            {
                                case SubFormat.GetParentLoopCounter:
                                    iSubCalcPos = GetLoopCount(Convert.ToInt32(tokenInfo.Calculation));
                                    value = iSubCalcPos.ToString();
                                    break;
                                case SubFormat.GetParentLoopCount:
                                    iSubCalcPos = GetLoopIndex(Convert.ToInt32(tokenInfo.Calculation));
                                    value = iSubCalcPos.ToString();
                                    break;
                            }
                            break;
                        case DataFormat.Empty:
                            return;
                        case DataFormat.Picklist:
                        case DataFormat.Listbox:
                        case DataFormat.PicklistEditable:
                        case DataFormat.ListboxEditable:
                            // Input can be a display text or a code. A display text is turned into
                            // its code. A known code is kept. Anything unknown keeps the current
                            // stored value, or becomes empty when there is no current row.
                            if (!bRaw && !bAlias)
                            {
                                s = GetLookupValue(tokenInfo, value);
                                if (s != null)
                                {
                                    value = s;
                                }
                                else
                                {
                                    s = GetDisplayValue(tokenInfo, value);
                                    if (s == null)
                                    {
                                        if (((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).RowIndex != -1)
                                        {
                                            value = ((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).Rows[((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).RowIndex][tokenInfo.ColumnIndex].ToString();
                                        }
                                        else
                                        {
                                            value = "";
                                        }
                                    }
                                    else
                                    {
                                        value = GetLookupValue(tokenInfo, s);
                                    }
                                }
                            }
                            break;
                        case DataFormat.IntegerNumber:
                        case DataFormat.WholeNumber:
                        case DataFormat.NumericLeadingZeros:
                        case DataFormat.DoubleNumber:
                        case DataFormat.FiveDigitTime:
                        case DataFormat.IntegerNumberOptional:
                        case DataFormat.WholeNumberOptional:
                        case DataFormat.DoubleNumberOptional:
                            // With a calculation present, the value passed in is ignored and the
                            // calculated result is stored instead.
                            if (tokenInfo.Calculation.Length > 0)
                            {
                                this.ProcessConditions(tokenInfo.Calculation, "", out s, out b);
                                if (b)
                                {
                                    value = GetCalcValue(s, "");
                                    if (value.Length > 0)
                                    {
                                        value = Conversions.ReFormatValue(tokenInfo, value);
                                    }
                                }
                                else
                                {
                                    value = "";
                                }
                            }
                            else if (value.Length > 0)
                            {
                                value = Conversions.ReFormatValue(tokenInfo, value);
                            }
                            // Numbers over MaxLength are cut from the right after formatting. For
                            // example, "123456" with a MaxLength of 4 is stored as "1234".
                            if (tokenInfo.MaxLength > 0 && value.Length > tokenInfo.MaxLength)
                            {
                                value = value.Substring(0, tokenInfo.MaxLength);
                            }
                            break;
                        default:
                            if (tokenInfo.Calculation.Length > 0)
                            {
                                this.ProcessConditions(tokenInfo.Calculation, "", out s, out b);
                                if (b)
                                {
                                    value = GetConcatenatedValue(s, "");
                                }
                                else
                                {
                                    value = "";
                                }
                            }
                            switch (tokenInfo.DataType)
                            {
                                case DataFormat.Textbox:
                                    if (tokenInfo.MaxLength > 0 && value.Length > tokenInfo.MaxLength)
                                    {
                                        value = value.Substring(0, tokenInfo.MaxLength);
                                    }
                                    break;
                                case DataFormat.TextArea:
                                case DataFormat.TextAreaSmall:
                                case DataFormat.TextAreaMedium:
                                case DataFormat.TextAreaX12:
                                    value = Conversions.ReFormatValue(tokenInfo, value);
                                    break;
                            }
                            break;
                    }
                    switch (tokenInfo.DataType)
                    {
                        case DataFormat.Picklist:
                        case DataFormat.Listbox:
                        case DataFormat.PicklistEditable:
                        case DataFormat.ListboxEditable:
                        case DataFormat.XmlUnescaped:
                            break;
                        default:
                            value = value.Trim();
                            break;
                    }
                    // Writing to a loop with no current row adds a row first, so a set never fails
                    // for lack of a row.
                    if (((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).RowIndex == -1)
                    {
                        AddLoop(tokenInfo.LoopTable.Id, false);
                    }
                    // An empty value is stored as DBNull, not as an empty string. GetValue then
                    // reads it back as "".
                    if (value.Length > 0)
                    {
                        ((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).Rows[((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).RowIndex][tokenInfo.ColumnIndex] = value;
                    }
                    else
                    {
                        ((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).Rows[((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).RowIndex][tokenInfo.ColumnIndex] = Convert.DBNull;
                    }
                    // The stored value now matches the calculation, so no recompute is owed.
                    tokenInfo.IsDirty = false;
                    if (!bAlias && tokenInfo.HasAlias)
                    {
                        // Alias keys are the target id times 1000 plus a sequence number. For
                        // token 42 the keys run 42000, 42001 and so on, and the scan stops at the
                        // first key that does not divide to 42. This allows at most 1000 aliases
                        // per token.
                        for (iCalcPos = aliasTokens.IndexOfKey(tokenInfo.Id * 1000); iCalcPos >= 0 && iCalcPos < aliasTokens.Count; iCalcPos++)
                        {
                            if (aliasTokens.Keys[iCalcPos] / 1000 != tokenInfo.Id)
                            {
                                break;
                            }
                            j = aliasTokens.Values[iCalcPos];
                            // The Alias flag keeps each alias from redirecting back to this token,
                            // which would recurse.
                            SetValue(j, UnFormatValue(j, Conversions.FormatValue(tokenInfo, value)), TokenMapperValueOptions.Alias | (options & TokenMapperValueOptions.Raw));
                        }
                    }
                    // Qualifier syncing runs only for non-empty values, so clearing a token never
                    // rewrites or clears its siblings.
                    if (value.Length > 0)
                    {
                        // When this token has qualifiers and is not an alternate position, it
                        // writes the qualifying value into each sibling in the same segment at the
                        // qualifier's element and sub-element position.
                        if (tokenInfo.ElementQualCount > 0 && tokenInfo.AlternatePos == 0)
                        {
                            foreach (TokenMapper.TokenTableEntry t in ((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).Tokens)
                            {
                                if (t != tokenInfo && t.Segment == tokenInfo.Segment)
                                {
                                    foreach (string Qual in tokenInfo.ElementQualifiers)
                                    {
                                        if (Qual.Length > 0)
                                        {
                                            ParseQualifier(Qual, out iCalcPos, out iSubCalcPos, out s);
                                            if (s != null)
                                            {
                                                if (t.ElementPos == iCalcPos && t.SubElementPos == iSubCalcPos)
                                                {
                                                    // The comparison avoids re-entering SetValue, and
                                                    // with it the fan-out, when the sibling already
                                                    // holds the qualifier value.
                                                    if (Value[t.Id] != s)
                                                    {
                                                        Value[t.Id] = s;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The reverse check: a sibling whose qualifier names this element, but
                        // expects a different value, no longer applies and is cleared.
                        foreach (TokenMapper.TokenTableEntry t in ((TokenMapper.LoopTableEntry) tokenInfo.LoopTable).Tokens)
                        {
                            if (t != tokenInfo && t.ElementQualCount > 0 && t.AlternatePos == 0 && t.Segment == tokenInfo.Segment)
                            {
                                foreach (string Qual in t.ElementQualifiers)
                                {
                                    ParseQualifier(Qual, out iCalcPos, out iSubCalcPos, out s);
                                    if (s != null)
                                    {
                                        if (tokenInfo.ElementPos == iCalcPos && tokenInfo.SubElementPos == iSubCalcPos)
                                        {
                                            if (s != value)
                                            {
                                                Value[t.Id] = "";
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    switch (tokenInfo.Functionality)
                    {
                        case TokenFunctionality.Envelope_ReceiverID:
                            i = FindTokenByFunction(TokenFunctionality.Envelope_AppReceiverCode);
                            // A receiver or sender id is copied to its application-level code only
                            // while that code is still empty. A value already set is never
                            // overwritten.
                            if (i != -1 && Value[i].Length == 0)
                            {
                                SetValue(FindTokenByFunction(TokenFunctionality.Envelope_AppReceiverCode), value);
                            }
                            break;
                        case TokenFunctionality.Envelope_SenderID:
                            i = FindTokenByFunction(TokenFunctionality.Envelope_AppSenderCode);
                            if (i != -1 && Value[i].Length == 0)
                            {
                                SetValue(FindTokenByFunction(TokenFunctionality.Envelope_AppSenderCode), value);
                            }
                            break;
                        case TokenFunctionality.Envelope_GroupCtrlNum:
                            // Header control numbers are always mirrored into their matching
                            // trailer tokens, so the header and trailer stay equal.
                            SetValue(FindTokenByFunction(TokenFunctionality.Envelope_TrailerGroupCtrlNum), value);
                            break;
                        case TokenFunctionality.Envelope_TransmissionCtrlNum:
                            SetValue(FindTokenByFunction(TokenFunctionality.Envelope_TrailerTransmissionCtrlNum), value);
                            break;
                        case TokenFunctionality.Envelope_TxnCtrlNum:
                            SetValue(FindTokenByFunction(TokenFunctionality.Envelope_TrailerTxnCtrlNum), value);
                            break;
                    }
                    iActiveTokenId = tokenInfo.Id;
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException(string.Format("SetValue({0}, \"{1}\", {2})", tokenInfo.Id, value, options), ex);
            }
        }
        /// <summary>Sets the string value to the specified token.
        /// </summary>
        /// <param name="tokenInfo">Reference object to the token information</param>
        /// <param name="value">String value of the data to be encoded with this token.</param>
        public void SetValue(TokenMapper.TokenTableEntry token, string value)
        {
            SetValue(token, value, TokenMapperValueOptions.None);
        }

        /// <summary>Sets the string value to the specified token.
        /// </summary>
        /// <param name="TokenId">Token identifier of the item to set</param>
        /// <param name="value">String value of the data to be encoded with this token</param>
        public void SetValue(int TokenId, string value, TokenMapperValueOptions options)
        {
            if (ReadOnly)
            {
                return;
            }
            SetValue((TokenTableEntry) FindToken(TokenId), value, options);
            // This is set after the nested set, so the requested id, not an alias target, ends up
            // as the active token.
            iActiveTokenId = TokenId;
        }

        /// <summary>Sets the string value to the specified token.
        /// </summary>
        /// <param name="TokenId">Token identifier of the item to set</param>
        /// <param name="value">String value of the data to be encoded with this token.</param>
        public void SetValue(int TokenId, string value)
        {
            SetValue(TokenId, value, TokenMapperValueOptions.None);
        }

        /// <summary>Gets the default string value for the specified token as specified in the
        /// map sheet.
        /// </summary>
        /// <param name="tokenInfo">Reference object to the token information</param>
        /// <returns>Returns the string contained in the column default value or an empty
        /// string if the column contains no default.</returns>
        public string GetTemplateValue(TokenMapper.TokenTableEntry tokenInfo)
        {
            string rv = "";

            try
            {
                // Container-code tokens never return a template default.
                if (tokenInfo != null && tokenInfo.Functionality != TokenFunctionality.Shipping_GenerateContainerCode)
                {
                    rv = ((TokenMapper.LoopTableEntry)tokenInfo.LoopTable).Table.Columns[tokenInfo.ColumnIndex].DefaultValue.ToString();
                }
                return rv;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException("GetTemplateValue", ex);
            }
        }

        /// <summary>Gets the default string value for the specified token as specified in the
        /// map sheet.
        /// </summary>
        /// <param name="TokenId">Token identifier of the item to set</param>
        /// <returns>Returns the string contained in the column default value or an empty
        /// string if the column contains no default.</returns>
        public string GetTemplateValue(int TokenId)
        {
            return GetTemplateValue((TokenTableEntry) FindToken(TokenId));
        }

        /// <summary>Returns the displayable string of the lookup value if the lookup
        /// idendifier exist in the lookup table.
        /// </summary>
        /// <param name="tokenInfo">Reference object to the token information</param>
        /// <param name="value">String value to match from lookup table</param>
        /// <returns>The string value for the displayable description of the given lookup
        /// or null if not found.</returns>
        public string GetDisplayValue(TokenMapper.TokenTableEntry tokenInfo, string value)
        {
            try
            {
                if (tokenInfo == null)
                {
                    return null;
                }
                return tokenInfo.LookupValues.GetDisplayValue(value);
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException("GetDisplayValue", ex);
            }
        }

        /// <summary>Returns the displayable string of the lookup value if the lookup
        /// idendifier exist in the lookup table.
        /// </summary>
        /// <param name="tokenInfo">Reference object to the token information</param>
        /// <param name="value">String value to match from lookup table</param>
        /// <returns>The string value for the displayable description of the specified
        /// column or null if not found.</returns>
        public string GetDisplayValue(int TokenId, string value)
        {
            return GetDisplayValue((TokenTableEntry) FindToken(TokenId), value);
        }

        /// <summary>Returns the lookup value of the displayable string if the lookup
        /// value exist in the lookup table.
        /// </summary>
        /// <param name="tokenInfo">Reference object to the token information</param>
        /// <param name="value">String value to match from lookup table</param>
        /// <returns>The string value for the lookup identifier of the given displayable value
        /// or null if not found.</returns>
        public string GetLookupValue(TokenMapper.TokenTableEntry tokenInfo, string value)
        {
            try
            {
                if (tokenInfo == null)
                {
                    return null;
                }
                return tokenInfo.LookupValues.GetLookupValue(value);
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException("GetLookupValue", ex);
            }
        }

        /// <summary>Returns the lookup value of the displayable string if the lookup
        /// value exist in the lookup table.
        /// </summary>
        /// <param name="tokenInfo">Reference object to the token information</param>
        /// <param name="value">String value to match from lookup table</param>
        /// <returns>The string value for the lookup identifier of the given displayable value
        /// or null if not found.</returns>
        public string GetLookupValue(int TokenId, string value)
        {
            return GetLookupValue((TokenTableEntry) FindToken(TokenId), value);
        }

        /// <summary>Returns the valid XML string item list from the loaded map.
        /// </summary>
        /// <param name="TokenId">Token identifier of the item list to retreive</param>
        /// <returns>An empty result node (/&gt;) if the item list for this token
        /// has not been specified; otherwise, a complete XML object including the
        /// Items node of this token.</returns>
        public string GetItemList(int TokenId)
        {
            try
            {
                XmlNode TokenNode;

                // The token id is placed straight into the XPath. Integers cannot break the
                // expression.
                if ((TokenNode = oActiveMapNode.SelectSingleNode(string.Format("TokenIDs/Token[@ID='{0}']/Items", TokenId))) == null)
                {
                    return "<Items />";
                }
                return TokenNode.OuterXml;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException("GetItemList", ex);
            }
        }

        /// <summary>Returns the incremented value by specified value.
        /// </summary>
        /// <param name="tokenInfo">Referenced info object of the token to modify.</param>
        /// <param name="value">Value to increment the specified token in the argument.</param>
        /// <returns>The resulting value of the token.</returns>
        public string AddValue(TokenMapper.TokenTableEntry tokenInfo, string value)
        {
            double decValue;
            string oldValue = "";
            string newValue;

            try
            {
                if (tokenInfo != null)
                {
                    // The current value is read before the empty-increment check, so a dirty token
                    // is refreshed even when nothing is added.
                    oldValue = GetValue(tokenInfo);
                    if (string.IsNullOrEmpty(value))
                    {
                        return oldValue;
                    }
                    switch (tokenInfo.DataType)
                    {
                        case DataFormat.IntegerNumber:
                        case DataFormat.WholeNumber:
                        case DataFormat.NumericLeadingZeros:
                        case DataFormat.DoubleNumber:
                        case DataFormat.FiveDigitTime:
                        case DataFormat.IntegerNumberOptional:
                        case DataFormat.WholeNumberOptional:
                        case DataFormat.DoubleNumberOptional:

                            decValue = Conversions.StrToFloat(value);
                            // A zero increment, or text that converts to zero, leaves the token
                            // untouched.
                            if (decValue == 0)
                            {
                                return oldValue;
                            }
                            decValue = Conversions.StrToFloat(oldValue) + decValue;
                            // The conversion to decimal before ToString avoids double's round-trip
                            // digits. For example, 0.1 plus 0.2 prints as "0.3" rather than
                            // "0.30000000000000004".
                            oldValue = ((decimal)decValue).ToString();
                            break;
                        default:
                            // Non-numeric tokens append the text, for example "AB" plus "C" gives
                            // "ABC".
                            oldValue = this.GetValue(tokenInfo) + value;
                            break;
                    }
                    this.SetValue(tokenInfo, oldValue);
                }
                return oldValue;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException("AddValue", ex);
            }
        }

        /// <summary>Returns the incremented value by specified value.
        /// </summary>
        /// <param name="tokenInfo">Referenced info object of the token to modify.</param>
        /// <param name="value">Value to increment the specified token in the argument.</param>
        /// <returns>The resulting value of the token.</returns>
        public string AddValue(int TokenId, string value)
        {
            return AddValue((TokenTableEntry) FindToken(TokenId), value);
        }

        /// <summary>Sets the environment with the requested find query and query sort order for a
        /// specific matching loop.
        /// </summary>
        /// <param name="TokenId">Identifier for token to match in map.</param>
        /// <param name="Value">The string value required to match in the result.</param>
        /// <returns>Returns TRUE, if the query was successful in finding a value in
        /// another loop, otherwise FALSE.</returns>
        public bool FindTokenValue(int TokenId, string Value)
        {
            try
            {
                TokenTableEntry info = (TokenTableEntry) FindToken(TokenId);
                // Single quotes are doubled so the value stays one DataView string literal. For
                // example, O'Neil becomes 'O''Neil'. A token or match that is not found resets the
                // top-level loop to its first row.
                if (info == null || !LoopTraceSet(info.LoopTable.Id, string.Format("T{0}='{1}'", TokenId, (Value ?? "").Replace("'", "''"))))
                {
                    SetLoopIndex(0, 0);
                    return false;
                }
                return true;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException("FindTokenValue", ex);
            }
        }

        /// <summary>Gets the row count of the currently active loop.
        /// </summary>
        /// <returns>The count of the records (rows) in the active loop.</returns>
        public int GetLoopTraceCount()
        {
            return oLoopTraceTable != null ? oLoopTraceTable.RowCount : 0;
        }

        /// <summary>Gets the row index of the currently active loop.
        /// </summary>
        /// <returns>The one-based index of the row in the active loop.</returns>
        public int GetLoopTraceIndex()
        {
            return oLoopTraceTable != null ? oLoopTraceTable.RowIndex : -1;
        }

        /// <summary>Sets the row index of the currently active loop.
        /// </summary>
        /// <param name='Index'>The one-based index of the row in the active loop.</param>
        public void SetLoopTraceIndex(int Index)
        {
            if (oLoopTraceTable != null)
            {
                // The stored index is zero-based and LoopTraceNext advances it by one, so it is set
                // one before the zero-based row Index - 1 and lands on that row.
                oLoopTraceTable.RowIndex = Index - 2;
                LoopTraceNext();
            }
        }

        public bool LoopTraceSetByIdentity(string LoopName, int Identity)
        {
            try
            {
                oLoopTraceTable = null;
                foreach (TokenMapper.LoopTableEntry info in loopTables)
                {
                    if (info.Name == LoopName)
                    {
                        // The identity is an integer, so it is formatted into the filter without
                        // quotes.
                        return LoopTraceSet(info.Id, string.Format("{0}={1}", info.IdentityField, Identity));
                    }
                }
                return false;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException("LoopTraceSetByIdentity", ex);
            }
        }

        /// <summary>Sets the environment with the requested find query and query sort order for a
        /// specific matching loop.
        /// </summary>
        /// <param name="LoopID">Identifier of the loop to sort by and move through the rows.</param>
        /// <param name="Query">The select query filter formatted according to DataView syntax, not
        /// case-sensitive, fields with spaces delimited by square-brackets.</param>
        /// <param name="SortOrder">The sort order formatted as a DataView sort order string for each
        /// field specified, for a maximum of 10 fields.</param>
        public bool LoopTraceSet(int LoopID, string Query, string SortOrder)
        {
            int i, j;
            DataRow dr;
            Stack<int> stkIndex = new Stack<int>();
            Stack<int> stkIdent = new Stack<int>();

            try
            {
                oLoopTraceTable = null;
                foreach (TokenMapper.LoopTableEntry Table in loopTables)
                {
                    TokenMapper.LoopTableEntry ParentLoop;

                    if (Table.Id == LoopID)
                    {
                        // The trace works on a copy of the loop entry. Filtering and sorting it
                        // leaves the live table's selection untouched until the replay below
                        // positions it.
                        oLoopTraceTable = new TokenMapper.LoopTableEntry(Table);
                        oLoopTraceStack.Push(oLoopTraceTable);
                        oLoopTraceTable.Select(Query, SortOrder);
                        // A query that matches no rows leaves every loop index unchanged and
                        // returns false. The copy has still been pushed onto the trace stack.
                        if (oLoopTraceTable.RowCount > 0)
                        {
                            dr = oLoopTraceTable.ActiveRow;
                            ParentLoop = Table;
                            while (ParentLoop != null)
                            {
                                // The walk runs from the traced loop up to the root, pushing each
                                // loop's index and the identity of the matching row at that level.
                                // The stacks then replay it root-first, so a parent is positioned
                                // before its child.
                                stkIndex.Push(ParentLoop.ThisIndex);
                                stkIdent.Push((i = (Int32)dr[ParentLoop.IdentityField]));
                                if (ParentLoop.ParentTable != null)
                                {
                                    // Only the first parent relation is followed. A nested table
                                    // is expected to hang from exactly one parent table.
                                    dr = dr.GetParentRow(dr.Table.ParentRelations[0]);
                                }
                                else
                                {
                                    dr = null;
                                    // The root loop is re-selected with no filter, so its full row
                                    // set can be searched for the identity found above.
                                    ParentLoop.Select();
                                }
                                ParentLoop = (TokenMapper.LoopTableEntry)ParentLoop.ParentTable;
                            }
                            while (stkIndex.Count > 0)
                            {
                                j = stkIndex.Pop();
                                i = stkIdent.Pop();
                                ((TokenMapper.LoopTableEntry)loopTables[j]).Select();
                                // Each ancestor row is found by its identity value rather than by
                                // position, because Select() may have reordered the rows. The
                                // innermost loop is set last, and only that final call passes true
                                // as the third argument.
                                SetLoopIndex(loopTables[j].Id, ((TokenMapper.LoopTableEntry) loopTables[j]).Identity.IndexOf(i), stkIndex.Count == 0);
                            }
                            return true;
                        }
                        break;
                    }
                }
                return false;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException("LoopTraceSet(LoopID, Query, SortOrder)", ex);
            }
        }

        /// <summary>Sets the environment with the requested find query and query sort order for a
        /// specific matching loop.
        /// </summary>
        /// <param name="LoopName">Name of the loop to sort by and move through the rows.</param>
        /// <param name="Query">The find query formatted according to DataView syntax, not
        /// case-sensitive, fields with spaces delimited by square-brackets.</param>
        /// <param name="SortOrder">The sort order formatted as a DataView sort order string for each
        /// field specified, for a maximum of 10 fields.</param>
        public bool LoopTraceSet(string LoopName, string Query, string SortOrder)
        {
            try
            {
                foreach (TokenMapper.LoopTableEntry Table in loopTables)
                {
                    if (Table.Title == LoopName)
                    {
                        return LoopTraceSet(Table.Id, Query, SortOrder);
                    }
                }
                return false;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException("LoopTraceSet(LoopName, Query, SortOrder)", ex);
            }
        }

        /// <summary>Sets the environment with the requested query and query sort order for a
        /// specific matching loop.
        /// </summary>
        /// <param name="LoopID">Identifier of the loop to sort by and move through the rows.</param>
        public bool LoopTraceSet(int LoopID)
        {
            return LoopTraceSet(LoopID, "");
        }

        /// <summary>Sets the environment with the requested query and query sort order for a
        /// specific matching loop.
        /// </summary>
        /// <param name="LoopName">Name of the loop to sort by and move through the rows.</param>
        public bool LoopTraceSet(string LoopName)
        {
            return LoopTraceSet(LoopName, "");
        }

        /// <summary>Sets the environment with the requested find query and query sort order for a
        /// specific matching loop.
        /// </summary>
        /// <param name="LoopID">Identifier of the loop to sort by and move through the rows.</param>
        /// <param name="Query">The find query formatted according to DataView syntax, not
        /// case-sensitive, fields with spaces delimited by square-brackets.</param>
        public bool LoopTraceSet(int LoopID, string Query)
        {
            return LoopTraceSet(LoopID, Query, "");
        }

        /// <summary>Sets the environment with the requested find query and query sort order for a
        /// specific matching loop.
        /// </summary>
        /// <param name="LoopName">Name of the loop to sort by and move through the rows.</param>
        /// <param name="Query">The find query formatted according to DataView syntax, not
        /// case-sensitive, fields with spaces delimited by square-brackets.</param>
        public bool LoopTraceSet(string LoopName, string Query)
        {
            return LoopTraceSet(LoopName, Query, "");
        }

        /// <summary>Sets the environment with the requested find query and query sort order for a
        /// specific matching loop.
        /// </summary>
        /// <param name="LoopID">Identifier of the loop to sort by and move through the rows.</param>
        /// <param name="TokenID">The token identifier of the column being queried.</param>
        /// <param name="Value">The value to match inside the token.</param>
        public bool LoopTraceSet(int LoopID, int TokenID, string Value)
        {
            return LoopTraceSet(LoopID, string.Format("T{0}='{1}'", TokenID, (Value ?? "").Replace("'", "''")));
        }
        #endregion
    }
}
