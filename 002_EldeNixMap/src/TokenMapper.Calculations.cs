/*
 * Evaluates expressions stored on tokens, in which '@' followed by a number refers to a token, and
 * writes results back through SetValue. Numeric expressions fold left to right (GetCalcValue,
 * GetTotaledValue, CalculateToken), text expressions splice token values into literal text
 * (GetConcatenatedValue, GetTotalConcatenatedValue), and bracketed comparisons are replaced by
 * their outcome (ProcessConditions, GetComparisonStr_Update). Loop-form expressions repeat over a
 * loop's rows between LoopTableSave and LoopTableRestore, so the caller's positions come back
 * afterwards. The LoopTrace methods step oLoopTraceTable row by row and realign its ancestor
 * loops. The Process... passes use them to evaluate each row's calculation and alias tokens before
 * running the global calculations.
 */
using System.Collections.Generic;
using EldeNix.Tokenizer;

namespace EldeNix.Map
{
    using System;
    using System.Data;
    using System.Text;

    public partial class TokenMapper : ITokenMapper
    {
        /// <summary>
        /// Advances the active trace table one row and brings every enclosing loop into line with
        /// that row's data. It returns false when there is no trace table or the advance leaves
        /// RowIndex at -1, and true otherwise. Callers use it in a check-then-process-then-advance
        /// loop with LoopTraceEof, as ProcessGlobalCalculation and the Process...Calculations
        /// passes do.
        /// </summary>
        public bool LoopTraceNext()
        {
            int lngObjectIdentity;
            int lngObjectId;
            int lngIndex;
            DataRow drTokens;
            // These two stacks hold the loop-table indexes and identities of levels whose identity
            // was not found in their current Identity list; they are pushed innermost first, so
            // they pop outermost first.
            Stack<int> colTempId = new Stack<int>();
            Stack<int> colTempIdentity = new Stack<int>();
            try
            {
                if (oLoopTraceTable == null)
                {
                    return false;
                }

                oLoopTraceTable.RowIndex++;

                // A RowIndex of -1 after the increment is the end marker that LoopTraceEof also
                // tests; the enclosing loops are left as they were.
                if (oLoopTraceTable.RowIndex == -1)
                {
                    return false;
                }

                // The walk starts at the loop table registered under the trace table's ThisIndex,
                // with drTokens on the trace table's active row; at each level the row's
                // IdentityField value names the entry of that table's Identity list that should
                // become current.
                TokenMapper.LoopTableEntry oParentLoopTable = (TokenMapper.LoopTableEntry)loopTables[oLoopTraceTable.ThisIndex];
                drTokens = oLoopTraceTable.ActiveRow;

                for (; oParentLoopTable != null; oParentLoopTable = ((TokenMapper.LoopTableEntry)oParentLoopTable.ParentTable))
                {
                    // When the identity is already in this table's Identity list, this level and
                    // all levels above it need no reselecting, so the index is set and the walk
                    // stops. The last argument is true only when nothing was pushed, that is when
                    // the starting table itself matched.
                    lngIndex = oParentLoopTable.Identity.IndexOf((int)drTokens[oParentLoopTable.IdentityField]);
                    if (lngIndex != -1)
                    {
                        SetLoopIndex(oParentLoopTable.Id, lngIndex, colTempId.Count == 0);
                        break;
                    }
                    // Not found: this level is remembered so it can be selected and indexed once
                    // its ancestors are in place, and the walk climbs to the parent row through
                    // the first parent relation of the row's DataTable.
                    colTempId.Push(oParentLoopTable.ThisIndex);
                    colTempIdentity.Push((int)drTokens[oParentLoopTable.IdentityField]);

                    if (oParentLoopTable.ParentTable != null)
                    {
                        drTokens = drTokens.GetParentRow(drTokens.Table.ParentRelations[0]);
                    }
                    else
                    {
                        // At the outermost table there is no parent row to climb to, so it is
                        // selected right away and the for loop ends because ParentTable is null;
                        // being on the stack as well, it is selected again when popped.
                        drTokens = null;
                        oParentLoopTable.Select();
                    }
                }

                // Pops from the outermost unmatched level inward, calling Select on each table
                // before looking up its saved identity, so each table is positioned only after the
                // tables above it. Only the last popped, innermost level passes true to
                // SetLoopIndex. Example: trace table C under B under A, with C and B not found and
                // A found: A gets SetLoopIndex with false, then B is selected and indexed with
                // false, then C with true.
                while (colTempId.Count > 0)
                {
                    lngObjectId = colTempId.Pop();
                    lngObjectIdentity = colTempIdentity.Pop();

                    ((TokenMapper.LoopTableEntry)loopTables[lngObjectId]).Select();
                    SetLoopIndex(loopTables[lngObjectId].Id, ((TokenMapper.LoopTableEntry)loopTables[lngObjectId]).Identity.IndexOf(lngObjectIdentity), colTempId.Count == 0);
                }

                return true;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException("LoopTraceNext", exc);
            }
        }

        /// <summary>
        /// Reports end of trace when no trace table is active or its RowIndex is -1. It only reads
        /// state, so it can be called any number of times between LoopTraceNext calls.
        /// </summary>
        public bool LoopTraceEof()
        {
            try
            {
                if (oLoopTraceTable == null)
                {
                    return true;
                }

                if (oLoopTraceTable.RowIndex == -1)
                {
                    return true;
                }

                return false;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException("LoopTraceEof", exc);
            }
        }

        /// <summary>
        /// Ends the current trace: the trace table is left on its last row, removed from
        /// oLoopTraceStack when it is the top entry, and the new stack top, if any, becomes the
        /// active trace again. This lets traces nest, an inner trace being finished before the
        /// outer one continues. With an empty stack the active trace becomes null, after which
        /// LoopTraceNext returns false and LoopTraceEof returns true.
        /// </summary>
        public void LoopTraceFinish()
        {
            try
            {
                if (oLoopTraceTable != null)
                {
                    // With zero rows this sets RowIndex to -1.
                    oLoopTraceTable.RowIndex = (oLoopTraceTable.RowCount - 1);
                    // The pop happens only when the finished table is on top, so a trace table
                    // that is not the top entry leaves the stack unchanged.
                    if ((oLoopTraceStack.Count > 0) && (oLoopTraceTable == oLoopTraceStack.Peek()))
                    {
                        oLoopTraceStack.Pop();
                    }
                }
                if (oLoopTraceStack.Count > 0)
                {
                    oLoopTraceTable = oLoopTraceStack.Peek();
                }
                else
                {
                    oLoopTraceTable = null;
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException("LoopTraceFinish", exc);
            }
        }

        private bool CalcStrContainsToken(string CalcStr, int TokenId)
        {
            bool TokenFound = false;
            string TokenIdString;
            int cnt = 0;
            int TokenStart = 0;

            try
            {
                TokenIdString = TokenId.ToString();

                for (cnt = 0; cnt < CalcStr.Length; cnt++)
                {
                    if (TokenFound)
                    {
                        // Only these characters end a reference; anything else, including letters
                        // and another '@', is taken as part of the text compared with the id.
                        if (" +-*/[]:|<>=".IndexOf(CalcStr[cnt]) != -1)
                        {
                            if (TokenIdString == CalcStr.Substring(TokenStart + 1, cnt - TokenStart - 1))
                            {
                                return true;
                            }
                            TokenFound = false;
                        }
                    }
                    else if (CalcStr[cnt] == '@')
                    {
                        TokenStart = cnt;
                        TokenFound = true;
                    }
                }

                // A reference that runs to the end of the string has no terminating character, so
                // it is compared here, with cnt equal to CalcStr.Length.
                if ((TokenFound == true) && (TokenIdString == CalcStr.Substring(TokenStart + 1, cnt - TokenStart - 1)))
                {
                    return true;
                }

                return false;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException("CalcStrContainsToken", exc);
            }
        }

        /// <summary>
        /// Evaluates a numeric calculation, returns the result as text and optionally writes it
        /// into a target token. A string starting with 'L' or '|' and containing ':' is the loop
        /// form: the number before ':' is a loop table id and the rest is summed over every row of
        /// that loop. Otherwise the whole string is one GetTotaledValue expression. In both forms a
        /// trailing '|' part names the target token.
        /// </summary>
        private string GetCalcValue(string sCalcValue, string sValue)
        {
            TokenMapper.TokenTableEntry oToken;
            int lngFormToken = 0;
            int lngLoopTableId;
            int lngDefaultIndex;
            int lngStart = 0;
            int lngLoopCount;
            int lngCntr;
            double rResult = 0.0;

            if (OnDebug != null)
            {
                OnDebug(this, new TokenMapperEventArgs(string.Format("Processing calculation \"{0}\"", sCalcValue)));
            }

            try
            {
                // Skips the one-character prefix and an optional '@' before the loop id, so
                // "|@4:..." and "L4:..." both leave lngStart on the '4'.
                if (sCalcValue.StartsWith("L") || sCalcValue.StartsWith("|"))
                {
                    lngStart++;
                    if (sCalcValue[lngStart] == '@')
                    {
                        lngStart++;
                    }
                }

                String sCalcValueWork;
                String sResult = null;
                if (lngStart > 0)
                {
                    lngDefaultIndex = sCalcValue.IndexOf(":");
                    // A ':' before lngStart, or none at all, means this is not the loop form;
                    // sResult stays null and the plain path below evaluates the full string,
                    // prefix included.
                    if (lngDefaultIndex >= lngStart)
                    {
                        lngLoopTableId = Convert.ToInt32(sCalcValue.Substring(lngStart, lngDefaultIndex - lngStart));
                        // Loop positions are saved before SetLoopIndex walks the loop's rows and
                        // restored after the sum, so the caller's current rows are back in place
                        // on return.
                        LoopTableSave();
                        lngLoopCount = GetLoopCount(lngLoopTableId);

                        sCalcValueWork = sCalcValue.Substring(lngDefaultIndex + 1);
                        // Here the first '|' after ':' splits the repeated expression from the
                        // target, whose id is read starting two characters after the bar. Example:
                        // "|@4:@10+@11|@20" gives loop 4, expression "@10+@11" and target token
                        // 20; with 3 rows in loop 4 the result is the sum of the three per-row
                        // totals.
                        lngDefaultIndex = sCalcValueWork.IndexOf("|");
                        if (lngDefaultIndex != -1)
                        {
                            lngFormToken = Convert.ToInt32(sCalcValueWork.Substring(lngDefaultIndex + 2));
                            // A bar at position 0 leaves an empty expression, whose per-row total
                            // is 0.
                            if (lngDefaultIndex > 0)
                            {
                                sCalcValueWork = sCalcValueWork.Substring(0, lngDefaultIndex);
                            }
                            else
                            {
                                sCalcValueWork = "";
                            }
                        }

                        for (lngCntr = 0; lngCntr < lngLoopCount; lngCntr++)
                        {
                            SetLoopIndex(lngLoopTableId, lngCntr);
                            // Each row's total comes back as text and is parsed again before
                            // adding; a loop with zero rows yields 0.
                            rResult += Conversions.StrToFloat(GetTotaledValue(sCalcValueWork, sValue));
                        }

                        LoopTableRestore();
                        sResult = string.Format("{0}", rResult);
                    }
                }
                if (sResult == null)
                {
                    sCalcValueWork = sCalcValue;
                    // Plain form: only a bar after the last ']' marks a target, so bars inside
                    // bracketed parts stay in the expression. With no bar, -1 is never greater
                    // than the ']' position, so no target is taken.
                    lngDefaultIndex = sCalcValueWork.LastIndexOf("|");
                    if (lngDefaultIndex > sCalcValueWork.LastIndexOf("]"))
                    {
                        lngFormToken = Convert.ToInt32(sCalcValueWork.Substring(lngDefaultIndex + 2));
                        if (lngDefaultIndex > 0)
                        {
                            sCalcValueWork = sCalcValueWork.Substring(0, lngDefaultIndex);
                        }
                        else
                        {
                            sCalcValueWork = "";
                        }
                    }
                    sResult = GetTotaledValue(sCalcValueWork, sValue);
                }

                // The result is written to the target only if the token exists and its loop table
                // currently has a row (RowIndex >= 0); otherwise it is only returned.
                if (lngFormToken != 0)
                {
                    oToken = (TokenMapper.TokenTableEntry)FindToken(lngFormToken);
                    if (oToken != null)
                    {
                        if (((TokenMapper.LoopTableEntry)oToken.LoopTable).RowIndex >= 0)
                        {
                            SetValue(oToken, sResult);
                        }
                    }
                }

                if (OnDebug != null)
                {
                    OnDebug(this, new TokenMapperEventArgs(string.Format("Result of calculation is \"{0}\"", sResult)));
                }

                return sResult;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException("GetCalcValue", exc);
            }
        }

        private string GetTotaledValue(string sCalcValue, string sDefaultValue)
        {
            bool BracketMatch = false;
            MathFunction mthType = MathFunction.Add;
            int lngCalcStart = 0;
            int cnt = 0;
            int cntMax;
            double rTotal = 0.0;

            try
            {
                for (cntMax = sCalcValue.Length; cnt < cntMax; cnt++)
                {
                    if (sCalcValue[cnt] == '[')
                    {
                        BracketMatch = true;
                    }
                    else if (BracketMatch)
                    {
                        if (sCalcValue[cnt] == ']')
                        {
                            BracketMatch = false;
                        }
                    }
                    else if (sCalcValue[cnt] == '+')
                    {
                        string TokenStr = sCalcValue.Substring(lngCalcStart, cnt - lngCalcStart);
                        rTotal = CalculateToken(rTotal, TokenStr, sDefaultValue, mthType);
                        mthType = MathFunction.Add;
                        lngCalcStart = cnt + 1;
                    }
                    else if (sCalcValue[cnt] == '-')
                    {
                        string TokenStr = sCalcValue.Substring(lngCalcStart, cnt - lngCalcStart);
                        rTotal = CalculateToken(rTotal, TokenStr, sDefaultValue, mthType);
                        mthType = MathFunction.Subtract;
                        lngCalcStart = cnt + 1;
                    }
                    else if (sCalcValue[cnt] == '*')
                    {
                        string TokenStr = sCalcValue.Substring(lngCalcStart, cnt - lngCalcStart);
                        rTotal = CalculateToken(rTotal, TokenStr, sDefaultValue, mthType);
                        mthType = MathFunction.Multiply;
                        lngCalcStart = cnt + 1;
                    }
                    else if (sCalcValue[cnt] == '/')
                    {
                        string TokenStr = sCalcValue.Substring(lngCalcStart, cnt - lngCalcStart);
                        rTotal = CalculateToken(rTotal, TokenStr, sDefaultValue, mthType);
                        mthType = MathFunction.Divide;
                        lngCalcStart = cnt + 1;
                    }
                }

                // The last term has no operator after it and is applied here with the pending
                // operator.
                string Token = sCalcValue.Substring(lngCalcStart, cnt - lngCalcStart);
                rTotal = CalculateToken(rTotal, Token, sDefaultValue, mthType);

                return string.Format("{0}", rTotal);
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException("GetTotaledValue", exc);
            }

        }

        /// <summary>
        /// Applies one term to the running total. An empty term, or any exception while resolving
        /// or parsing it, leaves the total unchanged, so an unparsable term counts as nothing
        /// instead of failing the whole expression. Division is double arithmetic, so dividing by
        /// zero gives infinity or NaN instead of throwing.
        /// </summary>
        private double CalculateToken(double rTotal, string sValue, string sDefaultValue, MathFunction iMathType)
        {
            if (sValue.Length > 0)
            {
                try
                {
                    // A term starting with '@' is replaced by the token's value through
                    // GetTokenStr, which falls back to sDefaultValue when the id parses to 0.
                    if (sValue[0] == '@')
                    {
                        sValue = GetTokenStr(sValue, sDefaultValue);
                    }

                    double rValue = Conversions.StrToFloat(sValue);
                    switch (iMathType)
                    {
                        case MathFunction.Add:
                            rTotal += rValue;
                            break;

                        case MathFunction.Subtract:
                            rTotal -= rValue;
                            break;

                        case MathFunction.Multiply:
                            rTotal *= rValue;
                            break;

                        case MathFunction.Divide:
                            rTotal /= rValue;
                            break;
                    }
                }
                catch
                {
                }
            }
            return rTotal;
        }

        /// <summary>
        /// Text counterpart of GetCalcValue: builds a string from token values and literal text and
        /// optionally writes it into a target token. Only a '|' prefix followed later by ':' marks
        /// the loop form, whose per-row results are appended; otherwise the whole string is one
        /// GetTotalConcatenatedValue expression.
        /// </summary>
        private string GetConcatenatedValue(string sCalcValue, string sDefaultValue)
        {
            TokenMapper.TokenTableEntry oToken;
            int lngLoopTableId;
            int lngDefaultIndex;
            int lngStart = 0;
            int lngLoopCount;
            int lngCntr;
            int lngFormToken = 0;
            StringBuilder sbResult = new StringBuilder();


            try
            {
                // Only '|' introduces the loop form here; a leading 'L' stays in the string and is
                // copied as literal text by the plain path.
                if (sCalcValue.StartsWith("|"))
                {
                    lngStart++;
                    if (sCalcValue[lngStart] == '@')
                    {
                        lngStart++;
                    }
                }

                string sCalcValueWork;
                string sResult = null;
                if (lngStart > 0)
                {
                    lngDefaultIndex = sCalcValue.IndexOf(':');
                    // Same loop-form test as GetCalcValue: the first ':' must sit at or after the
                    // start of the loop id.
                    if (lngDefaultIndex >= lngStart)
                    {
                        lngLoopTableId = Convert.ToInt32(sCalcValue.Substring(lngStart, lngDefaultIndex - lngStart));
                        LoopTableSave();
                        lngLoopCount = GetLoopCount(lngLoopTableId);

                        sCalcValueWork = sCalcValue.Substring(lngDefaultIndex + 1);
                        // In the loop form the target is the bar after the last ']', so bars
                        // inside brackets are kept. Example: "|@4:@10 @11|@20" evaluates "@10 @11"
                        // for each row of loop 4 and stores the joined text in token 20.
                        lngDefaultIndex = sCalcValueWork.LastIndexOf('|');
                        if (lngDefaultIndex > sCalcValueWork.LastIndexOf(']'))
                        {
                            lngFormToken = Convert.ToInt32(sCalcValueWork.Substring(lngDefaultIndex + 2));
                            if (lngDefaultIndex > 0)
                            {
                                sCalcValueWork = sCalcValueWork.Substring(0, lngDefaultIndex);
                            }
                            else
                            {
                                sCalcValueWork = "";
                            }
                        }

                        for (lngCntr = 0; lngCntr < lngLoopCount; lngCntr++)
                        {
                            // Rows are visited in index order from 0, so their texts are appended
                            // in that order with no separator.
                            SetLoopIndex(lngLoopTableId, lngCntr);
                            sbResult.Append(GetTotalConcatenatedValue(sCalcValueWork, sDefaultValue));
                        }

                        LoopTableRestore();
                        sResult = sbResult.ToString();
                    }
                }
                if (sResult == null)
                {
                    sCalcValueWork = sCalcValue;
                    // In the plain form the first bar splits the expression from the target, and
                    // everything from two characters after it is parsed as the target id.
                    lngDefaultIndex = sCalcValueWork.IndexOf('|');
                    if (lngDefaultIndex != -1)
                    {
                        lngFormToken = Convert.ToInt32(sCalcValueWork.Substring(lngDefaultIndex + 2));
                        if (lngDefaultIndex > 0)
                        {
                            sCalcValueWork = sCalcValueWork.Substring(0, lngDefaultIndex);
                        }
                        else
                        {
                            sCalcValueWork = "";
                        }
                    }
                    sResult = GetTotalConcatenatedValue(sCalcValueWork, sDefaultValue);
                }

                // Same write-back rule as in GetCalcValue: only when the target token exists and
                // its loop table has a current row.
                if (lngFormToken != 0)
                {
                    oToken = (TokenMapper.TokenTableEntry)FindToken(lngFormToken);
                    if (oToken != null)
                    {
                        if (((TokenMapper.LoopTableEntry)oToken.LoopTable).RowIndex >= 0)
                        {
                            SetValue(oToken, sResult);
                        }
                    }
                }

                return sResult;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException(string.Format("GetConcatenatedValue(\"{0}\",\"{1}\")", sCalcValue, sDefaultValue), exc);
            }
        }

        private string GetTotalConcatenatedValue(string sCalcValue, string sDefaultValue)
        {
            bool TokenFound;
            bool IsDelimitedToken;
            bool Negate;
            int lngEndToken;
            int cnt = 0;
            int lngCalcStart = 0;
            int lngCalcLength;
            string sResult = "";
            try
            {
                lngCalcLength = sCalcValue.Length;

                while (cnt < lngCalcLength)
                {
                    if (sCalcValue[cnt] == '@')
                    {
                        lngEndToken = cnt;
                        TokenFound = IsDelimitedToken = Negate = false;
                        // The scan starts on the '@' itself, which is never a terminator, so
                        // lngEndToken stops on the terminator or at lngCalcLength.
                        while (lngEndToken < lngCalcLength && TokenFound == false)
                        {
                            if (sCalcValue[lngEndToken] == ' ')
                            {
                                TokenFound = IsDelimitedToken = true;
                            }
                            else if (sCalcValue[lngEndToken] == '+')
                            {
                                TokenFound = true;
                                IsDelimitedToken = false;
                            }
                            else if (sCalcValue[lngEndToken] == '-')
                            {
                                TokenFound = Negate = true;
                            }
                            if (!TokenFound)
                            {
                                lngEndToken++;
                            }
                        }

                        // Appends the literal text since the last reference and then the token's
                        // value; GetTokenStr returns sDefaultValue when the id part parses to 0.
                        sResult = string.Format("{0}{1}{2}", sResult, sCalcValue.Substring(lngCalcStart, cnt - lngCalcStart), GetTokenStr(sCalcValue.Substring(cnt + 1, lngEndToken - cnt - 1), sDefaultValue));
                        // Negate: the rest after '-' is evaluated recursively with an empty
                        // default and its first occurrence is removed from the result. Example:
                        // "@1-@2" with token 1 = "ABC" and token 2 = "B" gives "AC"; if the text
                        // is not found, the result is unchanged. Setting cnt to the length ends
                        // the scan, and lngCalcStart past it suppresses the tail append.
                        if (Negate)
                        {
                            string sNegate = GetTotalConcatenatedValue(sCalcValue.Substring(lngEndToken + 1), "");
                            int lngNegatePos = sResult.IndexOf(sNegate);
                            if (lngNegatePos != -1)
                            {
                                sResult = sResult.Remove(lngNegatePos, sNegate.Length);
                            }
                            cnt = lngCalcLength;
                            lngCalcStart = cnt + 1;
                        }
                        else if (IsDelimitedToken)
                        {
                            // After a space, lngCalcStart points at the space so it is copied with
                            // the next literal run.
                            cnt = lngEndToken + 1;
                            lngCalcStart = lngEndToken;
                        }
                        else
                        {
                            // After a '+' both indexes skip it. This branch is also taken when the
                            // reference ran to the end of the string: cnt becomes length + 1,
                            // which ends the loop, and lngCalcStart past the end skips the tail
                            // append.
                            cnt = lngEndToken + 1;
                            lngCalcStart = cnt;
                        }
                    }
                    else
                    {
                        cnt++;
                    }
                }

                // Copies the literal text that follows the last reference.
                if (lngCalcStart < sCalcValue.Length)
                {
                    sResult = string.Format("{0}{1}", sResult, sCalcValue.Substring(lngCalcStart, cnt - lngCalcStart));
                }

                return sResult;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException(string.Format("GetTotalConcatenatedValue(\"{0}\",\"{1}\")", sCalcValue, sDefaultValue), exc);
            }

        }

        private string GetTokenStr(string sCalcValue, string sDefaultValue)
        {
            try
            {
                while (sCalcValue.StartsWith("@"))
                {
                    sCalcValue = sCalcValue.Substring(1);
                }

                int lngTokenId = Conversions.StrToInt(sCalcValue);
                if (lngTokenId != 0)
                {
                    return GetValue(lngTokenId);
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException(string.Format("GetTokenStr(\"{0}\",\"{1}\")", sCalcValue, sDefaultValue), exc);
            }
            return sDefaultValue;
        }

        public void ProcessConditions(string sCalcValue, string sDefaultValue, out string sResult, out bool bResult)
        {
            bool bBracketFound;
            bool bResultPart;
            int lngConditions = 0;
            int lngCalcLength;
            int lngCalcStart = 0;
            int lngCalcEnd;
            int cnt = 0;
            string sNewCalc = "";
            string sResultPart;
            bool bResultFinal = false;

            if (OnDebug != null)
            {
                OnDebug(this, new TokenMapperEventArgs(string.Format("Processing condition \"{0}\"", sCalcValue)));
            }

            try
            {
                lngCalcLength = sCalcValue.Length;
                while (cnt < lngCalcLength)
                {
                    if (sCalcValue[cnt] == '[')
                    {
                        // Finds the first ']' from the '[' on; a further '[' inside a group does
                        // not open a nested one.
                        lngCalcEnd = cnt;
                        bBracketFound = false;
                        while (lngCalcEnd < lngCalcLength && bBracketFound == false)
                        {
                            if (sCalcValue[lngCalcEnd] == ']')
                            {
                                bBracketFound = true;
                            }
                            if (!bBracketFound)
                            {
                                lngCalcEnd++;
                            }
                        }

                        if (!bBracketFound)
                        {
                            cnt = lngCalcEnd - 1;
                        }
                        sNewCalc = string.Format("{0}{1}", sNewCalc, sCalcValue.Substring(lngCalcStart, cnt - lngCalcStart));
                        // The group is passed without its '[' but with its closing ']', because
                        // GetComparisonStr_Update records a field only when a '|' or ']' follows
                        // it.
                        GetComparisonStr_Update(sCalcValue.Substring(cnt + 1, lngCalcEnd - cnt), sDefaultValue, CalculationType.String, out sResultPart, out bResultPart);
                        lngConditions++;

                        sNewCalc = string.Format("{0}{1}", sNewCalc, sResultPart);

                        // Results are OR-ed, so one succeeding group makes the whole condition
                        // true.
                        bResultFinal = bResultFinal || bResultPart;
                        cnt = lngCalcEnd + 1;
                        lngCalcStart = cnt;
                    }
                    else
                    {
                        cnt++;
                    }
                }
                // Appends the text after the last group, or the whole input when there were no
                // groups.
                sNewCalc = string.Format("{0}{1}", sNewCalc, sCalcValue.Substring(lngCalcStart));
                sResult = sNewCalc;
                if (lngConditions > 0)
                {
                    bResult = bResultFinal;
                }
                else
                {
                    bResult = true;
                }

                if (OnDebug != null)
                {
                    OnDebug(this, new TokenMapperEventArgs(string.Format("Result of condition is \"{0}\"", bResult)));
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException(string.Format("ProcessConditions(\"{0}\", \"{1}\")", sCalcValue, sDefaultValue), exc);
            }

        }

        /// <summary>
        /// Evaluates one condition group of the form result|left|type|right|else], split on '|' or
        /// ']' into up to five fields in that order. The type field is the integer value of a
        /// ComparisonType; when it is missing or empty the comparison is NotEqual. When the
        /// comparison holds, sResult is the result field. When it fails, sResult is the else field
        /// and bResult is forced true, or sResult is empty and bResult false if no else field was
        /// given.
        /// </summary>
        private void GetComparisonStr_Update(string sCalcValue, string sDefaultValue, CalculationType iCalcType, out string sResult, out bool bResult)
        {
            ComparisonType resultType = ComparisonType.NotEqual;
            int lngCalcLength;
            int lngCalcStart = 0;
            int cnt = 0;
            int lngCntr = 0;
            string sResult2 = null;
            string sResult1Value = "";
            string sResult2Value = "";
            string sResult3Value = "";
            string sComparisonType = Convert.ToString((int)resultType);
            try
            {
                lngCalcLength = sCalcValue.Length;
                if (lngCalcLength > 0)
                {
                    // A leading '[' is accepted, so the group may be passed with or without it.
                    if (sCalcValue[0] == '[')
                    {
                        sCalcValue = sCalcValue.Substring(1);
                        lngCalcLength = lngCalcLength - 1;
                    }
                }

                while (cnt < lngCalcLength)
                {
                    // Text after the last '|' or ']' is never stored, which is why callers keep
                    // the closing bracket; fields beyond the fifth are ignored.
                    if (sCalcValue[cnt] == '|' || sCalcValue[cnt] == ']')
                    {
                        lngCntr++;
                        switch (lngCntr)
                        {
                            case 1:
                                sResult1Value = sCalcValue.Substring(lngCalcStart, cnt - lngCalcStart);
                                break;

                            case 2:
                                sResult2Value = sCalcValue.Substring(lngCalcStart, cnt - lngCalcStart);
                                break;
                            case 3:
                                sComparisonType = sCalcValue.Substring(lngCalcStart, cnt - lngCalcStart);
                                break;

                            case 4:
                                sResult3Value = sCalcValue.Substring(lngCalcStart, cnt - lngCalcStart);
                                break;

                            case 5:
                                sResult2 = sCalcValue.Substring(lngCalcStart, cnt - lngCalcStart);
                                break;
                        }
                        lngCalcStart = cnt + 1;
                    }
                    cnt++;
                }

                if (sComparisonType != "")
                {
                    resultType = (ComparisonType)Convert.ToInt32(sComparisonType);
                }

                // Types from LessThan to GreaterThanEqualTo compare numeric totals from
                // GetTotaledValue; every other type compares text built by
                // GetTotalConcatenatedValue. The test relies on the numeric order of those
                // ComparisonType members.
                if (resultType >= ComparisonType.LessThan && resultType <= ComparisonType.GreaterThanEqualTo)
                {
                    sResult2Value = GetTotaledValue(sResult2Value, sDefaultValue);
                    sResult3Value = GetTotaledValue(sResult3Value, sDefaultValue);
                }
                else
                {
                    sResult2Value = GetTotalConcatenatedValue(sResult2Value, sDefaultValue);
                    sResult3Value = GetTotalConcatenatedValue(sResult3Value, sDefaultValue);
                }

                bResult = Conversions.GetCompareResults(sResult2Value, sResult3Value, resultType);

                // The result and else fields are returned as written; token references inside them
                // are not expanded here.
                if (bResult)
                {
                    sResult = sResult1Value;
                }
                else if (sResult2 == null)
                {
                    sResult = "";
                }
                else
                {
                    sResult = sResult2;
                    bResult = true;
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException(string.Format("GetComparisonStr_Update({0}, sDefaultValue, iCalcType, sResult, bResult)", sCalcValue), exc);
            }
        }

        /// <summary>
        /// Returns the value of the token named right after the first '@' in sTokens, or an empty
        /// string. Parse and GetValue failures are swallowed by the inner catch; a string without
        /// '@' splits into one piece, so reading piece 1 throws and ends in the no-match path. An
        /// id of 0 or less also counts as no match.
        /// </summary>
        private string GetFirstToken(string sTokens)
        {
            int lngTokenId;
            string[] sTokenList;
            string sValue = string.Empty;

            try
            {
                if (OnDebug != null)
                {
                    OnDebug(this, new TokenMapperEventArgs(string.Format("Multiset Get first token in \"{0}\"", sTokens)));
                }

                sTokenList = sTokens.Split('@');
                if (sTokenList.Length > 0)
                {
                    try
                    {
                        lngTokenId = Conversions.StrToInt(sTokenList[1].Trim());
                        if (lngTokenId > 0)
                        {
                            sValue = GetValue(lngTokenId);
                            if (OnDebug != null)
                            {
                                OnDebug(this, new TokenMapperEventArgs(string.Format("Multiset Get first token returns \"{0}\" from \"{1}\"", sValue, lngTokenId)));
                            }
                            return sValue;
                        }
                    }
                    catch
                    {
                    }
                }

                if (OnDebug != null)
                {
                    OnDebug(this, new TokenMapperEventArgs("Multiset Get first token no match found"));
                }

                return sValue;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException(string.Format("GetFirstToken(\"{0}\")", sTokens), exc);
            }
        }

        private string FindFromTokens(string sTokens)
        {
            int lngTokenId;
            string sValue = "";

            try
            {
                if (OnDebug != null)
                {
                    OnDebug(this, new TokenMapperEventArgs(string.Format("Multiset Find from tokens in \"{0}\"", sTokens)));
                }

                foreach (string sToken in sTokens.Split('@'))
                {
                    try
                    {
                        lngTokenId = Conversions.StrToInt(sToken.Trim());
                        if (lngTokenId > 0)
                        {
                            sValue = GetValue(lngTokenId);
                            if (sValue != "")
                            {
                                if (OnDebug != null)
                                {
                                    OnDebug(this, new TokenMapperEventArgs(string.Format("Multiset Find from tokens returns \"{0}\" from \"{1}\"", sValue, lngTokenId)));
                                }
                                return sValue;
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                if (OnDebug != null)
                {
                    OnDebug(this, new TokenMapperEventArgs("Multiset Find from token no match found"));
                }

                return sValue;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException(string.Format("FindFromTokens(\"{0}\")", sTokens), exc);
            }
        }

        /// <summary>
        /// Writes sValue with the given options to every token id in the '@'-separated list. A
        /// token is written only if FindToken finds it and its loop table currently has a row
        /// (RowIndex &gt;= 0). Ids that fail to parse, are 0 or less, or whose write throws are
        /// skipped without stopping the rest.
        /// </summary>
        private void SetAllTokens(string sTokens, string sValue, TokenMapperValueOptions options)
        {
            TokenMapper.TokenTableEntry oToken;
            int lngTokenId;

            if (OnDebug != null)
            {
                OnDebug(this, new TokenMapperEventArgs(string.Format("Multiset Set all tokens in \"{0}\" to \"{1}\"", sTokens, sValue)));
            }

            try
            {
                foreach (string sToken in sTokens.Split('@'))
                {
                    try
                    {
                        lngTokenId = Conversions.StrToInt(sToken.Trim());
                        if (lngTokenId > 0)
                        {
                            oToken = (TokenMapper.TokenTableEntry)FindToken(lngTokenId);
                            if (oToken != null)
                            {
                                if (((TokenMapper.LoopTableEntry)oToken.LoopTable).RowIndex >= 0)
                                {
                                    SetValue(lngTokenId, sValue, options);
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException(string.Format("SetAllTokens(\"{0}\")", sTokens), exc);
            }
        }

        private void SetSecondToken(string sTokens, string sValue, TokenMapperValueOptions options)
        {
            int lngTokenId;

            try
            {
                if (OnDebug != null)
                {
                    OnDebug(this, new TokenMapperEventArgs(string.Format("Multiset Set second tokens in \"{0}\" to \"{1}\"", sTokens, sValue)));
                }

                string[] sTokenList = sTokens.Split('@');
                if (sTokenList.Length > 1)
                {
                    try
                    {
                        lngTokenId = Conversions.StrToInt(sTokenList[1].Trim());
                        if (lngTokenId > 0)
                        {
                            SetValue(lngTokenId, sValue, options);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException(string.Format("SetSecondToken(\"{0}\")", sTokens), exc);
            }
        }

        /// <summary>
        /// Runs the global calculations for one token, or all of them when TokenId is -1. For each
        /// match with a non-empty calculation and an existing token, loop positions are saved, a
        /// trace is started on the calculation's loop, and the calculation is evaluated once per
        /// traced row. The trace is finished and positions restored before the result is stored
        /// with SetValue, so the write happens with the caller's positions in place.
        /// </summary>
        public void ProcessGlobalCalculation(int TokenId)
        {
            try
            {
                if (OnDebug != null)
                {
                    OnDebug(this, new TokenMapperEventArgs(string.Format("Processing global calculations: {0}", DateTime.Now)));
                }

                string sResult;
                double rResult;
                TokenMapper.TokenTableEntry oToken;

                foreach (GlobalCalculation oGlobal in globalCalculations)
                {
                    if ((oGlobal.TokenId == TokenId) || (TokenId == -1))
                    {
                        if (oGlobal.Calculation.Length > 0)
                        {
                            if ((oToken = (TokenMapper.TokenTableEntry)FindToken(oGlobal.TokenId)) != null)
                            {
                                LoopTableSave();
                                // The while loops below check LoopTraceEof before each evaluation
                                // and advance with LoopTraceNext after it.
                                LoopTraceSet(oGlobal.Loop);
                                switch (oToken.DataType)
                                {
                                    // These data types sum GetCalcValue results as numbers; every
                                    // other type falls to default and builds text from
                                    // GetConcatenatedValue.
                                    case DataFormat.Number:
                                    case DataFormat.NumberPS:
                                    case DataFormat.Phone:
                                    case DataFormat.SSN:
                                    case DataFormat.Zip:
                                    case DataFormat.DateX12:
                                    case DataFormat.TimeX12:
                                    case DataFormat.TimeX12WithSep:
                                        rResult = (double)0;
                                        while (LoopTraceEof() == false)
                                        {
                                            rResult += Conversions.StrToFloat(GetCalcValue(oGlobal.Calculation, ""));
                                            LoopTraceNext();
                                        }
                                        // The numeric total is passed through FormatValue and then
                                        // UnFormatValue for the token, so the stored text is the
                                        // token's unformatted form of the summed number.
                                        sResult = Conversions.UnFormatValue(oToken, Conversions.FormatValue(oToken, rResult.ToString()));
                                        break;

                                    default:
                                        sResult = "";
                                        while (LoopTraceEof() == false)
                                        {
                                            // Each row's text is appended in trace order with no
                                            // separator.
                                            sResult = string.Format("{0}{1}", sResult, GetConcatenatedValue(oGlobal.Calculation, ""));
                                            LoopTraceNext();
                                        }
                                        break;
                                }
                                // Finishing the trace pops it from oLoopTraceStack when it is on
                                // top, so a trace that was active before this call becomes current
                                // again.
                                LoopTraceFinish();
                                LoopTableRestore();

                                SetValue(oToken, sResult);
                            }
                        }
                    }
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException(string.Format("ProcessGlobalCalculation({0})", TokenId), exc);
            }

        }

        public void ProcessGlobalCalculations()
        {
            // -1 is the value ProcessGlobalCalculation matches against every global calculation.
            ProcessGlobalCalculation(-1);
        }

        /// <summary>
        /// Evaluates form and report calculation tokens: loop 0 is put at index 0, tokens 1 through
        /// 13 are read, then every loop with calculations or aliases is traced row by row. On each
        /// row, tokens flagged IsFormParentCalc or IsReportParentCalculation are evaluated with
        /// exceptions ignored, and alias tokens are evaluated unless they are DataText editors with
        /// PrintLocation 0. Global calculations run last. GetValue results are discarded here, so
        /// the effect comes from GetValue itself.
        /// </summary>
        public void ProcessVisibleCalculations()
        {
            if (OnDebug != null)
            {
                OnDebug(this, new TokenMapperEventArgs(string.Format("Processing visible calculations: {0}", DateTime.Now)));
            }

            try
            {
                SetLoopIndex(0, 0);
                for (int lngCntr = 1; lngCntr <= 13; lngCntr++)
                {
                    GetValue(lngCntr);
                }

                // Loops are visited in loopTables order; a loop without calculations or aliases is
                // not traced at all.
                foreach (ILoopTableEntry oLoop in loopTables)
                {
                    if (((TokenMapper.LoopTableEntry)oLoop).HasCalc || ((TokenMapper.LoopTableEntry)oLoop).HasAlias)
                    {
                        LoopTraceSet(((TokenMapper.LoopTableEntry)oLoop).Id);
                        while (LoopTraceEof() == false)
                        {
                            foreach (TokenMapper.TokenTableEntry oToken in ((TokenMapper.LoopTableEntry)oLoop).Tokens)
                            {
                                if (oToken.IsFormParentCalc || oToken.IsReportParentCalculation)
                                {
                                    // Save and restore bracket the evaluation so any loop
                                    // positions it changes are put back before the next token on
                                    // this row, and the empty catch keeps one failing token from
                                    // stopping the pass.
                                    LoopTableSave();
                                    try
                                    {
                                        GetValue(oToken);
                                    }
                                    catch
                                    {
                                    }
                                    LoopTableRestore();
                                }
                                else if (oToken.AliasOf != 0)
                                {
                                    // An alias token is skipped only when it is a DataText editor
                                    // and also has PrintLocation 0.
                                    if ((oToken.EditorType != EditorType.DataText) || (oToken.PrintLocation != 0))
                                    {
                                        GetValue(oToken);
                                    }
                                }
                            }
                            // The trace advances only after every token of the row has been
                            // handled; LoopTraceFinish afterwards leaves the table on its last row
                            // and restores any outer trace.
                            LoopTraceNext();
                        }
                        LoopTraceFinish();
                    }
                }
                // Global calculations run with loop 0 reset to index 0, and it is reset again
                // afterwards so the caller also sees index 0.
                SetLoopIndex(0, 0);
                ProcessGlobalCalculations();
                SetLoopIndex(0, 0);
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException("ProcessVisibleCalculations", exc);
            }

            // The completion message is raised only when no exception escaped.
            if (OnDebug != null)
            {
                OnDebug(this, new TokenMapperEventArgs(string.Format("Visible calculation processing complete: {0}", DateTime.Now)));
            }

        }

        /// <summary>
        /// Same pass as the parameterless overload, restricted to loops whose Path is a prefix of
        /// the given loop's Path, which includes that loop itself. If LoopId matches no loop, the
        /// method returns before touching any loop index, running global calculations or raising
        /// the completion message.
        /// </summary>
        public void ProcessVisibleCalculations(int LoopId)
        {
            if (OnDebug != null)
            {
                OnDebug(this, new TokenMapperEventArgs(string.Format("Processing visible calculations: {0}", DateTime.Now)));
            }

            try
            {
                int lngCntr;
                TokenMapper.LoopTableEntry oLoopTable;

                if ((oLoopTable = (TokenMapper.LoopTableEntry)FindLoop(LoopId)) == null)
                {
                    return;
                }

                SetLoopIndex(0, 0);
                for (lngCntr = 1; lngCntr <= 13; lngCntr++)
                {
                    GetValue(lngCntr);
                }

                foreach (ILoopTableEntry oLoop in loopTables)
                {
                    if (oLoopTable.Path.StartsWith(((TokenMapper.LoopTableEntry)oLoop).Path))
                    {
                        if (((TokenMapper.LoopTableEntry)oLoop).HasCalc || ((TokenMapper.LoopTableEntry)oLoop).HasAlias)
                        {
                            LoopTraceSet(((TokenMapper.LoopTableEntry)oLoop).Id);
                            while (LoopTraceEof() == false)
                            {
                                foreach (TokenMapper.TokenTableEntry oToken in ((TokenMapper.LoopTableEntry)oLoop).Tokens)
                                {
                                    if (oToken.IsFormParentCalc || oToken.IsReportParentCalculation)
                                    {
                                        LoopTableSave();
                                        try
                                        {
                                            GetValue(oToken);
                                        }
                                        catch
                                        {
                                        }
                                        LoopTableRestore();
                                    }
                                    else if (oToken.AliasOf != 0)
                                    {
                                        if ((oToken.EditorType != EditorType.DataText) || (oToken.PrintLocation != 0))
                                        {
                                            GetValue(oToken);
                                        }
                                    }
                                }
                                LoopTraceNext();
                            }
                            LoopTraceFinish();
                        }
                    }
                }
                SetLoopIndex(0, 0);
                ProcessGlobalCalculations();
                SetLoopIndex(0, 0);
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException("ProcessVisibleCalculations", exc);
            }

            if (OnDebug != null)
            {
                OnDebug(this, new TokenMapperEventArgs(string.Format("Visible calculation processing complete: {0}", DateTime.Now)));
            }

        }

        public void ProcessCalculations()
        {
            ProcessAllCalculations();
        }

        public void ProcessAllCalculations(bool Forced)
        {
            ProcessAllCalculations();
        }

        /// <summary>
        /// Full recomputation pass: like ProcessVisibleCalculations, but every token with
        /// IsParentCalculation is evaluated on each traced row and every alias token is evaluated
        /// whatever its editor type or print location. Exceptions are not swallowed: any failure
        /// stops the pass, is rethrown as TokenMapperException, and the completion message is
        /// skipped.
        /// </summary>
        public void ProcessAllCalculations()
        {
            if (OnDebug != null)
            {
                OnDebug(this, new TokenMapperEventArgs(string.Format("Processing all calculations: {0}", DateTime.Now)));
            }

            try
            {
                SetLoopIndex(0, 0);
                for (int lngCntr = 1; lngCntr <= 13; lngCntr++)
                {
                    GetValue(lngCntr);
                }

                foreach (ILoopTableEntry oLoop in loopTables)
                {
                    if (((TokenMapper.LoopTableEntry)oLoop).HasCalc || ((TokenMapper.LoopTableEntry)oLoop).HasAlias)
                    {
                        LoopTraceSet(((TokenMapper.LoopTableEntry)oLoop).Id);
                        while (LoopTraceEof() == false)
                        {
                            foreach (TokenMapper.TokenTableEntry oToken in ((TokenMapper.LoopTableEntry)oLoop).Tokens)
                            {
                                // Parent calculations are bracketed by LoopTableSave and
                                // LoopTableRestore so the trace positions survive evaluation;
                                // aliases are read without that bracket.
                                if (oToken.IsParentCalculation)
                                {
                                    LoopTableSave();
                                    GetValue(oToken);
                                    LoopTableRestore();
                                }
                                else if (oToken.AliasOf != 0)
                                {
                                    GetValue(oToken);
                                }
                            }
                            LoopTraceNext();
                        }
                        LoopTraceFinish();
                    }
                }
                SetLoopIndex(0, 0);
                ProcessGlobalCalculations();
                SetLoopIndex(0, 0);
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException("ProcessAllCalculations", exc);
            }

            if (OnDebug != null)
            {
                OnDebug(this, new TokenMapperEventArgs(string.Format("All calculation processing complete: {0}", DateTime.Now)));
            }

        }

        /// <summary>
        /// Recomputes calculations for one row of loop 0: loop 0 is set to LoopIndex, and while
        /// each loop with calculations or aliases is traced, only rows for which
        /// BelongsToParentLoop(oLoopTraceTable, 0, LoopIndex) is true are processed. Only parent
        /// calculations with a non-empty Calculation are evaluated, and alias values are read and
        /// written back with TokenMapperValueOptions.Alias. No debug messages are raised.
        /// </summary>
        public void ProcessAllCalculations(int LoopIndex)
        {

            try
            {
                // Loop 0 starts at LoopIndex rather than 0, so the token reads below happen with
                // loop 0 on that row.
                SetLoopIndex(0, LoopIndex);
                for (int lngCntr = 1; lngCntr <= 13; lngCntr++)
                {
                    GetValue(lngCntr);
                }

                foreach (ILoopTableEntry oLoop in loopTables)
                {
                    if (((TokenMapper.LoopTableEntry)oLoop).HasCalc || ((TokenMapper.LoopTableEntry)oLoop).HasAlias)
                    {
                        LoopTraceSet(((TokenMapper.LoopTableEntry)oLoop).Id);
                        while (LoopTraceEof() == false)
                        {
                            // LoopTraceNext is outside this test, so rows that do not belong still
                            // advance the trace.
                            if (BelongsToParentLoop(oLoopTraceTable, 0, LoopIndex))
                            {
                                foreach (TokenMapper.TokenTableEntry oToken in ((TokenMapper.LoopTableEntry)oLoop).Tokens)
                                {
                                    if ((oToken.Calculation.Length > 0) && oToken.IsParentCalculation)
                                    {
                                        LoopTableSave();
                                        GetValue(oToken);
                                        LoopTableRestore();
                                    }
                                    else if (oToken.AliasOf != 0)
                                    {
                                        SetValue(oToken, GetValue(oToken), TokenMapperValueOptions.Alias);
                                    }
                                }
                            }
                            LoopTraceNext();
                        }
                        LoopTraceFinish();
                    }
                }
                // Global calculations run with loop 0 at index 0, after which loop 0 is returned
                // to LoopIndex for the caller.
                SetLoopIndex(0, 0);
                ProcessGlobalCalculations();
                SetLoopIndex(0, LoopIndex);
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException("ProcessAllCalculations(LoopIndex)", exc);
            }

        }

        /// <summary>
        /// Recomputes one loop row and everything nested under it, depth first. The loop is
        /// positioned with SetLoopIndexByIdentity, its parent calculations with a non-empty
        /// Calculation are evaluated inside LoopTableSave and LoopTableRestore, and its alias
        /// tokens are read and written back with the Alias option. Then every loop whose
        /// ParentTable is this loop is visited, and this method recurses once per row of it, using
        /// that row's Identity. Recursion depth equals the loop nesting depth.
        /// </summary>
        public void ProcessAllChildCalculations(int LoopId, int LoopIdentity)
        {
            try
            {
                TokenMapper.LoopTableEntry oLoop = ((TokenMapper.LoopTableEntry)FindLoop(LoopId));
                // When LoopId matches no loop, oLoop stays null, the token pass is skipped, and
                // the scan below recurses into every loop whose ParentTable is null.
                if (oLoop != null)
                {
                    SetLoopIndexByIdentity(LoopId, LoopIdentity);
                    foreach (TokenMapper.TokenTableEntry oToken in oLoop.Tokens)
                    {
                        if ((oToken.Calculation.Length > 0) && oToken.IsParentCalculation)
                        {
                            LoopTableSave();
                            GetValue(oToken);
                            LoopTableRestore();
                        }
                        else if (oToken.AliasOf != 0)
                        {
                            SetValue(oToken, GetValue(oToken), TokenMapperValueOptions.Alias);
                        }
                    }
                }

                foreach (ILoopTableEntry oChildLoop in loopTables)
                {
                    if (((TokenMapper.LoopTableEntry)oChildLoop).ParentTable == oLoop)
                    {
                        // The child's RowCount is read on each iteration, after this loop has been
                        // positioned by identity above.
                        for (int cnt = 0; cnt < ((TokenMapper.LoopTableEntry)oChildLoop).RowCount; cnt++)
                        {
                            ProcessAllChildCalculations(((TokenMapper.LoopTableEntry)oChildLoop).Id, ((TokenMapper.LoopTableEntry)oChildLoop).Identity[cnt]);
                        }
                    }
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException("ProcessAllChildCalculations", exc);
            }

        }

    }
}
