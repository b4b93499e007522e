/*
 * Checks whether the tokens and loops of the loaded transaction are complete, builds a readable
 * payment-terms string from tokens found by their function, and turns data into XML text in two
 * directions. Validation runs from the top down: ValidateTransaction saves the loop table state
 * and calls ValidateLoop(0), which adds rows for required child loops that are empty. It then
 * traces the rows where a mandatory or conditional token is empty and asks ValidateTokenValue
 * about each one, and restores the loop state before it returns. For output, FormatClientStream
 * walks the rows of client dataset table 0 and their child relations through FormatClientDataRow.
 * FormatClientData(string) parses incoming XML and rewrites it under a NewDataSet root through
 * FormatClientNode, which merges duplicate tokens and sibling loops as it goes. These methods
 * share instance state: ReadOnly, the current loop indexes, oActiveMapNode, the delimiter strings
 * and sHLChildMode.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using EldeNix.Map.Common;
using EldeNix.Map.Common.Serializer;
using EldeNix.Tokenizer.Standard;
using EldeNix.Tokenizer.Identifier;

namespace EldeNix.Map
{
    /// <summary>
    /// Represents a collection by which business objects interact with one another
    /// </summary>
    public partial class TokenMapper : ITokenMapper
    {
        #region General Validations

        /// <summary>
        /// Validates the value of a given token.
        /// </summary>
        /// <returns>Returns the TokenStatus if token value is valid</returns>
        public TokenStatus ValidateTokenValue(TokenMapper.TokenTableEntry tokenInfo, string sValue)
        {
            // Starts with no flags set. Incomplete and Excess are ORed in at the end, so one call
            // can report both.
            TokenStatus status = TokenStatus.NoError;
            bool isValid = true;
            bool hasExcess = false;
            int i, iRow, iDepTokenId;
            string sCond, sCondReq;

            try
            {
                // ReadOnly is set to true while values are read and is put back to its saved value
                // once the branches finish, before the status is built.
                bool bOldReadOnly = ReadOnly;
                ReadOnly = true;

                // A null entry leaves isValid true and hasExcess false, so the call returns
                // NoError.
                if (tokenInfo != null)
                {
                    isValid = true;
                    hasExcess = false;

                    // The branches are tested in order, so a token flagged both UserManditory and
                    // PartnerManditory, or also conditional, only takes the first branch that
                    // matches.
                    if (tokenInfo.UserManditory)
                    {
                        // A null value means the token's stored value is read through GetValue. An
                        // empty string passed in is kept as it is and fails the length check.
                        if (sValue == null) sValue = GetValue(tokenInfo);
                        isValid = sValue.Length > 0;
                    }
                    else if (tokenInfo.IsConditional)
                    {
                        if (sValue == null) sValue = GetValue(tokenInfo);

                        // Each global condition whose TokenId equals this token is applied in
                        // turn, so a later matching condition can overwrite the isValid set by an
                        // earlier one.
                        foreach (TokenMapper.GlobalCondition cond in globalConditions)
                        {
                            if (cond.TokenId == tokenInfo.Id)
                            {
                                sCond = cond.Condition;

                                // The condition is split at its last colon. For "abc:|M5D7", iRow
                                // is 3, sCond[4] is '|' so all is true, sCondReq becomes "M5D7"
                                // and sCond becomes "abc:".
                                iRow = sCond.LastIndexOf(":");
                                bool all = sCond[iRow + 1] == '|';
                                // The requirement text always starts two characters after the
                                // colon, whether or not the character at iRow + 1 is '|'.
                                sCondReq = sCond.Substring(iRow + 2);
                                sCond = sCond.Substring(0, iRow + 1);

                                // When ProcessGlobalCondition rejects the condition text, this
                                // condition leaves isValid and hasExcess as they were.
                                if (ProcessGlobalCondition(sCond))
                                {
                                    // A leading 'M' makes this token's own non-empty value the
                                    // starting validity.
                                    if (sCondReq[0] == 'M')
                                    {
                                        isValid = sValue.Length > 0;
                                    }

                                    // The requirement text is scanned right to left, and i marks
                                    // the last digit of the number being read. For "M5D7": at 'D'
                                    // (iRow 2) Substring(3, 1) gives 7 and i becomes 1; at 'M'
                                    // (iRow 0) Substring(1, 1) gives 5 and i becomes -1.
                                    i = sCondReq.Length - 1;
                                    iRow = i;
                                    for (; iRow >= 0; iRow--)
                                    {
                                        if (sCondReq[iRow] == 'D')
                                        {
                                            iDepTokenId = Conversions.StrToInt(
                                                sCondReq.Substring(iRow + 1, i - iRow));
                                            // A 'D' entry that names this very token marks it as
                                            // Excess.
                                            if (iDepTokenId == tokenInfo.Id)
                                                hasExcess = true;
                                            i = iRow - 1;
                                        }
                                        else if (sCondReq[iRow] == 'M')
                                        {
                                            iDepTokenId = Conversions.StrToInt(
                                                sCondReq.Substring(iRow + 1, i - iRow));
                                            // An 'M' entry that names this token is skipped here,
                                            // because its own value is tested at the leading 'M'
                                            // and at the fallback below.
                                            if (iDepTokenId != tokenInfo.Id)
                                            {
                                                // Only with the '|' flag: isValid becomes true as
                                                // soon as any other listed 'M' token has a value,
                                                // and once true it stays true. The non-short-circuit
                                                // | calls GetValue even when isValid is already
                                                // true.
                                                if (all)
                                                    isValid = isValid | GetValue(iDepTokenId).Length > 0;
                                            }
                                            i = iRow - 1;
                                        }
                                        else if (sCondReq[iRow] == 'N')
                                        {
                                            // An 'N' entry only moves the end marker past its
                                            // number. That number is never read.
                                            i = iRow - 1;
                                        }
                                    }

                                    // If no dependent token made it valid, the token's own value
                                    // decides.
                                    if (!isValid) isValid = sValue.Length > 0;
                                }
                            }
                        }
                    }
                    else if (tokenInfo.PartnerManditory)
                    {
                        // Partner-mandatory tokens follow the same rule as user-mandatory ones:
                        // empty means Incomplete.
                        if (sValue == null) sValue = GetValue(tokenInfo);
                        isValid = sValue.Length > 0;
                    }
                    else
                    {
                        // Tokens that are not mandatory or conditional always pass.
                        isValid = true;
                    }
                }

                ReadOnly = bOldReadOnly;
                // Incomplete is set only from isValid, and Excess only from a 'D' entry that named
                // this token.
                if (isValid == false) status |= TokenStatus.Incomplete;
                if (hasExcess) status |= TokenStatus.Excess;
                return status;
            }
            catch (TokenMapperException ex)
            {
                // Mapper exceptions pass through unchanged. Any other exception is wrapped with
                // the token id and the value in the message.
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException(String.Format(
                    "ValidateTokenValue({0}, \"{1}\")", tokenInfo.Id, sValue), ex);
            }
        }

        /// <summary>
        /// Validates the value of token without specifying a value
        /// </summary>
        /// <param name="TokenId"></param>
        /// <returns></returns>
        public TokenStatus ValidateToken(TokenMapper.TokenTableEntry tokenInfo)
        {
            // Passing null makes the mandatory and conditional branches read the token's current
            // stored value.
            return ValidateTokenValue(tokenInfo, null);
        }

        /// <summary>
        /// Validates the value of a token.
        /// </summary>
        /// <returns>>Returns the TokenStatus if token value is valid</returns>
        public TokenStatus ValidateTokenValue(int TokenId, string sValue)
        {
            // If FindToken yields null for the id, the overload above receives null and reports
            // NoError.
            return ValidateTokenValue((TokenTableEntry)FindToken(TokenId), sValue);
        }

        /// <summary>
        /// Validates the value of token without specifying a value
        /// </summary>
        /// <param name="TokenId"></param>
        /// <returns></returns>
        public TokenStatus ValidateToken(int TokenId)
        {
            return ValidateTokenValue(TokenId, null);
        }

        /// <summary>
        /// Validates the value for a specified token
        /// </summary>
        /// <param name="TokenId"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        public TokenStatus ValidateTokenValue(string TokenId, string Value)
        {
            // Ids may be written as "T12" or "12". A leading T is removed before conversion, so
            // both reach the same integer overload.
            if (TokenId.StartsWith("T"))
                return ValidateTokenValue(Conversions.StrToInt(TokenId.Substring(1)), Value);
            else
                return ValidateTokenValue(Conversions.StrToInt(TokenId), Value);
        }

        /// <summary>
        /// Validates a specified token without specifying a value
        /// </summary>
        /// <param name="TokenId"></param>
        /// <returns></returns>
        public TokenStatus ValidateToken(string TokenId)
        {
            // Uses the same "T" prefix handling as the string overload of ValidateTokenValue.
            if (TokenId.StartsWith("T"))
                return ValidateToken(Conversions.StrToInt(TokenId.Substring(1)));
            else
                return ValidateToken(Conversions.StrToInt(TokenId));
        }

        /// <summary>
        /// Validates a loop with row index
        /// </summary>
        /// <param name="LoopId"></param>
        /// <param name="LoopIndex"></param>
        /// <returns></returns>
        public void ValidateLoopEntry(int LoopId, int LoopIndex)
        {
            try
            {
                // An unknown loop id does nothing.
                LoopTableEntry loopInfo = (LoopTableEntry)FindLoop(LoopId);

                if (loopInfo != null)
                {
                    // The loop's current row index is saved so it can be put back after the
                    // children have been processed.
                    int iCurIndex = GetLoopIndex(LoopId);

                    // Moves to the requested row only when the loop is not already on it.
                    if (loopInfo.RowIndex != LoopIndex)
                        SetLoopIndex(LoopId, LoopIndex);

                    // Child loops are found by scanning every loop table for entries whose
                    // ParentTable is this loop.
                    foreach (LoopTableEntry childLoop in loopTables)
                    {
                        if (childLoop.ParentTable == loopInfo)
                        {
                            // A required child with no rows gets one through AddLoop, so
                            // validation can build structure as well as check it.
                            if (childLoop.Required && childLoop.RowCount < 1)
                            {
                                AddLoop(childLoop.Id);
                            }

                            // Here every child is validated, whether required or not. ValidateLoop
                            // below recurses into required children only.
                            ValidateLoop(childLoop.Id);
                        }
                    }

                    // Returns the loop to the row it was on before the call, leaving the caller's
                    // position unchanged.
                    if (loopInfo.RowIndex != iCurIndex)
                        SetLoopIndex(LoopId, iCurIndex);
                }
            }
            catch (TokenMapperException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException(String.Format(
                    "ValidateLoopEntry({0}, {1})", LoopId, LoopIndex), ex);
            }
        }

        /// <summary>
        /// Validates a loop
        /// </summary>
        /// <param name="LoopId"></param>
        /// <returns></returns>
        public void ValidateLoop(int LoopId)
        {
            try
            {
                // An unknown loop id does nothing.
                LoopTableEntry loopInfo = (LoopTableEntry)FindLoop(LoopId);

                if (loopInfo != null)
                {
                    // The current index is saved because the loop below moves the loop through
                    // every row.
                    int iCurIndex = GetLoopIndex(LoopId);

                    // RowCount is read again on each pass. Each row is made current in turn so
                    // that AddLoop and the child lookups work under that parent row.
                    for (int i = 0; i < loopInfo.RowCount; i++)
                    {
                        SetLoopIndex(LoopId, i);
                        foreach (LoopTableEntry childLoop in loopTables)
                        {
                            if (childLoop.ParentTable == loopInfo)
                            {
                                // Only required children are filled and walked. Each one with no
                                // rows under the current parent row gets one, and then the
                                // recursion continues down its own children.
                                if (childLoop.Required)
                                {
                                    if (childLoop.RowCount < 1)
                                    {
                                        AddLoop(childLoop.Id);
                                    }

                                    // The recursion follows the loop nesting, so nested required
                                    // loops get rows at every level.
                                    ValidateLoop(childLoop.Id);
                                }
                            }
                        }
                    }

                    // Puts the index back to the one saved before the walk.
                    SetLoopIndex(LoopId, iCurIndex);
                }
            }
            catch (TokenMapperException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException(String.Format(
                    "ValidateLoop({0})", LoopId), ex);
            }
        }

        /// <summary>
        /// Validates the transaction
        /// </summary>
        /// <returns></returns>
        public bool ValidateTransaction()
        {
            TokenTableEntry token;

            try
            {
                // Iterate over all manditory tokens.

                LoopTableSave();
                // Loop 0 is used as the starting point. This fills in required loops throughout
                // the structure before any token is checked.
                ValidateLoop(0);

                // Every token in tokenTable is considered. Only mandatory or conditional ones are
                // traced, and the | evaluates both flags.
                foreach (TokenTableEntry token_loopVariable in tokenTable.Values)
                {
                    token = token_loopVariable;
                    if (token.Manditory | token.IsConditional)
                    {
                        // The trace covers only rows of the token's loop where its column is empty
                        // or null. For token 12 the filter is "T12='' OR T12 IS NULL", so rows
                        // that already hold a value are never checked.
                        LoopTraceSet(token.LoopTable.Id, String.Format("T{0}='' OR T{0} IS NULL", token.Id));
                        while (!LoopTraceEof())
                        {
                            // With a null value ValidateTokenValue reads the value of the current
                            // trace row. Only the Incomplete bit counts, so Excess alone does not
                            // fail the transaction.
                            if ((ValidateTokenValue(token, null) & TokenStatus.Incomplete) == TokenStatus.Incomplete)
                            {
                                // There are incomplete tokens

                                LoopTraceFinish();
                                LoopTableRestore();
                                return false;
                            }
                            LoopTraceNext();
                        }
                        LoopTraceFinish();
                    }
                }

                // Reaching this point means no traced row reported Incomplete.
                LoopTableRestore();
                // no manditory tokens were left unanswered

                return true;
            }
            catch (TokenMapperException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException("ValidateTransaction", ex);
            }
        }

        /// <summary>
        /// Unlike the overload without arguments, this one does not call ValidateLoop(0), so it
        /// adds no required loop rows before checking tokens.
        /// </summary>
        public bool ValidateTransaction(int LoopIndex)
        {
            TokenTableEntry token;

            try
            {
                // Iterate over all manditory tokens.

                LoopTableSave();

                foreach (TokenTableEntry token_loopVariable in tokenTable.Values)
                {
                    token = token_loopVariable;
                    if (token.Manditory | token.IsConditional)
                    {
                        // Uses the same empty-or-null filter as the overload above.
                        LoopTraceSet(token.LoopTable.Id, String.Format("T{0}='' OR T{0} IS NULL", token.Id));
                        while (!LoopTraceEof())
                        {
                            // Only trace rows that BelongsToParentLoop accepts for loop 0 and the
                            // given index are validated. Rows outside it are stepped over.
                            if (BelongsToParentLoop(oLoopTraceTable, 0, LoopIndex))
                            {
                                // The first incomplete token in the accepted rows stops the scan,
                                // after the trace and loop state are restored.
                                if ((ValidateTokenValue(token, null) & TokenStatus.Incomplete) == TokenStatus.Incomplete)
                                {
                                    // There are incomplete tokens

                                    LoopTraceFinish();
                                    LoopTableRestore();
                                    return false;
                                }
                            }
                            LoopTraceNext();
                        }
                        LoopTraceFinish();
                    }
                }

                // Restores the loop state saved at the start.
                LoopTableRestore();
                // no manditory tokens were left unanswered

                return true;
            }
            catch (TokenMapperException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException(String.Format(
                    "ValidateTransaction({0})", LoopIndex), ex);
            }
        }
        #endregion

        #region General Functions

        /// <summary>
        /// Returns the net days as a string: the Terms_DaysDue token when it has a value, otherwise
        /// the days between the creation date and the due date, otherwise "".
        /// </summary>
        public string GetTermDueDays()
        {
            string sRet = "";
            string sCreationDate = "";
            string sDue = "";

            try
            {
                // An explicit days-due value takes priority and is returned without further
                // checks.
                sRet = GetValue(FindTokenByFunction(TokenFunctionality.Terms_DaysDue));

                if (sRet == "")
                {
                    if (sCreationDate == "")
                        sCreationDate = GetValue(FindTokenByFunction(TokenFunctionality.General_CreationDate));

                    sDue = GetValue(FindTokenByFunction(TokenFunctionality.Terms_DueDate));

                    // Both dates must be present. If either is missing, the result stays "".
                    if (sCreationDate != "" && sDue != "")
                    {
                        System.DateTime dtDue;
                        System.DateTime dtCreate;

                        // The dates are parsed by Convert.ToDateTime, which uses the current
                        // culture. Only the date parts are compared, so times of day do not change
                        // the count. A due date ten days after creation gives "10", and an earlier
                        // due date gives a negative number.
                        dtDue = Convert.ToDateTime(sDue);
                        dtCreate = Convert.ToDateTime(sCreationDate);
                        sRet = (dtDue.Date - dtCreate.Date).Days.ToString();
                    }
                }
                return sRet;
            }
            catch (Exception ex)
            {
                // Any failure, including an unparsable date, becomes a TokenMapperException that
                // carries only the original message.
                throw new TokenMapperException(string.Format("{0}:{1}", "GetTermDueDays", ex.Message));
            }
        }

        /// <summary>
        /// Creates a discount terms string.
        /// </summary>
        public string CreateDiscountTerms()
        {
            string sType;
            string sDiscountDays;
            string sDiscountPercent;
            string sDiscountDueDate;
            string sDiscountAmount;

            double dDiscountAmount;
            double dDiscountBasis;
            double dCalculatedDiscount;

            string sCreationDate;
            string sTotalDue;
            string sPercent;

            string sTerms = "";

            try
            {
                sTerms = "";

                sType = GetValue(FindTokenByFunction(TokenFunctionality.Terms_Type));

                // An empty type is handled with the basic types, so terms without a type still get
                // the discount/net form.
                if (sType == "Basic" || sType == "" || sType == "Basic Discount Offered" ||
                    sType == "Cash Discount Terms Apply" || sType == "Mutually Defined")
                {
                    // An explicit percent is used when present. Otherwise it is derived from the
                    // discount amount and its basis.
                    sDiscountPercent = GetValue(FindTokenByFunction(TokenFunctionality.Terms_DiscountPercent));

                    if (sDiscountPercent == "")
                    {
                        dDiscountAmount = Conversions.StrToFloat(GetValue(FindTokenByFunction(TokenFunctionality.Terms_DiscountAmount)));
                        dDiscountBasis = Conversions.StrToFloat(GetValue(FindTokenByFunction(TokenFunctionality.General_DiscountBasis)));

                        // Both numbers must be non-zero, which also avoids dividing by zero.
                        // Amount 20 and basis 1000 give 2, formatted "0.###" as "2". Amount 1 and
                        // basis 3 give "33.333".
                        if (dDiscountAmount != 0d && dDiscountBasis != 0d)
                        {
                            dCalculatedDiscount = dDiscountAmount / dDiscountBasis * 100d;
                            sDiscountPercent = dCalculatedDiscount.ToString("0.###");
                        }
                    }

                    // The discount days come from their own token, or else from the days between
                    // the creation date and the discount due date.
                    sDiscountDays = GetValue(FindTokenByFunction(TokenFunctionality.Terms_DiscountDaysDue));

                    if (sDiscountDays == "")
                    {
                        sCreationDate = GetValue(FindTokenByFunction(TokenFunctionality.General_CreationDate));
                        sDiscountDueDate = GetValue(FindTokenByFunction(TokenFunctionality.Terms_DiscountDueDate));

                        if (sCreationDate != "" && sDiscountDueDate != "")
                        {
                            System.DateTime dtDue;
                            System.DateTime dtCreate;

                            dtDue = Convert.ToDateTime(sDiscountDueDate);
                            dtCreate = Convert.ToDateTime(sCreationDate);
                            sDiscountDays = (dtDue.Date - dtCreate.Date).Days.ToString();
                        }
                    }

                    // The discount part appears only when both the percent and the days are known.
                    // Its trailing space separates it from the Net part.
                    if (sDiscountPercent != "" && sDiscountDays != "")
                    {
                        sTerms = string.Format("{0}% {1} ", sDiscountPercent, sDiscountDays);
                    }

                    // The Net part is added on its own. Percent "2", days "10" and due days "30"
                    // give "2% 10 Net 30", and with no discount the text is "Net 30".
                    sTotalDue = GetTermDueDays();
                    if (sTotalDue != "")
                    {
                        sTerms = string.Format("{0}Net {1}", sTerms, sTotalDue);
                    }
                    
                }
                else if (sType == "Fixed Date")
                {
                    // The due date value is used as stored, without date formatting.
                    sTerms = string.Format("Due {0}", GetValue(FindTokenByFunction(TokenFunctionality.Terms_DueDate)));
                }
                else if (sType == "Deferred or Installment")
                {
                    // A deferred amount takes priority over a percent. Amount "500" gives "500 Due
                    // " followed by the deferred due date.
                    sDiscountAmount = GetValue(FindTokenByFunction(TokenFunctionality.Terms_DeferredAmount));

                    if (sDiscountAmount == "")
                    {
                        sDiscountPercent = GetValue(FindTokenByFunction(TokenFunctionality.Terms_DiscountPercent));

                        if (sDiscountPercent != "")
                            sTerms = string.Format("{0}% ", sDiscountPercent);
                    }
                    else
                    {
                        sTerms = string.Format("{0} ", sDiscountAmount);
                    }

                    // "Due" plus the deferred due date is always added, even when neither the
                    // amount nor the percent produced a prefix.
                    sTerms = string.Format("{0}Due {1}", sTerms, GetValue(FindTokenByFunction(TokenFunctionality.Terms_DeferredDueDate)));
                }
                else if (sType == "Discount Not Applicable")
                {
                    // If GetTermDueDays returns "", the text is "Net ", which is not empty, so the
                    // fallbacks below do not apply.
                    sTerms = string.Format("Net {0}", GetTermDueDays());
                }
                else if (sType == "Proximo" || sType == "Special Proximo")
                {
                    // The type name itself starts the text, e.g. "Proximo " followed by the
                    // day-of-month value.
                    sTerms = string.Format("{0} {1}", sType, GetValue(FindTokenByFunction(TokenFunctionality.Terms_DayOfMonth)));
                }
                else if (sType == "Fixed Date, Late Payment Penalty Applies")
                {
                    // The penalty clause is appended only when a percent is present.
                    sTerms = string.Format("Due {0}", GetValue(FindTokenByFunction(TokenFunctionality.Terms_DeferredDueDate)));

                    sPercent = GetValue(FindTokenByFunction(TokenFunctionality.Terms_Percent));
                    if (sPercent != "")
                        sTerms = string.Format("{0}, {1}% late penalty applies", sTerms, sPercent);
                }
                else if (sType == "Liquidation")
                {
                    sTerms = string.Format("Liquidate {0}", GetTermDueDays());
                }
                else if (sType == "Progress Payment")
                {
                    sTerms = string.Format("Progress Payment net {0}", GetTermDueDays());
                }
                else if (sType == "Anticipation")
                {
                    // With days "30" and percent "2" the two strings are joined as "Net
                    // 30Anticipation 2".
                    sTerms = string.Format("Net {0}", GetTermDueDays());

                    sPercent = GetValue(FindTokenByFunction(TokenFunctionality.Terms_Percent));
                    if (sPercent != "")
                    {
                        sTerms = string.Format("{0}Anticipation {1}", sTerms, sPercent);
                    }
                }

                // For any type not listed above, and for branches that produced nothing, the
                // free-text description is tried next and then the raw type.
                if (sTerms == "")
                    sTerms = GetValue(FindTokenByFunction(TokenFunctionality.Terms_Description));
                if (sTerms == "")
                    sTerms = sType;
            }
            catch
            {
                // Any exception inside the builder yields an empty terms string instead of an
                // error.
                sTerms = ("");
            }
            return sTerms;
        }

        /// <summary>
        /// Splits a code at 3 plus the length of Ucc128Company. With a company of length 7 the
        /// split falls at 10, so a 20-character code gives its first 10 characters for type 1 and
        /// its last 10 for type 2.
        /// </summary>
        public string ParseUCC128(string sUCC128, int iType)
        {
            int iSplitposition;
            string sRet = "";

            iSplitposition = 3 + Ucc128Company.Length;
            if (iSplitposition > sUCC128.Length)
            {
                // Clamping keeps Substring inside the string when the code is shorter than the
                // prefix. Type 1 then returns the whole code and type 2 returns "".
                iSplitposition = sUCC128.Length;
            }

            // Any iType other than 1 or 2 returns "".
            switch (iType)
            {
                case 1:
                    sRet = sUCC128.Substring(0, iSplitposition);
                    break;
                case 2:
                    if (iSplitposition < sUCC128.Length)
                    {
                        sRet = sUCC128.Substring(iSplitposition);
                    }
                    else
                    {
                        sRet = "";
                    }
                    break;
            }
            return sRet;
        }

        public string ReFormatValue(int TokenId, string sValue)
        {
            // The token is looked up by id and both are handed to Conversions. There is no empty
            // check here, unlike the two methods below.
            return Conversions.ReFormatValue(FindToken(TokenId), sValue);
        }

        public string UnFormatValue(int TokenId, string sValue)
        {
            // Null or empty input returns "" without looking the token up.
            if (String.IsNullOrEmpty(sValue))
            {
                return "";
            }

            return Conversions.UnFormatValue(FindToken(TokenId), sValue);
        }

        public string FormatValue(int TokenId, string sValue)
        {
            // Null or empty input returns "" without looking the token up.
            if (String.IsNullOrEmpty(sValue))
            {
                return "";
            }

            return Conversions.FormatValue(FindToken(TokenId), sValue);
        }
        #endregion

        #region Format functions
        /// <summary>
        /// Two loop nodes can be merged only when the first has at least one Token child with a
        /// readable integer Id and the second shares none of those Ids. Token children whose Id is
        /// missing or not numeric are ignored on both sides.
        /// </summary>
        private bool CanCombineLoopNodes(XmlNode node1, XmlNode node2)
        {
            int tokenId;
            List<int> tokenIds = new List<int>();

            try
            {
                foreach (XmlNode childTokenNode1 in node1.ChildNodes)
                {
                    if (childTokenNode1.Name == "Token")
                    {
                        try
                        {
                            tokenId = Convert.ToInt32(childTokenNode1.Attributes["Id"].InnerText);
                            if (!tokenIds.Contains(tokenId))
                            {
                                tokenIds.Add(tokenId);
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                // A first node with no usable token ids is never merged.
                if (tokenIds.Count == 0)
                {
                    return false;
                }

                foreach (XmlNode childTokenNode2 in node2.ChildNodes)
                {
                    if (childTokenNode2.Name == "Token")
                    {
                        try
                        {
                            tokenId = Convert.ToInt32(childTokenNode2.Attributes["Id"].InnerText);
                            if (tokenIds.Contains(tokenId))
                            {
                                // One shared token id is enough to keep the nodes apart, so a
                                // repeated token never ends up twice in one merged loop.
                                return false;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                return true;
            }
            catch (TokenMapperException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException("CanCombineLoopNodes", ex);
            }
        }

        public string FormatClientData()
        {
            // A TransactionId of -1 tells FormatClientDataRow to write every child row.
            return FormatClientData(-1);
        }
        public string FormatClientData(int TransactionId)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            MemoryStream oStream = FormatClientStream(TransactionId, true);
            // GetBuffer can be larger than the data written, so only Length bytes are decoded.
            return encoding.GetString(oStream.GetBuffer(), 0, (int)oStream.Length);
        }

        public MemoryStream FormatClientStream(int TransactionId, bool IncludeDatasetName)
        {
            // The writer stays open. The stream is returned positioned after the written bytes, so
            // a caller that reads it as a stream must reset Position first.
            MemoryStream oStream = new MemoryStream();
            XmlTextWriter oWriter = new XmlTextWriter(oStream, Encoding.UTF8);
            bool bFirstFlag = true;

            if (OnDebug != null)
            {
                OnDebug(this, new TokenMapperEventArgs(String.Format(
                    "Formatting Client Data: {0}", DateTime.Now)));
            }

            try
            {
                // Flushing and moving to position 0 before the XML declaration makes the document
                // start at the beginning of the stream.
                oWriter.Flush();
                oStream.Position = 0;
                oWriter.WriteStartDocument();
                oWriter.Flush();

                // Only rows of the first table are roots. Rows of other tables are reached through
                // child relations.
                DataTable dt = oClientDataSet.Tables[0];

                // When requested, the dataset name wraps all rows as a single root element.
                if (IncludeDatasetName)
                    oWriter.WriteStartElement(oClientDataSet.DataSetName);

                foreach (DataRow row in dt.Rows)
                {
                    // Only the first root row receives the header attributes.
                    FormatClientDataRow(oWriter, row, bFirstFlag, TransactionId);
                    bFirstFlag = false;
                }

                if (IncludeDatasetName)
                    oWriter.WriteEndElement();

                oWriter.Flush();

                if (OnDebug != null)
                {
                    OnDebug(this, new TokenMapperEventArgs(String.Format(
                        "Client Data Format complete: {0}", DateTime.Now)));
                }

                return oStream;
            }
            catch (TokenMapperException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException("FormatClientData", ex);
            }
        }

        private void FormatClientDataRow(XmlTextWriter writer, DataRow Row, bool FirstFlag, int TransactionId)
        {
            int iCountdown = 0;
            string sDate;

            try
            {
                // Each row becomes an element named after its table.
                writer.WriteStartElement(Row.Table.TableName);

                if (FirstFlag)
                {
                    // Header attributes come from the active map node and its parent. Delimiters
                    // are written as integer character codes, so a "~" delimiter is written as
                    // "126".
                    writer.WriteAttributeString("NativeMap", NativeMap.ToString().ToLower());
                    writer.WriteAttributeString("EdiStandard", oActiveMapNode["Standard"].InnerText);
                    writer.WriteAttributeString("EdiVersion", oActiveMapNode["X12Version"].InnerText);
                    writer.WriteAttributeString("TxnNumber", oActiveMapNode["TransactionID"].InnerText);
                    writer.WriteAttributeString("TransDesc", oActiveMapNode["TransDesc"].InnerText);
                    writer.WriteAttributeString("PrjVersion", oActiveMapNode.ParentNode["PrjVersion"].InnerText);
                    writer.WriteAttributeString("Direction", oActiveMapNode["Direction"].InnerText);
                    writer.WriteAttributeString("EDFSuffix", oActiveMapNode["EDFSuffix"].InnerText);
                    writer.WriteAttributeString("EDFPrefix", oActiveMapNode.ParentNode["EDFPrefix"].InnerText);
                    writer.WriteAttributeString(
                        "SegmentDelimiter",
                        ((int)SegmentDelimiter[0]).ToString());
                    writer.WriteAttributeString(
                        "ElementDelimiter",
                        ((int)ElementDelimiter[0]).ToString());
                    writer.WriteAttributeString(
                        "SubElementDelimiter",
                        ((int)SubElementDelimiter[0]).ToString());
                    writer.WriteAttributeString(
                        "RepetitionSeperator",
                        ((int)RepetitionSeparator[0]).ToString());
                    // The release character and decimal mark are optional and are written only
                    // when set.
                    if (!String.IsNullOrEmpty(ReleaseCharacter)) writer.WriteAttributeString(
                            "ReleaseCharacter", ((int)ReleaseCharacter[0]).ToString());
                    if (!String.IsNullOrEmpty(DecimalMark)) writer.WriteAttributeString(
                            "DecimalMark", ((int)DecimalMark[0]).ToString());
                }

                foreach (DataColumn column in Row.Table.Columns)
                {
                    try
                    {
                        // Auto-increment key columns are written only for rows of tables without
                        // child relations.
                        if (column.AutoIncrement)
                        {
                            if (Row.Table.ChildRelations.Count == 0)
                            {
                                writer.WriteElementString(column.Caption, Row[column].ToString());
                            }
                        }
                        else if (
                            !column.Caption.EndsWith("_Id") &&
                            column.ColumnMapping == System.Data.MappingType.Element &&
                            !(Row[column] is DBNull) &&
                            !String.IsNullOrEmpty(((string)Row[column]))
                        )
                        {
                            // Columns are matched to tokens by column name. A column with no
                            // matching token is not written.
                            TokenTableEntry token = FindToken(column.ColumnName);
                            if (token != null)
                            {
                                // Date and time values are written in the sortable "s" pattern. A
                                // value that fails to parse is dropped without error.
                                if (token.DataType == DataFormat.Date || token.DataType == DataFormat.Time)
                                {
                                    try
                                    {
                                        sDate = ((string)Row[column]).Trim();
                                        if (sDate.Length > 0)
                                        {
                                            DateTime d = Convert.ToDateTime(Row[column]);
                                            sDate = d.ToString("s");
                                            writer.WriteElementString(column.Caption, sDate);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                else
                                {
                                    writer.WriteElementString(column.Caption, (string)Row[column]);
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                if (TransactionId == -1)
                {
                    foreach (DataRelation child in Row.Table.ChildRelations)
                    {
                        foreach (DataRow childRow in Row.GetChildRows(child))
                        {
                            // With -1, every descendant row is written recursively.
                            FormatClientDataRow(writer, childRow, false, -1);
                        }
                    }
                }
                else
                {
                    // iCountdown counts child rows across all relations of this row, and only the
                    // row at position TransactionId is written, together with all of its
                    // descendants. With one relation holding four rows and TransactionId 2, only
                    // the third row is written.
                    foreach (DataRelation child in Row.Table.ChildRelations)
                    {
                        foreach (DataRow childRow in Row.GetChildRows(child))
                        {
                            if (iCountdown == TransactionId)
                            {
                                FormatClientDataRow(writer, childRow, false, -1);
                                iCountdown++;
                                // The break leaves only the current relation. Since iCountdown is
                                // now past TransactionId, no later relation can match, so at most
                                // one child row is written.
                                break;
                            }
                            iCountdown++;
                        }
                    }
                }

                writer.WriteEndElement();
            }
            catch (TokenMapperException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException("FormatClientDataRow", ex);
            }
        }

        /// <summary>
        /// Formats the provided string into a clientdataset based XML ready to be imported into a target client dataset
        /// </summary>
        /// <param name="TcNetData"></param>
        /// <returns></returns>
        private string FormatClientData(string TcNetData)
        {
            // Parses the incoming XML and writes it under a NewDataSet root. FormatClientNode
            // drops Id-type attributes, unformats token text and merges duplicates along the way.
            MemoryStream oStream = new MemoryStream();
            XmlTextWriter oWriter = new XmlTextWriter(oStream, Encoding.UTF8);
            XmlDocument xmlBuilder = new XmlDocument();
            UTF8Encoding encoding = new UTF8Encoding();
            List<int> thisSkipList = new List<int>();

            // With XmlResolver set to null, the parser does not load external resources named in
            // the document.
            xmlBuilder.XmlResolver = null;

            if (OnDebug != null)
            {
                OnDebug(this, new TokenMapperEventArgs(String.Format(
                    "Formatting Client Data: {0}", DateTime.Now)));
            }

            try
            {
                // The transaction map is chosen from the data, and the use flags are reset before
                // FormatClientNode sets IsUsed on each token it meets.
                FindTransactionMap(TcNetData);
                ResetUseFlags(false);

                xmlBuilder.InnerXml = TcNetData;

                oWriter.Flush();
                oStream.Position = 0;
                oWriter.WriteStartDocument();
                oWriter.Flush();
                oWriter.WriteStartElement("NewDataSet");

                // The top-level nodes share one skip list. Each element's children get their own
                // list inside FormatClientNode.
                foreach (XmlNode childNode in xmlBuilder.ChildNodes)
                {
                    FormatClientNode(oWriter, childNode, null, thisSkipList);
                }

                oWriter.WriteEndElement();
                oWriter.Flush();

                if (OnDebug != null)
                {
                    OnDebug(this, new TokenMapperEventArgs(String.Format(
                        "Client Data Format complete: {0}", DateTime.Now)));
                }

                return encoding.GetString(oStream.GetBuffer(), 0, (int)oStream.Length);
            }
            catch (TokenMapperException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException("FormatClientData", ex);
            }
        }

        /// <summary>
        /// Determines if a node has child loops
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private bool HasChildLoops(XmlElement node)
        {
            // Despite its name, this returns true when the node, or any nested Loop or Hl below
            // it, has at least one child that is not a Loop or Hl. In other words, it tests
            // whether there is any real content under layers of loop wrappers.
            if (!node.HasChildNodes)
            {
                return false;
            }

            foreach (XmlElement childNode in node.ChildNodes)
            {
                if (childNode.Name != "Loop" && childNode.Name != "Hl")
                {
                    return true;
                }
                else if (HasChildLoops(childNode))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Recursively copies one source node to the writer. Token, Loop and Hl nodes get renamed
        /// elements, and other elements keep their names. thisSkipList holds the token ids already
        /// written under the same parent.
        /// </summary>
        private void FormatClientNode(XmlTextWriter writer, XmlNode node, TokenTableEntry parentToken, List<int> thisSkipList)
        {
            int Id = 0;
            int iOpenElements = 0;
            int iMaxLength;
            bool bFirstNodeWithNoChildHl = true;
            StringBuilder oMultilineBuilder;
            XmlNode oActiveNode;
            TokenTableEntry tokenInfo = null;
            LoopTableEntry loopInfo;
            // Each node passes a fresh list to its children, so duplicate suppression applies only
            // among siblings.
            List<int> myChildSkipList = new List<int>();

            try
            {
                // Dump text nodes.

                if (node.NodeType == XmlNodeType.CDATA || node.NodeType == XmlNodeType.Text)
                {
                    if (parentToken != null)
                    {
                        // Give back the original formatted value.
                        writer.WriteString(Conversions.UnFormatValue(parentToken, node.InnerText));
                    }
                    else
                    {
                        writer.WriteString(node.InnerText);
                    }
                    return;
                }
                else if (node.NodeType == XmlNodeType.XmlDeclaration)
                {
                    return;
                }

                // Create the relavant node heirachy.

                if (node.Name == "Token")
                {
                    try
                    {
                        // A Token without a numeric Id is dropped along with its content.
                        Id = Convert.ToInt32(node.Attributes["Id"].InnerText);
                    }
                    catch
                    {
                        return;
                    }

                    iOpenElements++;

                    // Only the first Token with a given Id among siblings is written, because the
                    // later ones are merged into it below.
                    if (thisSkipList.Contains(Id))
                    {
                        return;
                    }

                    thisSkipList.Add(Id);

                    if ((tokenInfo = (TokenTableEntry)FindToken(Id)) != null)
                    {
                        // Marks the token as used so that the flags cleared by ResetUseFlags show
                        // which tokens appeared.
                        tokenInfo.IsUsed = true;
                        if(tokenInfo.DataType == DataFormat.String && tokenInfo.SubType != SubFormat.NoFormat )
                        {
                            // Where there is more than one instance of the node in the same parent we need
                            // to combine the values and replace the node with a single instance.

                            oMultilineBuilder = new StringBuilder();
                            iMaxLength = 0;
                            bFirstNodeWithNoChildHl = true;

                            // Every sibling Token with this Id, including this node, is visited in
                            // document order and its text is appended.
                            foreach (XmlNode xnDuplicate in node.ParentNode.SelectNodes(
                                String.Format("Token[@Id='{0}']", Id)))
                            {
                                switch (tokenInfo.SubType)
                                {
                                    case SubFormat.MultiLine:

                                        // For MultiLine, a line break goes before each value after
                                        // the first, unless the length taken from the previous
                                        // duplicate's next sibling equals MaxLength, in which case
                                        // the text runs on.
                                        if (!bFirstNodeWithNoChildHl && iMaxLength != tokenInfo.MaxLength)
                                        {
                                            oMultilineBuilder.Append("\r\n");
                                        }
                                        if(xnDuplicate.NextSibling != null)
                                        {
                                            iMaxLength = xnDuplicate.NextSibling.InnerText.Length;
                                        }
                                     
                                        break;
                                    case SubFormat.Paragraph:
                                        // Paragraph and Concatenate add their separator before
                                        // every value, the first included, so two values "A" and
                                        // "B" concatenate to " A B".
                                        oMultilineBuilder.Append("\r\n");
                                        break;
                                    case SubFormat.Concatenate:
                                        oMultilineBuilder.Append(" ");
                                        break;
                                }

                                oMultilineBuilder.Append(xnDuplicate.InnerText);

                                // The first node is kept and receives the merged text. Later
                                // duplicates are removed from the parent so they are not written
                                // again.
                                if (bFirstNodeWithNoChildHl)
                                {
                                    bFirstNodeWithNoChildHl = false;
                                }
                                else
                                {
                                    node.ParentNode.RemoveChild(xnDuplicate);
                                }
                            }

                            // When the token holds CDATA, the merged text is put into that CDATA
                            // node so it stays CDATA in the output.
                            if (node.HasChildNodes && node.FirstChild.NodeType == XmlNodeType.CDATA)
                            {
                                node.FirstChild.InnerText = oMultilineBuilder.ToString();
                            }
                            else
                            {
                                node.InnerText = oMultilineBuilder.ToString();
                            }
                        }
                        else
                        {
                            switch (tokenInfo.DataType)
                            {
                                case DataFormat.Currency:
                                case DataFormat.Decimal:
                                case DataFormat.Double:
                                case DataFormat.Percent:
                                case DataFormat.Rate:
                                case DataFormat.UnformattedDouble:
                                case DataFormat.Money:
                                case DataFormat.UnformattedCurrency:
                                    // For numeric types, a custom decimal mark is replaced with a
                                    // period, so "12,50" with mark "," becomes "12.50".
                                    if (!String.IsNullOrEmpty(DecimalMark))
                                        node.InnerText = node.InnerText.Replace(DecimalMark, ".");
                                    break;
                            }
                        }
                    }

                    // The element name is "T" plus the Id, so Id 45 is written as T45.
                    writer.WriteStartElement(String.Format("T{0}", node.Attributes["Id"].InnerText));
                }
                else if (node.Name == "Loop")
                {
                    // A loop with no real content is left out entirely.
                    if (!HasChildLoops((XmlElement)node))
                    {
                        return;
                    }

                    // Only loops whose map entry has an empty HL are merged. Consecutive siblings
                    // with the same LoopId are folded into this node while they share no token
                    // ids, and merging stops at the first different node or overlap.
                    if (bFirstNodeWithNoChildHl &&
                        (loopInfo = (LoopTableEntry)FindLoop(Convert.ToInt32(node.Attributes["LoopId"].InnerText))) != null &&
                        loopInfo.HL.Length == 0)
                    {
                        while (node.NextSibling != null)
                        {
                            if (node.NextSibling.Name == node.Name && node.NextSibling.Attributes["LoopId"].InnerText == node.Attributes["LoopId"].InnerText)
                            {
                                if (CanCombineLoopNodes(node, node.NextSibling))
                                {
                                    // The sibling's content is appended and the sibling is
                                    // removed, so the outer iteration never visits it.
                                    node.InnerXml = node.InnerXml + node.NextSibling.InnerXml;
                                    node.ParentNode.RemoveChild(node.NextSibling);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }

                    iOpenElements++;
                    writer.WriteStartElement(String.Format("Loop_{0}", node.Attributes["LoopId"].InnerText));
                    // Clearing the parent's list lets token ids written before this loop be
                    // written again by later siblings.
                    thisSkipList.Clear();
                }
                else if (node.Name == "Hl")
                {
                    if (!HasChildLoops((XmlElement)node))
                    {
                        return;
                    }

                    // The Hl's map entry is found by its Id. A wrapper element named by the
                    // entry's Node attribute is opened only when the entry's Id is "0". Otherwise
                    // the children go into the element that is already open.
                    oActiveNode = oActiveMapNode.SelectSingleNode(String.Format(
                        TokenMapper.TXN_XPATH_LOOPHL_QUERY, node.Attributes["Id"].InnerText));

                    if (oActiveNode.Attributes["Id"].InnerText == "0")
                    {
                        iOpenElements++;
                        writer.WriteStartElement(oActiveNode.Attributes["Node"].InnerText);
                        thisSkipList.Clear();
                    }
                }
                else
                {
                    iOpenElements++;
                    writer.WriteStartElement(node.Name);
                    // The EDI and transaction nodes also reset the skip list for the siblings that
                    // follow.
                    if (node.Name == TokenMapper.XML_DATA_EDI_NODE ||
                      node.Name == TokenMapper.XML_DATA_TXN_NODE)
                    {
                        thisSkipList.Clear();
                    }
                }

                // Add the relavant node attributes.

                if (node.Attributes != null)
                {
                    foreach (XmlAttribute attr in node.Attributes)
                    {
                        // Id, LoopId, SegNum and SegmentId are not copied as attributes. Every
                        // other attribute is.
                        switch (attr.Name)
                        {
                            case "Id":
                            case "LoopId":
                            case "SegNum":
                            case "SegmentId":
                                break;
                            default:
                                writer.WriteAttributeString(attr.Name, attr.InnerText);
                                break;
                        }
                    }
                }

                // Recurse down the document heirarchy.

                if (node.ChildNodes != null)
                {
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        // This node's token entry, or null, becomes the children's parentToken, so
                        // only text directly inside a Token is unformatted.
                        FormatClientNode(writer, childNode, tokenInfo, myChildSkipList);
                    }
                }

                // Closes only the elements this call opened, which is zero or one.
                while (iOpenElements > 0)
                {
                    iOpenElements--;
                    writer.WriteEndElement();
                }
            }
            catch (TokenMapperException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException("FormatClientNode", ex);
            }
        }
        #endregion

        #region Format Server functions


        /// <summary>
        /// A token whose AlternatePos is 0 is left out when a later non-alias token in the same
        /// loop shares the first 16 characters of its order key and has a value in the row. All
        /// other tokens are included.
        /// </summary>
        private bool CanIncludeToken(TokenTableEntry tokenInfo, DataRow row)
        {
            try
            {
                if (tokenInfo.AlternatePos == 0)
                {
                    for (int i = 0; i < ((LoopTableEntry)tokenInfo.LoopTable).TokenOrder.Keys.Count; i++)
                    {
                        string ss2 = ((LoopTableEntry)tokenInfo.LoopTable).TokenOrder.Keys[i];

                        // Order keys must have at least 17 characters. A key with 'L' at index 16
                        // is never considered, and only keys that sort after this token's key are
                        // compared.
                        if (ss2[16] != 'L' && string.Compare(ss2, tokenInfo.OrderKey) > 0)
                        {
                            if (FindToken(((LoopTableEntry)tokenInfo.LoopTable).TokenOrder.Values[i]).AliasOf == 0)
                            {
                                // Equal first 16 characters place the two tokens in the same
                                // position group, and a value in the later one takes precedence.
                                if (string.Compare(ss2.Substring(0, 16), tokenInfo.OrderKey.Substring(0, 16)) == 0)
                                {
                                    if (row[((LoopTableEntry)tokenInfo.LoopTable).TokenOrder.Values[i]].ToString().Length > 0)
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (TokenMapperException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException("CanIncludeToken", ex);
            }
        }

        /// <summary>
        /// Formats the ClientDataSet into a string so it could be placed in an XmlCarrier
        /// </summary>
        /// <returns></returns>
        private string FormatServerData()
        {
            MemoryStream oStream = new MemoryStream();
            XmlTextWriter oWriter = new XmlTextWriter(oStream, Encoding.UTF8);
            UTF8Encoding encoding = new UTF8Encoding();

            if (OnDebug != null)
            {
                OnDebug(this, new TokenMapperEventArgs(String.Format(
                    "Formatting Server Data: {0}", DateTime.Now)));
            }

            try
            {
                // The HL child code is read and upper-cased into sHLChildMode before any rows are
                // written, so row formatting sees this transaction's value.
                sHLChildMode = Value[FindTokenByFunction(TokenFunctionality.HL_Child_Code)].ToUpper();

                oWriter.Flush();
                oStream.Position = 0;
                oWriter.WriteStartDocument();
                oWriter.Flush();

                foreach (DataRow row in oClientDataSet.Tables[0].Rows)
                {
                    FormatServerDataRow(oWriter, row, "");
                }

                oWriter.Flush();

                if (OnDebug != null)
                {
                    OnDebug(this, new TokenMapperEventArgs(String.Format(
                        "Server Data Format complete: {0}", DateTime.Now)));
                }

                // Only the bytes actually written are decoded from the stream buffer.
                return encoding.GetString(oStream.GetBuffer(), 0, (int)oStream.Length);
            }
            catch (TokenMapperException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenMapperException("FormatServerData", ex);
            }
        }

        #endregion
    }
}
