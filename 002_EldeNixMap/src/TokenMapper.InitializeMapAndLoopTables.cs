/*
 * Builds the dependency graph for an active map's calculations and conditions once its tables are
 * loaded, and provides loop-table snapshots and lookups. InitializeMap runs its steps in a fixed
 * order. It loads the tables and orders the tokens, then parses dependencies from each token's
 * calculation text and from the map's Calculations and Conditions nodes. It then removes duplicate
 * pairs, links the pairs into DependantTokens lists and propagates flags. The steps share
 * CalculationDependancies, ConditionalDependancies, globalCalculations, globalConditions and flags
 * on token and loop entries, so each later step reads what earlier ones wrote. LoopTableSave and
 * LoopTableRestore push and pop snapshots of every loop's rows and position, and the remaining
 * methods report loop data as XML or debug text or look up loop ids.
 */
namespace EldeNix.Map
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Security;
    using System.Text;
    using System.Xml;
    using System.Xml.Schema;
    using EldeNix.Tokenizer.Identifier;
    using EldeNix.Utils;

    public partial class TokenMapper : ITokenMapper
    {
        private void InitializeMapBuildDependencies()
        {
            // Declared outside the loop so the catch below can name the token being parsed when an
            // exception occurs.
            TokenTableEntry oToken = null;
            TokenTableEntry oDependsOnToken;
            TokenDependency oDependency;
            string sCalculation;
            bool bInString;
            Int32 iIndex;
            Int32 iStart;
            Int32 iEnd;
            Int32 iInStringPos;
            Int32 iCodeStart;
            Int32 iDependency;

            try
            {
                // Iterate the token table to find all calculated tokens
                foreach (TokenTableEntry Token in this.tokenTable.Values)
                {
                    // Hold onto the token for debugging
                    oToken = Token;

                    // Does the token have a calculation
                    if (Token.Calculation.Length > 0)
                    {
                        // iStart is where the reference scan begins in the full text; the
                        // dependency variables are reset for each token.
                        iStart = 0;
                        iDependency = -1;
                        oDependsOnToken = null;

                        // Parse the calculation to identify dependencies
                        sCalculation = Token.Calculation;
                        // A leading '|' opens a modifier prefix that ends at the first ':'. It is
                        // cut from the working copy, and the scan later starts at that ':' in the
                        // full text, so the prefix is never read as references.
                        if (sCalculation[0] == '|')
                        {
                            for (iIndex = 0; iIndex < sCalculation.Length && sCalculation[iIndex] != ':'; iIndex++)
                            {
                                // Skip to find position of ':' that would mark the end of modifiers (example: "|I:")
                            }

                            if (iIndex < sCalculation.Length)
                            {
                                sCalculation = sCalculation.Substring(iIndex + 1);
                            }
                            else
                            {
                                // With no ':' the whole text counts as prefix: the copy becomes
                                // empty and iStart equals the full length, so the scan and the
                                // tail step below do nothing.
                                sCalculation = "";
                            }

                            iStart = iIndex;
                        }
                        // iCodeStart is an index into the stripped copy; it is shifted by the length
                        // of any removed modifier prefix before the scan below reads
                        // Token.Calculation up to it.
                        iCodeStart = sCalculation.LastIndexOf('|');
                        // A '|' starts a trailing code section only when it comes after the last
                        // ']'. When there is no '|', both searches return -1 and the whole text is
                        // scanned.
                        iIndex = sCalculation.LastIndexOf(']');
                        if (iCodeStart > iIndex)
                        {
                            // The section's token is the number after its last '@', which must be
                            // entirely numeric or Convert.ToInt32 throws; for example "...|x@7"
                            // names token 7.
                            iIndex = sCalculation.LastIndexOf('@');
                            if (iIndex > iCodeStart)
                            {
                                iDependency = Convert.ToInt32(sCalculation.Substring(iIndex + 1));
                                oDependsOnToken = (TokenTableEntry)FindToken(iDependency);
                                if (oDependsOnToken != null)
                                {
                                    // An alias is resolved one step, to the token it aliases.
                                    if (oDependsOnToken.AliasOf != 0)
                                        oDependsOnToken = (TokenTableEntry)FindToken(oDependsOnToken.AliasOf);
                                }

                                if (oDependsOnToken != null)
                                {
                                    // This pair is recorded with the named token as TokenId and
                                    // this token as DependsOn, the opposite direction to the pairs
                                    // the scan below adds.
                                    oDependency = new TokenDependency(this);
                                    oDependency.TokenId = oDependsOnToken.Id;
                                    oDependency.DependsOn = Token.AliasOf != 0 ? Token.AliasOf : Token.Id;
                                    this.CalculationDependancies.Add(oDependency);

                                    // Post-increment hands out the loop's current CalculationCount
                                    // and advances it. A token named by several calculations
                                    // therefore keeps the slot it got first.
                                    if (oDependsOnToken.CalculationIndex == -1)
                                    {
                                        oDependsOnToken.CalculationIndex = ((LoopTableEntry)oDependsOnToken.LoopTable).CalculationCount++;
                                    }
                                }
                            }
                            iCodeStart += Token.Calculation.Length - sCalculation.Length;
                        }
                        else
                        {
                            // Without a trailing section, the scan covers the full text.
                            iCodeStart = Token.Calculation.Length;
                        }

                        // iIndex holds the start of the digits after the current '@', or -1 when
                        // no reference is open. iInStringPos numbers the references found so far,
                        // with the first being 1.
                        iIndex = -1;
                        bInString = false;
                        iInStringPos = 0;
                        // Text inside double quotes is skipped, so an '@' inside a string literal
                        // is not treated as a reference.
                        for (; iStart < iCodeStart; iStart++)
                        {
                            if (bInString == false)
                            {
                                if (Token.Calculation[iStart] == '"')
                                {
                                    bInString = true;
                                }
                                else if (Token.Calculation[iStart] == '@')
                                {
                                    // An '@' right after a reference's digits closes that
                                    // reference before opening the next, as in "@12@34". An '@'
                                    // with no digits before it closes nothing.
                                    if (iIndex != -1 && iStart - iIndex > 0)
                                    {
                                        iInStringPos++;
                                        // For Calculation-type tokens, reverse pairs are added:
                                        // for every reference under the Calculation subtype, or
                                        // only for the second reference under Substring. Only
                                        // referenced tokens with no calculation of their own
                                        // qualify.
                                        if (Token.DataType == DataFormat.Calculation)
                                        {
                                            if (Token.SubType == SubFormat.Calculation || (Token.SubType == SubFormat.Substring && iInStringPos == 2))
                                            {
                                                oDependsOnToken = (TokenTableEntry)FindToken(Convert.ToInt32(Token.Calculation.Substring(iIndex, iStart - iIndex)));
                                                if (oDependsOnToken != null && oDependsOnToken.Calculation.Length == 0)
                                                {
                                                    oDependency = new TokenDependency(this);
                                                    oDependency.TokenId = oDependsOnToken.Id;
                                                    oDependency.DependsOn = Token.AliasOf != 0 ? Token.AliasOf : Token.Id;
                                                    this.CalculationDependancies.Add(oDependency);
                                                }
                                            }
                                        }

                                        // Forward pairs are added for every reference of other
                                        // data types. For the Calculation type they are added only
                                        // for the first reference, or for every reference under
                                        // the Date subtype.
                                        if (
                                            ((Token.DataType != DataFormat.Calculation)) ||
                                            ((Token.DataType ==  DataFormat.Calculation) && (iInStringPos == 1 || Token.SubType == SubFormat.Date))
                                            )
                                        {
                                                oDependency = new TokenDependency(this);
                                                oDependency.TokenId = Token.AliasOf != 0 ? Token.AliasOf : Token.Id;
                                                oDependency.DependsOn = Convert.ToInt32(Token.Calculation.Substring(iIndex, iStart - iIndex));
                                                this.CalculationDependancies.Add(oDependency);
                                        }

                                    }

                                    // The digits of the new reference begin just after the '@'.
                                    iIndex = iStart + 1;
                                }
                                else if (iIndex != -1)
                                {
                                    // Any non-digit ends an open reference, and the reference is
                                    // handled exactly as in the '@' case above.
                                    if (Token.Calculation[iStart] < '0' || Token.Calculation[iStart] > '9')
                                    {
                                        if (iStart - iIndex > 0)
                                        {
                                            iInStringPos++;
                                            if (Token.DataType == DataFormat.Calculation)
                                            {
                                                if (Token.SubType == SubFormat.Calculation || (Token.SubType == SubFormat.Substring && iInStringPos == 2))
                                                {
                                                    oDependsOnToken = (TokenTableEntry)FindToken(Convert.ToInt32(Token.Calculation.Substring(iIndex, iStart - iIndex)));
                                                    if (oDependsOnToken != null && oDependsOnToken.Calculation.Length == 0)
                                                    {
                                                        oDependency = new TokenDependency(this);
                                                        oDependency.TokenId = oDependsOnToken.Id;
                                                        oDependency.DependsOn = Token.AliasOf != 0 ? Token.AliasOf : Token.Id;
                                                        this.CalculationDependancies.Add(oDependency);
                                                    }
                                                }
                                            }

                                            if (
                                                ((Token.DataType != DataFormat.Calculation)) ||
                                                ((Token.DataType == DataFormat.Calculation) && (iInStringPos == 1 || Token.SubType == SubFormat.Date))
                                                )
                                            {
                                                oDependency = new TokenDependency(this);
                                                oDependency.TokenId = Token.AliasOf != 0 ? Token.AliasOf : Token.Id;
                                                oDependency.DependsOn = Convert.ToInt32(Token.Calculation.Substring(iIndex, iStart - iIndex));

                                                this.CalculationDependancies.Add(oDependency);
                                            }
                                        }
                                        // With no reference open, digits are ignored until the
                                        // next '@'.
                                        iIndex = -1;
                                    }
                                }
                            }
                            else if (Token.Calculation[iStart] == '"')
                            {
                                bInString = false;
                            }
                        }

                        // A reference still open when the scan stops runs up to iCodeStart, which
                        // is the end of the text or the trailing '|'. In "@12+@34" this step
                        // closes "34" with iInStringPos at 2. An '@' with no digits before that
                        // point gives an empty number, and Convert.ToInt32 throws.
                        if (iIndex != -1)
                        {
                            iInStringPos++;
                            if (Token.DataType == DataFormat.Calculation)
                            {
                                if (Token.SubType == SubFormat.Calculation || (Token.SubType == SubFormat.Substring && iInStringPos == 2))
                                {
                                    oDependsOnToken = (TokenTableEntry)FindToken(Convert.ToInt32(Token.Calculation.Substring(iIndex, iStart - iIndex)));
                                    if (oDependsOnToken != null && oDependsOnToken.Calculation.Length == 0)
                                    {
                                        oDependency = new TokenDependency(this);
                                        oDependency.TokenId = oDependsOnToken.Id;
                                        oDependency.DependsOn = Token.AliasOf != 0 ? Token.AliasOf : Token.Id;
                                        this.CalculationDependancies.Add(oDependency);
                                    }
                                }
                            }

                            if (
                                ((Token.DataType != DataFormat.Calculation)) ||
                                ((Token.DataType == DataFormat.Calculation) && (iInStringPos == 1 || Token.SubType == SubFormat.Date))
                                )
                            {
                                oDependency = new TokenDependency(this);
                                // As in the in-loop cases, an alias records the aliased token.
                                oDependency.TokenId = Token.AliasOf != 0 ? Token.AliasOf : Token.Id;
                                oDependency.DependsOn = Convert.ToInt32(Token.Calculation.Substring(iIndex, iStart - iIndex));
                                this.CalculationDependancies.Add(oDependency);
                            }
                        }
                    }
                }
            }
            catch (TokenMapperException)
            {
                // A TokenMapperException passes through unchanged so its message is not wrapped
                // twice; any other exception is wrapped below with the method name.
                throw;
            }
            catch (Exception exc)
            {
                // The message names the token whose text was being parsed.
                throw new TokenMapperException(string.Format("InitializeMapBuildDependencies: Token={0}", oToken == null ? "null" : oToken.Id.ToString()), exc);
            }
        }

        private void InitializeMapGlobalCalculations()
        {
            // Start by clearing the Global calculations
            XmlNode node = null;
            GlobalCalculation newCalculation;
            TokenDependency oDependency;
            LoopTableEntry oLoopTable;

            try {
                // Cleared first so entries from an earlier InitializeMap pass do not remain.
                this.globalCalculations.Clear();
                bool bInCode;
                int iTokenId, iDepth, iMinDepth, iIndex, iCodeStart;

                foreach (XmlNode Node in this.oActiveMapNode.SelectNodes("Calculations/Calculation"))
                {
                    node = Node;
                    // Per-node guard: a malformed node, such as one with a non-numeric id, is
                    // dropped and later nodes are still read. A flag or dependency pair set before
                    // the failure is kept.
                    try
                    {
                        // The first '=' separates the target id from the expression; nodes without
                        // one are skipped.
                        iCodeStart = Node.InnerText.IndexOf('=');
                        if (iCodeStart >= 0)
                        {
                            bInCode = false;
                            // iMinDepth stays 2, so only references to tokens whose loop chain is
                            // at least three levels deep set the calculation's Loop.
                            iMinDepth = 2;
                            iDepth = 0;
                            newCalculation = new GlobalCalculation();
                            if (Node.InnerText[0] == '@')
                            {
                                // With a leading '@' the id starts at index 1; in both forms it
                                // ends just before the '='.
                                newCalculation.TokenId = Convert.ToInt32(Node.InnerText.Substring(1, iCodeStart - 1));
                            }
                            else
                            {
                                newCalculation.TokenId = Convert.ToInt32(Node.InnerText.Substring(0, iCodeStart));
                            }
                            // A target id that is not in the token table still produces a
                            // GlobalCalculation.
                            TokenTableEntry tte = (TokenTableEntry)FindToken(newCalculation.TokenId);
                            if (tte != null)
                            {
                                tte.IsGlobalCalculation = true;
                            }
                            newCalculation.Calculation = Node.InnerText.Substring(iCodeStart + 1);

                            // Scanning starts just past the '='. From here on, iCodeStart is
                            // reused to hold the position of the latest '@'.
                            iCodeStart++;
                            for (iIndex = iCodeStart; iIndex < Node.InnerText.Length; iIndex++)
                            {
                                if (bInCode)
                                {
                                    // A non-digit ends the reference. A digit in the last position
                                    // also ends it; iIndex is moved past that digit so the
                                    // substring includes it, and the for loop then exits.
                                    if ("0123456789".IndexOf(Node.InnerText[iIndex]) == -1)
                                    {
                                        bInCode = false;
                                    }
                                    else if (iIndex == Node.InnerText.Length - 1)
                                    {
                                        iIndex++;
                                        bInCode = false;
                                    }

                                    if (bInCode == false)
                                    {
                                        // The digits lie between the '@' at iCodeStart and iIndex,
                                        // exclusive; in "@12*2" these are positions 1 and 2.
                                        iTokenId = Conversions.StrToInt(Node.InnerText.Substring(iCodeStart + 1, iIndex - iCodeStart - 1));
                                        tte = (TokenTableEntry)FindToken(iTokenId);
                                        // A reference to an id that is not in the token table adds
                                        // no pair and does not affect Loop.
                                        if (tte != null)
                                        {
                                            oDependency = new TokenDependency(this);
                                            oDependency.TokenId = newCalculation.TokenId;
                                            oDependency.DependsOn = iTokenId;
                                            this.CalculationDependancies.Add(oDependency);

                                            oLoopTable = (LoopTableEntry)tte.LoopTable;
                                            // Counts the loop chain: a loop with no parent is
                                            // depth 1, and each ancestor adds 1.
                                            for (iDepth = 1; oLoopTable.ParentTable != null; oLoopTable = (LoopTableEntry)oLoopTable.ParentTable, iDepth++) ;
                                            // When several deep references exist, the last one
                                            // scanned decides Loop.
                                            if (iDepth > iMinDepth)
                                            {
                                                newCalculation.Loop = tte.LoopTable.Id;
                                            }
                                        }
                                    }
                                }
                                else if (Node.InnerText[iIndex] == '@')
                                {
                                    iCodeStart = iIndex;
                                    bInCode = true;
                                }
                            }

                            // The calculation is added only after its whole expression has been
                            // scanned without an exception.
                            this.globalCalculations.Add(newCalculation);
                        }
                    }
                    catch
                    {
                        // Any failures will just keep us from adding to the stock
                    }
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                // Reached only by failures outside the per-node guard, such as in SelectNodes. The
                // message shows the text of the last node reached.
                throw new TokenMapperException(string.Format("InitializeMapGlobalCalculations: Calculation=\"{0}\"", node == null ? "null" : node.InnerText), exc);
            }
        }

        /// <summary>
        /// Removes repeated TokenId/DependsOn pairs from CalculationDependancies, keeping the first
        /// occurrence and the list order. It runs after both builders have added their pairs and
        /// before those pairs are linked into DependantTokens, so each pair is linked only once.
        /// </summary>
        private void InitializeMapRemoveDuplicateDependencies()
        {
            try
            {
                for (int i = 0; i < this.CalculationDependancies.Count - 1; i++)
                {
                    for (int j = i + 1; j < this.CalculationDependancies.Count; j++)
                    {
                        if (this.CalculationDependancies[j].TokenId == this.CalculationDependancies[i].TokenId &&
                            this.CalculationDependancies[j].DependsOn == this.CalculationDependancies[i].DependsOn)
                        {
                            this.CalculationDependancies.RemoveAt(j);
                            // RemoveAt shifts later entries down, so j steps back to re-test the
                            // entry that moved into slot j. In [A,B,A,A] with i at 0, both later
                            // copies of A are removed.
                            j--;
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
                throw new TokenMapperException("InitializeMapRemoveDuplicateDependencies", exc);
            }
        }

        /// <summary>
        /// Builds the dependant lists of the token and loop table entries.
        /// </summary>
        private void InitializeMapUpdateTokenDepencencies()
        {
            try
            {
                // Link the token and dependencies
                LoopTableEntry oLoopRef;
                TokenTableEntry oToken, oRefToken;

                // Each pair adds the TokenId token to the DependantTokens of the DependsOn token;
                // for example, 5 on 12 puts token 5 in token 12's list. A pair naming an unknown
                // id on either side is skipped.
                foreach (TokenDependency oDependency in this.CalculationDependancies)
                {
                    oToken = (TokenTableEntry)FindToken(oDependency.TokenId);
                    oRefToken = (TokenTableEntry)FindToken(oDependency.DependsOn);
                    if (oToken != null && oRefToken != null)
                    {
                        oRefToken.DependantTokens.Add(oToken);
                    }
                }

                // Link Loop Dependencies
                foreach (TokenTableEntry token in this.tokenTable.Values)
                {
                    // A Loop-type token's Calculation holds a loop id. The token is listed as a
                    // dependant of that loop when the loop is found and its Id is above 0.
                    if (token.DataType == DataFormat.Loop)
                    {
                        oLoopRef = (LoopTableEntry)FindLoop(Conversions.StrToInt(token.Calculation));
                        if (oLoopRef != null && oLoopRef.Id > 0)
                        {
                            oLoopRef.DependantTokens.Add(token);
                        }
                    }
                    // Propagation happens in this second pass, after the first loop has linked
                    // every pair, so the walk sees complete DependantTokens lists.
                    if (token.IsLoopCalculation)
                    {
                        InitializeMapUpdateLoopCalculationDependencies(token);
                    }
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException("InitializeMapUpdateTokenDepencencies", exc);
            }
        }

        /// <summary>
        /// Marks every token reachable through DependantTokens from Token as
        /// IsLoopCalculationDependency, depth first. Token itself is marked only if a cycle leads
        /// back to it.
        /// </summary>
        private void InitializeMapUpdateLoopCalculationDependencies(TokenTableEntry Token)
        {
            try
            {
                // When a token is a loop calculation, all other tokens that depend on it are also loop calculations an their dependents etc.
                foreach (TokenTableEntry Dependent in Token.DependantTokens)
                {
                    // The flag is set before recursing, which ends cycles and skips tokens already
                    // marked, including those reached from an earlier start token.
                    if (Dependent.IsLoopCalculationDependency == false)
                    {
                        Dependent.IsLoopCalculationDependency = true;
                        this.InitializeMapUpdateLoopCalculationDependencies(Dependent);
                    }
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException("InitializeMapUpdateLoopCalculationDependencies", exc);
            }
        }

        /// <summary>
        /// For each token with a calculation, the form flag starts true unless the editor is
        /// Hidden, the report flag starts true unless the print location is Skip, and the parent
        /// flag starts true. TestDependencies may change all three by reference, and the results
        /// are stored on the token.
        /// </summary>
        private void InitializeMapFindTopLevelCalculations()
        {
            bool bFormCalc, bReportCalc, bParentCalc;
            TokenTableEntry Token = null;

            try
            {
                foreach (LoopTableEntry Loop in this.loopTables)
                {
                    foreach (TokenTableEntry oToken in Loop.Tokens)
                    {
                        Token = oToken;
                        if (Token.Calculation.Length > 0)
                        {
                            bFormCalc = Token.EditorType != EditorType.Hidden;
                            bReportCalc = Token.PrintLocation != PrintLocation.Skip;
                            bParentCalc = true;
                            TestDependencies(Token, ref bParentCalc, ref bFormCalc, ref bReportCalc);
                            Token.IsParentCalculation = bParentCalc;
                            Token.IsFormParentCalc = bFormCalc;
                            Token.IsReportParentCalculation = bReportCalc;
                            // IsGlobalCalculation was set by InitializeMapGlobalCalculations,
                            // which runs earlier. HasCalc is only ever set here, never cleared.
                            if (Token.IsFormParentCalc || Token.IsReportParentCalculation || Token.IsParentCalculation || Token.IsGlobalCalculation)
                            {
                                ((LoopTableEntry)Token.LoopTable).HasCalc = true;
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
                throw new TokenMapperException(string.Format("InitializeMapFindTopLevelCalculations: Token={0}", Token == null ? "null" : Token.Id.ToString()), exc);
            }
        }

        private void InitializeMapGlobalConditions()
        {
            TokenDependency oDependency;
            TokenTableEntry oToken;
            GlobalCondition oGlobalCondition;
            XmlNode node = null;
            string sCondition;
            // These lists are reused for each node and cleared when each node starts.
            List<Int32> DependsOn = new List<Int32>();
            List<Int32> Dependents = new List<Int32>();

            try
            {
                this.globalConditions.Clear();
                bool bInString;
                int iToken, iIndex, iCodeStart;

                foreach (XmlNode Node in this.oActiveMapNode.SelectNodes("Conditions/Condition"))
                {
                    node = Node;
                    DependsOn.Clear();
                    Dependents.Clear();

                    // The last ':' divides sources from targets; nodes without one are skipped.
                    iCodeStart = Node.InnerText.LastIndexOf(":");
                    if (iCodeStart >= 0)
                    {
                        // Includes the ':' so a reference ending right before it is closed by the
                        // non-digit rule; the loop includes the ':' itself.
                        sCondition = Node.InnerText.Substring(0, iCodeStart + 1);
                        iToken = -1;
                        bInString = false;
                        for (iIndex = 0; iIndex <= iCodeStart; iIndex++)
                        {
                            if (bInString == false)
                            {
                                if (sCondition[iIndex] == '"')
                                {
                                    bInString = true;
                                }
                                else if (sCondition[iIndex] == '@')
                                {
                                    if (iToken != -1)
                                    {
                                        // An '@' directly after digits closes the previous
                                        // reference first.
                                        DependsOn.Add(Convert.ToInt32(sCondition.Substring(iToken, iIndex - iToken)));
                                    }
                                    iToken = iIndex + 1;
                                }
                                else if (iToken != -1)
                                {
                                    if (sCondition[iIndex] < '0' || sCondition[iIndex] > '9')
                                    {
                                        DependsOn.Add(Convert.ToInt32(sCondition.Substring(iToken, iIndex - iToken)));
                                        iToken = -1;
                                    }
                                }
                            }
                            else if (sCondition[iIndex] == '"')
                            {
                                bInString = false;
                            }
                        }

                        // From here on, sCondition holds only the target part.
                        sCondition = Node.InnerText.Substring(iCodeStart + 1);
                        //alwaysshow|show table or hide table
                        bool hasAlwaysShow = sCondition.StartsWith("|");

                        // Scanning runs from the end: each marker letter takes the number after
                        // it, then the text is cut at that letter so the next number stops there.
                        // Targets are therefore listed right to left. Non-numeric text after a
                        // marker throws, and the whole step fails through the outer catch.
                        for (iIndex = sCondition.Length - 1; iIndex >= 0; iIndex--)
                        {
                            if (sCondition[iIndex] == 'M' || sCondition[iIndex] == 'D' || sCondition[iIndex] == 'N')
                            {
                                Dependents.Add(Convert.ToInt32(sCondition.Substring(iIndex + 1)));
                                if (iIndex > 0)
                                {
                                    sCondition = sCondition.Substring(0, iIndex);
                                }
                            }
                        }

                        foreach (int iDependent in Dependents)
                        {
                            // A target missing from the token table still gets a GlobalCondition
                            // and its dependency pairs.
                            oToken = (TokenTableEntry)FindToken(iDependent);
                            if (oToken != null)
                            {
                                oToken.IsConditional = true;
                                ((LoopTableEntry)oToken.LoopTable).HasCond = true;
                            }
                            oGlobalCondition = new GlobalCondition();
                            oGlobalCondition.TokenId = iDependent;
                            // Each GlobalCondition keeps the full node text, not just its own
                            // target.
                            oGlobalCondition.Condition = Node.InnerText;
                            this.globalConditions.Add(oGlobalCondition);

                            foreach (int Source in DependsOn)
                            {
                                oDependency = new TokenDependency(this);
                                oDependency.TokenId = iDependent;
                                oDependency.DependsOn = Source;
                                this.ConditionalDependancies.Add(oDependency);
                            }

                            //links all dependents to each other if always show
                            if (hasAlwaysShow)
                            {
                                // Each target is made to depend on every other target of the node.
                                // Across the outer loop this links every ordered pair, for example
                                // 34 on 12 and 12 on 34.
                                foreach (int thisDependent in Dependents)
                                {
                                    if (thisDependent != iDependent)
                                    {
                                        oDependency = new TokenDependency(this);
                                        oDependency.TokenId = iDependent;
                                        oDependency.DependsOn = thisDependent;
                                        this.ConditionalDependancies.Add(oDependency);
                                    }
                                }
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
                // The message shows the full XML of the node being read when the failure happened.
                throw new TokenMapperException(string.Format("InitializeMapGlobalConditions: Condition=\"{0}\"", node == null ? "null" : node.OuterXml), exc);
            }
        }

        /// <summary>
        /// Copies FixedLength, MinLength and MaxLength from each envelope control-number token to
        /// its trailer counterpart, for the group, transmission and transaction pairs. A pair in
        /// which either token is not found is left unchanged.
        /// </summary>
        private void InitializeMapFixControlNumbers()
        {
            try
            {
                TokenTableEntry oToken = (TokenTableEntry)FindToken(this.FindTokenByFunction(TokenFunctionality.Envelope_GroupCtrlNum));
                TokenTableEntry oToken2 = (TokenTableEntry)FindToken(this.FindTokenByFunction(TokenFunctionality.Envelope_TrailerGroupCtrlNum));
                if (oToken != null & oToken2 != null)
                {
                    oToken2.FixedLength = oToken.FixedLength;
                    oToken2.MinLength = oToken.MinLength;
                    oToken2.MaxLength = oToken.MaxLength;
                }

                oToken = (TokenTableEntry)FindToken(this.FindTokenByFunction(TokenFunctionality.Envelope_TransmissionCtrlNum));
                oToken2 = (TokenTableEntry)FindToken(this.FindTokenByFunction(TokenFunctionality.Envelope_TrailerTransmissionCtrlNum));
                if (oToken != null & oToken2 != null)
                {
                    oToken2.FixedLength = oToken.FixedLength;
                    oToken2.MinLength = oToken.MinLength;
                    oToken2.MaxLength = oToken.MaxLength;
                }

                oToken = (TokenTableEntry)FindToken(this.FindTokenByFunction(TokenFunctionality.Envelope_TxnCtrlNum));
                oToken2 = (TokenTableEntry)FindToken(this.FindTokenByFunction(TokenFunctionality.Envelope_TrailerTxnCtrlNum));
                if (oToken != null & oToken2 != null)
                {
                    oToken2.FixedLength = oToken.FixedLength;
                    oToken2.MinLength = oToken.MinLength;
                    oToken2.MaxLength = oToken.MaxLength;
                }
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException("InitializeMapFixControlNumbers", exc);
            }
        }

        /// <summary>
        /// Rebuilds all map state from oActiveMapNode, then applies test-mode defaults, requests
        /// user defaults and emits debug output. Any exception other than TokenMapperException is
        /// wrapped with the method name.
        /// </summary>
        public void InitializeMap()
        {
            List<string> oUnmatchedSegments = new List<string>();
            
            try
            {
                // The previous DataSet is released, and a collection that waits for finalizers is
                // forced before the new DataSet is created.
                this.oClientDataSet = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                this.oClientDataSet = new DataSet();

                // FileVersion must exist. If it is missing, the indexer returns null, reading
                // InnerText throws, and the failure is wrapped below.
                this.sFileVersion = this.oActiveMapNode["FileVersion"].InnerText;
                // TokenVersion and ProfileID are read from the parent node and default to "0" and
                // an empty string.
                if(this.oActiveMapNode.ParentNode["TokenVersion"]!=null)
                {
                    this.sTokenVersion = this.oActiveMapNode.ParentNode["TokenVersion"].InnerText;
                }
                else
                {
                    this.sTokenVersion="0";
                }

                if (this.oActiveMapNode.ParentNode["ProfileID"] != null)
                {
                    this.sProfileID = this.oActiveMapNode.ParentNode["ProfileID"].InnerText;
                }
                else
                {
                    this.sProfileID = String.Empty;
                }

                // The order matters. Dependencies are parsed after tokens are loaded and ordered.
                // Global calculations add pairs before duplicates are removed. Linking needs the
                // final pair list. Top-level flags read IsGlobalCalculation and the links.
                // Conditions and control-number lengths come last.
                this.InitializeStandard(EDIStandard);
                this.InitializeMapConsolidation();
                this.InitializeMapSchema();
                this.InitializeMapSegmentTable();
                this.InitializeMapLoopTables();
                this.InitializeMapTokenTable(oUnmatchedSegments);
                this.InitializeMapOrderSegments(oUnmatchedSegments);
                this.InitializeMapOrderTokens();
                this.InitializeMapBuildDependencies();
                this.InitializeMapOrderLoops();
                this.InitializeMapGlobalCalculations();
                this.InitializeMapRemoveDuplicateDependencies();
                this.InitializeMapUpdateTokenDepencencies();
                this.InitializeMapFindTopLevelCalculations();
                this.InitializeMapGlobalConditions();
                this.InitializeMapFixControlNumbers();
                // In transaction test mode, every Date or Time token defaults to the current date,
                // both on the token and on its loop DataTable column. ToList takes the matches
                // before any change is made, and the "/" in the format is the current culture's
                // date separator.
                if (this._bTxnTestMode)
                {
                    // For Transaction Testing, set dates to todays date
                    foreach (KeyValuePair<Int32, ITokenTableEntry> model in this.tokenTable.Where(t => t.Value.DataType == DataFormat.Date || t.Value.DataType == DataFormat.Time).ToList())
                    {
                        TokenTableEntry Token = model.Value as TokenTableEntry;
                        Token.UserDefault = DateTime.Now.ToString("M/d/yyyy");
                        ((LoopTableEntry)Token.LoopTable).Table.Columns[Token.ColumnIndex].DefaultValue = DateTime.Now.ToString("M/d/yyyy");
                    }
                }

                this.RequestUserDefaults();
                // In test mode, a subscribed OnRequestItemCatalog may return XML. The children of
                // its first ItemCatalogData element whose names start with XML_FIELD set the
                // default and user default of tokens marked ItemTranslation.
                if (this._bTxnTestMode && OnRequestItemCatalog != null)
                {
                    string sCatalogData = OnRequestItemCatalog();
                    if (string.IsNullOrEmpty(sCatalogData) == false)
                    {
                        XmlDocument oItem = new XmlDocument();
                        // A null XmlResolver keeps the parser from fetching external resources
                        // that the catalog XML refers to.
                        oItem.XmlResolver = null;
                        oItem.LoadXml(sCatalogData);
                        XmlNode oItemData = oItem.SelectSingleNode("//ItemCatalogData");
                        if (oItemData != null)
                        {
                            foreach (XmlNode Field in oItemData.ChildNodes)
                            {
                                // Field_??
                                if (Field.Name.StartsWith(TokenMapper.XML_FIELD))
                                {
                                    // The element name from index 6 on is parsed as the token id;
                                    // a non-numeric remainder throws, and InitializeMap fails.
                                    TokenTableEntry Token = (TokenTableEntry)this.FindToken(Convert.ToInt32(Field.Name.Substring(6)));
                                    if (Token != null && Token.ItemTranslation == true)
                                    {
                                        this.SetDefaultValue(Token, Field.InnerText);
                                        this.SetUserDefault(Token, Field.InnerText);
                                    }
                                }
                            }
                        }
                    }
                }
                // bResetMap is cleared only after every earlier step has succeeded; an exception
                // leaves it as it was.
                this.bResetMap = false;
                this.RequestDebugInformation();
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException("InitializeMap", exc);
            }
        }

        /// <summary>
        /// Sets IsUsed on every token in the table; the parameterless overload sets it to true.
        /// </summary>
        public void ResetUseFlags(bool value)
        {
            foreach (TokenTableEntry token in this.tokenTable.Values)
            {
                token.IsUsed = value;
            }
        }

        public void ResetUseFlags()
        {
            this.ResetUseFlags(true);
        }

        /// <summary>
        /// Only when OnDebug has a subscriber, builds one tab-separated report of segments, token
        /// keys, dependencies, calculations, calculation flags and token usage, then raises OnDebug
        /// once with it.
        /// </summary>
        public void RequestDebugInformation()
        {
            if (this.OnDebug != null)
            {
                // Generate a rather verbose debug output that helps us identify the mapped standards
                string sDebug = "SegmentTable\r\n";
                sDebug += "SegIdx\tLoopID\tLoopFlag\tLoopLevel\tSegPath\tUnqualifiedSegPath\tOriginalSegPath\r\n";
                foreach (SegmentTableEntry SegTable in this.segmentTable)
                {
                    sDebug += string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\r\n", this.segmentTable.IndexOf(SegTable), SegTable.LoopID, SegTable.LoopFlag, SegTable.LoopLevel, SegTable.SegPath, SegTable.UnqualifiedSegPath, SegTable.OriginalSegPath);
                }

                List<Int32> oWritten;

                sDebug += "\r\n\r\nTokens\r\n\r\n";
                sDebug += "LoopId\tToken\t\tKey (Segment Index, Element Pos, SubElement Pos, Alt Pos, Map Index/Loop Id\r\n";
                foreach (LoopTableEntry Loop in this.loopTables)
                {
                    foreach (string key in Loop.TokenOrder.Keys)
                    {
                        // TokenOrder keys are split at fixed widths: five characters each for the
                        // segment index, element position and sub-element position, one for the
                        // alternate position, and the rest for the map index or loop id. A key
                        // shorter than 16 characters throws here.
                        sDebug += string.Format("{0}\t{1}\t{2},{3},{4},{5},{6}\r\n", Loop.Id, Loop.TokenOrder[key].PadRight(16), key.Substring(0, 5), key.Substring(5, 5), key.Substring(10, 5), key.Substring(15, 1), key.Substring(16));
                    }
                }

                sDebug += "\r\nDependancies\r\nToken\tDepends On\r\n\r\n";
                oWritten = new List<Int32>();
                // Pairs are grouped by TokenId. The first pair for a token writes its line, and
                // the other pairs with the same TokenId append their DependsOn to that line.
                foreach (TokenDependency Dependency in this.CalculationDependancies)
                {
                    if (oWritten.Contains(Dependency.TokenId) == false)
                    {
                        oWritten.Add(Dependency.TokenId);

                        // Found a unique token for the dependencies
                        sDebug += string.Format("{0}\t{1}", Dependency.TokenId, Dependency.DependsOn);

                        // Find additional dependents of the token
                        foreach (TokenDependency Dependent in this.CalculationDependancies)
                        {
                            if (Dependent != Dependency && Dependency.TokenId == Dependent.TokenId)
                            {
                                sDebug += string.Format("\t{0}", Dependent.DependsOn);
                            }
                        }

                        sDebug += "\r\n";
                    }
                }

                sDebug += "\r\nCalculations\r\n\r\nLoop\tToken\tCalculation\r\n";
                foreach (LoopTableEntry Loop in this.loopTables)
                {
                    foreach (TokenTableEntry Token in Loop.Tokens)
                    {
                        if (Token.Calculation.Length > 0)
                        {
                            sDebug += string.Format("{0}\t{1}\t{2}\r\n", Loop.Id, Token.Id, Token.Calculation);
                        }
                    }
                }

                sDebug += "\r\nTop Level Calculation Settings\r\n\r\nToken\tTop\tForm\tReport\tDepencency\tLoop Calc\tLoop Calc Dep.\tCalc Index\r\n";
                foreach (LoopTableEntry Loop in this.loopTables)
                {
                    foreach (TokenTableEntry Token in Loop.Tokens)
                    {
                        // Only tokens given a calculation slot, meaning CalculationIndex is not
                        // -1, are listed here.
                        if (Token.CalculationIndex != -1)
                            sDebug += string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t\t{5}\t\t{6}\t\t{7}\r\n", Token.Id, Token.IsParentCalculation, Token.IsFormParentCalc, Token.IsReportParentCalculation, Token.IsDependency, Token.IsLoopCalculation, Token.IsLoopCalculationDependency, Token.CalculationIndex);
                    }
                }

                sDebug += "\r\nToken Usage\r\n\r\nToken\tLoop Id\tInUse\tCalculation\tHasAlias\r\n";
                foreach (LoopTableEntry Loop in this.loopTables)
                {
                    foreach (TokenTableEntry Token in Loop.Tokens)
                    {
                        sDebug += string.Format("{0}\t{1}\t{2}\t{3}\t\t{4}\r\n", Token.Id, Token.LoopTable.Id, Token.IsUsed, Token.Calculation.Length > 0, Token.HasAlias);
                    }
                }

                this.OnDebug(this, new TokenMapperEventArgs(sDebug));
                sDebug = null;
            }
        }

        #region LoopTable Saving and Restoring
        /// <summary>
        /// Pushes onto loopStack a snapshot of the active loop table, the active token id and, for
        /// each loop, its id, row index, new and modified flags and row list. The arrays hold the
        /// same DataRow objects, not copies of their values.
        /// </summary>
        public void LoopTableSave()
        {
            try
            {
                LoopStackEntry x = new LoopStackEntry();
                x.LoopTables = new LoopBackupEntry[this.loopTables.Count];
                x.ActiveLoopTable = this.oActiveLoopTable;
                x.ActiveTokenID = this.iActiveTokenId;
                for (int i = 0; i < this.loopTables.Count; i++)
                {
                    LoopTableEntry Loop = (LoopTableEntry)this.loopTables[i];
                    x.LoopTables[i] = new LoopBackupEntry();
                    x.LoopTables[i].Id = Loop.Id;
                    x.LoopTables[i].RowIndex = Loop.RowIndex;
                    x.LoopTables[i].RowIsNew = Loop.RowIsNew;
                    x.LoopTables[i].RowIsModified = Loop.RowIsModified;
                    x.LoopTables[i].Rows = new DataRow[Loop.Rows.Count];
                    for (int j = 0; j < Loop.Rows.Count; j++)
                    {
                        x.LoopTables[i].Rows[j] = Loop.Rows[j];
                    }
                }
                this.loopStack.Push(x);
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException("LoopTableSave", exc);
            }
        }

        /// <summary>
        /// Pops the latest snapshot, so saves and restores pair up in last-in, first-out order.
        /// Entries are matched to loops by position, so the loop list must have the same count and
        /// order as when it was saved.
        /// </summary>
        public void LoopTableRestore()
        {
            try
            {
                LoopStackEntry x = this.loopStack.Pop();
                for (int i = 0; i < this.loopTables.Count; i++)
                {
                    LoopTableEntry Loop = (LoopTableEntry)this.loopTables[i];
                    Loop.Id = x.LoopTables[i].Id;
                    // Rows are cleared and re-added in their saved order before RowIndex and the
                    // flags are set, so the index refers to the restored rows.
                    Loop.Clear();
                    foreach (DataRow row in x.LoopTables[i].Rows)
                    {
                        Loop.Add(row);
                    }
                    Loop.RowIndex = x.LoopTables[i].RowIndex;
                    Loop.RowIsNew = x.LoopTables[i].RowIsNew;
                    Loop.RowIsModified = x.LoopTables[i].RowIsModified;
                }
                this.oActiveLoopTable = x.ActiveLoopTable;
                this.iActiveTokenId = x.ActiveTokenID;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException("LoopTableRestore", exc);
            }
        }
        #endregion LoopTable Saving and Restoring

        /// <summary>
        /// Returns one XML string with a LoopTable element per loop, holding its id, its lookup
        /// value as Identity, its row count as LoopCount, and its row index, name, path and title.
        /// </summary>
        public string GetLoopTables()
        {
            StringBuilder sLoopTables = new StringBuilder();

            try
            {
                sLoopTables.Append("<LoopTables>");
                foreach (LoopTableEntry Loop in this.loopTables)
                {
                    // Identity, name and title values are escaped for XML.
                    sLoopTables.AppendFormat("<LoopTable><Id>{0}</Id><Identity>{1}</Identity><LoopCount>{2}</LoopCount>"
                    + "<LoopIndex>{3}</LoopIndex><Name>{4}</Name><Path>{5}</Path><Title>{6}</Title>"
                    + "</LoopTable>", Loop.Id, SecurityElement.Escape(Convert.ToString(Loop.LookupValue)), Loop.RowCount, Loop.RowIndex, SecurityElement.Escape(Convert.ToString(Loop.Name)), Loop.Path, SecurityElement.Escape(Convert.ToString(Loop.Title)));
                }
                sLoopTables.Append("</LoopTables>");

                return sLoopTables.ToString();
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException("GetLoopTables", exc);
            }
        }

        /// <summary>
        /// Returns the loop Id for the named loop
        /// </summary>
        /// <param name="LoopName">Loop Name</param>
        /// <returns>Loop Id or -1 if not found.</returns>
        public int GetLoopId(string LoopName)
        {
            try
            {
                foreach (LoopTableEntry Loop in this.loopTables)
                {
                    // Matches Title rather than Name, with a case-sensitive comparison; the first
                    // match wins.
                    if (Loop.Title == LoopName)
                    {
                        return Loop.Id;
                    }
                }
                return -1;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException("GetLoopId(LoopName)", exc);
            }
        }

        /// <summary>
        /// Returns the id of the loop that holds the token, or -1 for an unknown token.
        /// </summary>
        public int GetLoopId(int TokenID)
        {
            TokenTableEntry oToken;

            try
            {
                oToken = (TokenTableEntry)this.FindToken(TokenID);
                if (oToken != null)
                {
                    return oToken.LoopTable.Id;
                }
                return -1;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException("GetLoopId(TokenID)", exc);
            }
        }

        /// <summary>
        /// Returns the nearest ancestor loop whose Id is not negative, skipping ancestors with
        /// negative ids. It returns 0 when there is no such ancestor and -1 when no loop has
        /// LoopId. Example: loop 7 with parent -2 and grandparent 3 gives 3.
        /// </summary>
        public int GetParentLoopId(int LoopId)
        {
            LoopTableEntry oTable;

            try
            {
                foreach (LoopTableEntry Loop in this.loopTables)
                {
                    if (Loop.Id == LoopId)
                    {
                        oTable = (LoopTableEntry)Loop.ParentTable;
                        while (oTable != null && oTable.Id < 0)
                        {
                            oTable = (LoopTableEntry)oTable.ParentTable;
                        }
                        if (oTable != null && oTable.Id != -1)
                        {
                            return oTable.Id;
                        }
                        return 0;
                    }
                }
                return -1;
            }
            catch (TokenMapperException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new TokenMapperException("GetParentLoopId(LoopId)", exc);
            }
        }
    }
}
