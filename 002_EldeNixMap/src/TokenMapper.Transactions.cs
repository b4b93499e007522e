/*
 * Builds, acknowledges, saves, splits and merges EDI transactions for the token mapper, and fills
 * address tokens from lookup callbacks. The CreateTransaction overloads find a map node in
 * oMapData, requesting a map through RequestMap when the query finds nothing, and set
 * oActiveMapNode and bResetMap. Each then calls the parameterless CreateTransaction, which writes
 * the EDI header element into ClientData and applies token defaults. CreateAcknowledgement builds
 * a reply in a second TokenMapper held in oAckMapper by copying envelope values across and then
 * saving it. Appending needs a fixed call order: AppendInitialize parses ClientData into
 * oClientData, AppendTransaction adds another mapper's transaction nodes, and AppendFinalize
 * writes the result back and clears oClientData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using EldeNix.Tokenizer;
using EldeNix.Utils;

namespace EldeNix.Map
{
	public partial class TokenMapper : ITokenMapper
	{
		/// <summary>
		/// Resolves one address per address group whose LoopId equals loopId and copies it into
		/// that group's tokens. A token id of -1 means the group has no such code, and it reads as
		/// an empty string.
		/// </summary>
		private void FillAddress(int loopId)
		{
			// With no lookup order configured, no group is examined and no address token is
			// written.
			if (AddressLookupOrder == AddressLookupOrder.None)
				return;

			foreach (TokenMapperAddressGroup group in AddressGroups.Values)
			{
				if (group.LoopId == loopId)
				{
					TokenMapperAddressEventArgs e = null;
					var addressId = group.AddressCodeToken == -1 ? string.Empty : GetValue(group.AddressCodeToken);
					var storeId = group.StoreCodeToken == -1 ? string.Empty : GetValue(group.StoreCodeToken);
					var dcId = group.DistributionCenterToken == -1 ? string.Empty : GetValue(group.DistributionCenterToken);

					// An explicit address code is present and the DC and store codes differ, so a
					// match with either one fixes the lookup type with no fallback. For example,
					// addressId "A1", dcId "A1" and storeId "S9" give a single DistributionCenter
					// request.
					if (!string.IsNullOrEmpty(addressId) && dcId != storeId)
					{
						if (addressId == dcId)
						{
							e = new TokenMapperAddressEventArgs(AddressType.DistributionCenter, addressId, string.Empty);
							RequestAddress(e);
						}
						else if (addressId == storeId)
						{
							e = new TokenMapperAddressEventArgs(AddressType.Store, addressId, string.Empty);
							RequestAddress(e);
						}
						else
						{
							// The address code matches neither the DC code nor the store code, so
							// the configured lookup order decides which type to try first.
							e = RequestAddressByLookupOrder(addressId);
						}
					}
					else if (!string.IsNullOrEmpty(addressId))
					{
						// An address code is present but the DC and store codes are equal, both
						// empty included, so a match cannot tell the type and the lookup order
						// decides.
						e = RequestAddressByLookupOrder(addressId);
					}
					else
					{
						// Without an address code, the first try uses the DC code under DC or
						// DCThenStore, and the store code under any other order. When the DC code
						// is empty under those two orders, no request is made and e stays null.
						if (AddressLookupOrder == AddressLookupOrder.DC || AddressLookupOrder == AddressLookupOrder.DCThenStore)
						{
							if (!string.IsNullOrEmpty(dcId))
							{
								e = new TokenMapperAddressEventArgs(AddressType.DistributionCenter, dcId, string.Empty);
								RequestAddress(e);
							}
						}
						else if (!string.IsNullOrEmpty(storeId))
						{
							e = new TokenMapperAddressEventArgs(AddressType.Store, storeId, string.Empty);
							RequestAddress(e);
						}

						// The fallback runs only when a first request was actually made and
						// failed. StoreThenDC retries with the DC code and DCThenStore retries
						// with the store code.
						if (e != null && !e.Success)
						{
							if (AddressLookupOrder == AddressLookupOrder.StoreThenDC)
							{
								if (!string.IsNullOrEmpty(dcId))
								{
									e = new TokenMapperAddressEventArgs(AddressType.DistributionCenter, dcId, string.Empty);
									RequestAddress(e);
								}
							}
							else if (AddressLookupOrder == AddressLookupOrder.DCThenStore && !string.IsNullOrEmpty(storeId))
							{
								e = new TokenMapperAddressEventArgs(AddressType.Store, storeId, string.Empty);
								RequestAddress(e);
							}
						}
					}

					// Tokens are written only after a successful lookup, so a failed or skipped
					// lookup leaves the group's existing values untouched.
					if (e != null && e.Success)
					{
						SetValue(group.NameToken, e.Name);
						SetValue(group.Address1Token, e.Address1);
						SetValue(group.Address2Token, e.Address2);
						SetValue(group.Address3Token, e.Address3);
						SetValue(group.Address4Token, e.Address4);

						SetValue(group.CityToken, e.City);
						SetValue(group.StateToken, e.State);
						SetValue(group.ZipCodeToken, e.ZipCode);
						SetValue(group.CountryToken, e.Country);
					}
				}
			}
		}
		/// <summary>
		/// Looks up the same id first as a distribution center under DC or DCThenStore, and as a
		/// store under any other order. On failure, StoreThenDC retries as DC and DCThenStore
		/// retries as Store, while other orders get one try. The last event args are returned
		/// whether they succeeded or not.
		/// </summary>
		private TokenMapperAddressEventArgs RequestAddressByLookupOrder(string addressId)
		{
			TokenMapperAddressEventArgs e;
			if (AddressLookupOrder == AddressLookupOrder.DC || AddressLookupOrder == AddressLookupOrder.DCThenStore)
				e = new TokenMapperAddressEventArgs(AddressType.DistributionCenter, addressId, string.Empty);
			else
				e = new TokenMapperAddressEventArgs(AddressType.Store, addressId, string.Empty);
			RequestAddress(e);
			if (!e.Success)
			{
				if (AddressLookupOrder == AddressLookupOrder.StoreThenDC)
				{
					e = new TokenMapperAddressEventArgs(AddressType.DistributionCenter, addressId, string.Empty);
					RequestAddress(e);
				}
				else if (AddressLookupOrder == AddressLookupOrder.DCThenStore)
				{
					e = new TokenMapperAddressEventArgs(AddressType.Store, addressId, string.Empty);
					RequestAddress(e);
				}
			}
			return e;
		}
		/// <summary>
		/// Loop 0 is set to index 0 before the write, so the value lands on the first occurrence,
		/// and set to index 0 again afterwards.
		/// </summary>
		public void SetCreationDefaults(string sValue)
		{
			SetLoopIndex(0, 0);
			SetValue(FindTokenByFunction(TokenFunctionality.General_CreationDefaults), sValue);
			SetLoopIndex(0, 0);
		}
		public void SetImportDefaults(string sValue)
		{
			SetLoopIndex(0, 0);
			SetValue(FindTokenByFunction(TokenFunctionality.General_ImportDefaults), sValue);
			SetLoopIndex(0, 0);
		}
		public void SetTurnaroundDefaults(string sValue)
		{
			SetLoopIndex(0, 0);
			SetValue(FindTokenByFunction(TokenFunctionality.General_TurnaroundDefaults), sValue);
			SetLoopIndex(0, 0);
		}
		/// <summary>
		/// Unlike the other default setters, this does not reset the loop index, so the value is
		/// written at whatever loop position is current.
		/// </summary>
		public void SetLoopDefaults(string sValue)
		{
			SetValue(FindTokenByFunction(TokenFunctionality.General_LoopDefaults), sValue);
		}
		public void CreateTransaction()
		{
			try
			{
				// When no map node has been chosen, a map is requested with an empty request and
				// the first EPP/Transaction node is taken. If none is found, the body below is
				// skipped and only bCreating is toggled.
				if (oActiveMapNode == null)
				{
					RequestMap(new TokenMapperEventArgs("<RequestMap></RequestMap>"));
					if (oMapData != null)
					{
						oActiveMapNode = (XmlElement)oMapData.SelectSingleNode("EPP/Transaction");
					}
				}

				// bCreating stays true while header data and defaults are written and is cleared
				// at the end of a normal run.
				bCreating = true;

				if (oActiveMapNode != null)
				{
					// Builds an empty element named by XML_DATA_EDI_NODE whose attributes describe
					// the active map: standard, version, transaction id, description, project
					// version, direction, EDF suffix and prefix.
					StringBuilder sbClientData = new StringBuilder();

					int nByte;

					sbClientData.AppendFormat("<{0}", XML_DATA_EDI_NODE);
					sbClientData.AppendFormat(" {0}=\"{1}\"", "EdiStandard", TcXml.SerializeElement(oActiveMapNode["Standard"].InnerText));
					sbClientData.AppendFormat(" {0}=\"{1}\"", "EdiVersion", TcXml.SerializeElement(oActiveMapNode["X12Version"].InnerText));
					sbClientData.AppendFormat(" {0}=\"{1}\"", "TxnNumber", TcXml.SerializeElement(oActiveMapNode["TransactionID"].InnerText));
					sbClientData.AppendFormat(" {0}=\"{1}\"", "TransDesc", TcXml.SerializeElement(oActiveMapNode["TransDesc"].InnerText));
					sbClientData.AppendFormat(" {0}=\"{1}\"", "PrjVersion", TcXml.SerializeElement(oActiveMapNode.ParentNode["PrjVersion"].InnerText));
					sbClientData.AppendFormat(" {0}=\"{1}\"", "Direction", TcXml.SerializeElement(oActiveMapNode["Direction"].InnerText));
					sbClientData.AppendFormat(" {0}=\"{1}\"", "EDFSuffix", TcXml.SerializeElement(oActiveMapNode["EDFSuffix"].InnerText));
					sbClientData.AppendFormat(" {0}=\"{1}\"", "EDFPrefix", TcXml.SerializeElement(oActiveMapNode.ParentNode["EDFPrefix"].InnerText));
					// Each delimiter's first character is assigned to an int and written as its
					// decimal character code; a "~" delimiter is written as "126". The segment,
					// element, sub-element and repetition delimiters must be non-empty, or
					// indexing throws and the error is wrapped below.
					sbClientData.AppendFormat(" {0}=\"{1}\"", "SegmentDelimiter", (nByte = SegmentDelimiter[0]).ToString());
					sbClientData.AppendFormat(" {0}=\"{1}\"", "ElementDelimiter", (nByte = ElementDelimiter[0]).ToString());
					sbClientData.AppendFormat(" {0}=\"{1}\"", "SubElementDelimiter", (nByte = SubElementDelimiter[0]).ToString());
					sbClientData.AppendFormat(" {0}=\"{1}\"", "RepetitionSeperator", (nByte = RepetitionSeparator[0]).ToString());
					// The release character and decimal mark are optional and are written only
					// when non-empty.
					if (!string.IsNullOrEmpty(ReleaseCharacter))
						sbClientData.AppendFormat(" {0}=\"{1}\"", "ReleaseCharacter", (nByte = ReleaseCharacter[0]).ToString());
					if (!string.IsNullOrEmpty(DecimalMark))
						sbClientData.AppendFormat(" {0}=\"{1}\"", "DecimalMark", (nByte = DecimalMark[0]).ToString());
					sbClientData.AppendFormat("></{0}>", XML_DATA_EDI_NODE);

					ClientData = sbClientData.ToString();

					
					// Walks every token of loop tables 0 and 1. Calculated tokens are read only
					// when IsParentCalculation is set, and the returned value is discarded.
					// Non-calculated tokens receive their non-empty default value.
					SetLoopIndex(0, 0);
					for (int i = 0; i < 2; i++)
					{
						foreach (TokenTableEntry token in loopTables[i].Tokens)
						{
							if (token.Calculation.Length > 0)
							{
								if (token.IsParentCalculation)
									GetValue(token);
							}
							else
							{
								string value = GetDefaultValue(token.Id);
								if (value.Length > 0)
								{
									string dfValue = token.Column.DefaultValue.ToString();
									// A column default of "@n" with n above zero takes its value
									// from token n instead; for example, "@12" uses GetValue(12).
									// A bare "@" is too short to qualify, and a conversion result
									// of zero or less keeps the plain default.
									if (dfValue.Length > 1 && dfValue.StartsWith("@"))
									{
										int DefaultToken = Conversions.StrToInt(dfValue.Substring(1));
										if (DefaultToken > 0)
										{
											value = GetValue(DefaultToken);
										}
									}
									SetValue(token, value);
								}
							}
						}
					}
					// Only token ids 1 through 99 are re-read and written back with their own
					// non-empty value, so a token above 99 is not rewritten by this pass.
					for (int i = 1; i <= 99; i++)
					{
						//Resolve any inter-loop defaults
						string value = GetValue(i);
						if (value.Length > 0)
						{
							SetValue(i, value);
						}
					}
					//Set standard fields manually.
					if (GetValue(FindTokenByFunction(TokenFunctionality.Envelope_VersionID)) == "")
						SetValue(FindTokenByFunction(TokenFunctionality.Envelope_VersionID), oActiveMapNode["StandardVersion"].InnerText);
					// The transaction control number is copied from the group control number, and
					// the functional date and time come from tokens 2 and 3, the same ids
					// UpdateHeaderInfo uses.
					SetValue(FindTokenByFunction(TokenFunctionality.Envelope_TxnCtrlNum), GetValue(FindTokenByFunction(TokenFunctionality.Envelope_GroupCtrlNum)));
					SetValue(FindTokenByFunction(TokenFunctionality.Envelope_FuncDate), GetValue(2));
					SetValue(FindTokenByFunction(TokenFunctionality.Envelope_FuncTime), GetValue(3));
					SetValue(FindTokenByFunction(TokenFunctionality.Envelope_GroupCtrlNum), GetValue(FindTokenByFunction(TokenFunctionality.Envelope_GroupCtrlNum)));
					SetValue(FindTokenByFunction(TokenFunctionality.Envelope_FuncID), oActiveMapNode["GroupID"].InnerText);
					SetValue(FindTokenByFunction(TokenFunctionality.Envelope_TxnIDCode), oActiveMapNode["TransactionID"].InnerText);
					// The segment count starts at "0", the transaction count is loop 0's current
					// count, and the group count is fixed at "1".
					SetValue(FindTokenByFunction(TokenFunctionality.Envelope_NumSegments), "0");
					SetValue(FindTokenByFunction(TokenFunctionality.Envelope_NumTransactions), GetLoopCount(0).ToString());
					SetValue(FindTokenByFunction(TokenFunctionality.Envelope_NumGroups), "1");
				}

				bCreating = false;
			}
			catch (TokenMapperException)
			{
				// A TokenMapperException passes through unchanged; any other exception is wrapped
				// with the method name.
				throw;
			}
			catch (Exception e)
			{
				throw new TokenMapperException("CreateTransaction", e);
			}
		}
		/// <summary>
		/// Selects the map node for the given identifiers without creating data. If the query finds
		/// nothing, a map is requested once and the query retried, and the method throws if it
		/// still fails. bResetMap is set when a map had to be fetched or when the node found
		/// differs from the current one.
		/// </summary>
		private void SetupForTransactionCreate(string EDFPrefix, string EdiStandard, string EdiVersion, string TxnNumber,
			string EDFSuffix, string PrjVersion)
		{
			string sMapQuery = BuildMapQuery("", EDFPrefix, EdiStandard, EdiVersion, TxnNumber, "", "", EDFSuffix, PrjVersion);
			XmlElement eActiveMapNode = (XmlElement)oMapData.SelectSingleNode(sMapQuery);
			if (eActiveMapNode == null)
			{
				// attempt to retreive new map data
				RequestMap(new TokenMapperEventArgs(
					BuildRequest("Map", "", "", EDFPrefix, EdiStandard, EdiVersion, TxnNumber, "", "", EDFSuffix, PrjVersion)));
				eActiveMapNode = (XmlElement)oMapData.SelectSingleNode(sMapQuery);
				if (eActiveMapNode == null)
					throw new Exception("Could not locate required map");
				bResetMap = true;
			}
			// The object casts make this a reference comparison, so re-selecting the same node
			// does not set bResetMap.
			if (oActiveMapNode == null || (object)eActiveMapNode != (object)oActiveMapNode)
			{
				oActiveMapNode = eActiveMapNode;
				bResetMap = true;
			}
		}
		/// <summary>
		/// Chooses the map and then creates the transaction. Any non-TokenMapperException is
		/// wrapped with all six argument values in its message.
		/// </summary>
		public void CreateTransaction(string EDFPrefix, string EdiStandard, string EdiVersion, string TxnNumber,
			string EDFSuffix, string PrjVersion)
		{
			try
			{
				SetupForTransactionCreate(EDFPrefix, EdiStandard, EdiVersion, TxnNumber, EDFSuffix, PrjVersion);
				CreateTransaction();
			}
			catch (TokenMapperException) { throw; }
			catch (Exception e)
			{
				throw new TokenMapperException(string.Format("CreateTransaction(\"{0}\", \"{1}\", \"{2}\", \"{3}\", \"{4}\", \"{5}\")", EDFPrefix, EdiStandard, EdiVersion, TxnNumber, EDFSuffix, PrjVersion), e);
			}
		}
		public void CreateTransaction(string PartnerName, string TxnName, string EdiVersion)
		{
			try
			{
				// Identifies the map by partner name, transaction name and EDI version only, and
				// then follows the same request-and-retry rules as SetupForTransactionCreate.
				string sMapQuery = BuildMapQuery(PartnerName, "", "", EdiVersion, "", TxnName, "", "", "");
				XmlElement eActiveMapNode = (XmlElement)oMapData.SelectSingleNode(sMapQuery);
				if (eActiveMapNode == null)
				{
					// attempt to retreive new map data
					RequestMap(new TokenMapperEventArgs(
						BuildRequest("Map", "", PartnerName, "", "", EdiVersion, "", TxnName, "", "", "")));
					eActiveMapNode = (XmlElement)oMapData.SelectSingleNode(sMapQuery);
					if (eActiveMapNode == null)
						throw new Exception("Could not locate required map");
					bResetMap = true;
				}				
				if (oActiveMapNode == null || (object)eActiveMapNode != (object)oActiveMapNode)
				{
					oActiveMapNode = eActiveMapNode;
					bResetMap = true;
				}
				
				CreateTransaction();
			}
			catch (TokenMapperException) { throw; }
			catch (Exception e)
			{
				throw new TokenMapperException(string.Format("CreateTransaction(\"{0}\", \"{1}\", \"{2}\")", PartnerName, TxnName, EdiVersion), e);
			}
		}
		/// <summary>
		/// Create transaction based on only the declared parameters.  Specific, "native" transactions such as
		/// X12 or EDIFACT are identified by message type and version.  For MIME types, the message type will be
		/// the name of the particular tranmission, most likely a user friendly name.  One may also need to supply
		/// a message version number (such as "0001" for AIS transmissions) and a revision number (such as "005030"
		/// for X12 005030 or "D97A" for UN/EDIFACT D97A) if you need to be able to further distinguish between
		/// different versions of an EDI transmission.
		/// </summary>
		/// <param name="PartnerName">Name/ID of trading partner.</param>
		/// <param name="MessageType">Message type.</param>
		/// <param name="MessageVersion">Message version, such as "0001" for AIS.</param>
		/// <param name="MessageRevision">Message revision, such as "005030" for X12, "D97A" for EDIFACT, etc.</param>
		public void CreateTransaction(string PartnerName, string MessageType, string MessageVersion, string MessageRevision, string EDFSuffix = "")
		{
			try
			{
				// Uses the five-argument form of BuildMapQuery, so the query can include
				// EDFSuffix.
				string sMapQuery = BuildMapQuery(PartnerName, MessageType, MessageVersion, MessageRevision, EDFSuffix);
				XmlElement eActiveMapNode = (XmlElement)oMapData.SelectSingleNode(sMapQuery);
				if (eActiveMapNode == null)
				{
					// attempt to retreive new map data
					RequestMap(new TokenMapperEventArgs(
						BuildRequest("Map", "", PartnerName, MessageType, MessageVersion, MessageRevision)));
					eActiveMapNode = (XmlElement)oMapData.SelectSingleNode(sMapQuery);
					if (eActiveMapNode == null)
						throw new Exception("Could not locate required map");
					bResetMap = true;
				}
				if (oActiveMapNode == null || (object)eActiveMapNode != (object)oActiveMapNode)
				{
					oActiveMapNode = eActiveMapNode;
					bResetMap = true;
				}
				CreateTransaction();
			}
			catch (TokenMapperException) { throw; }
			catch (Exception e)
			{
				throw new TokenMapperException(string.Format("CreateTransaction(\"{0}\", \"{1}\", \"{2}\", \"{3}\")", PartnerName, MessageType, MessageVersion, MessageRevision), e);
			}
		}
		/// <summary>
		/// Returns this mapper when it already is an acknowledgment mapper. Otherwise it returns
		/// oAckMapper, which is created and prepared through SetupFauxAcknowledgement on first use.
		/// </summary>
		private TokenMapper GetAckMapper()
		{
			TokenMapper ret; 
			if (!IsAckMapper)
			{
				if (oAckMapper == null)
				{
					SetupFauxAcknowledgement();
				}
				ret = oAckMapper;
			}
			else ret = this;
			return ret;
		}
		/// <summary>
		/// The acknowledgment's group control number is read from the acknowledgment mapper's
		/// TransCtrlNum.
		/// </summary>
		public string AckFileCtrlNum { get { return GetAckMapper().FileCtrlNum; } }
		public string AckGroupCtrlNum { get { return GetAckMapper().TransCtrlNum; } }
		public void SetAckMapperControlNumbers() { GetAckMapper().SetControlNumbers(); }
		/// <summary>
		/// The partner is the sender when Direction is exactly "Incoming" and the receiver for any
		/// other value.
		/// </summary>
		public string GetAckTradingPartner()
		{
			TokenFunctionality tokenFunction;
			if (Direction == "Incoming") tokenFunction = TokenFunctionality.Envelope_SenderID;
			else tokenFunction = TokenFunctionality.Envelope_ReceiverID;
			return GetValue(FindTokenByFunction(tokenFunction)); 
		}
		/// <summary>
		/// Creates the acknowledgment mapper on first call, sharing this mapper's map and save
		/// handlers and flagged IsAckMapper. Unless this transaction is itself a functional
		/// acknowledgment ("FA"), it selects the acknowledgment map without building any data.
		/// </summary>
		public void SetupFauxAcknowledgement()
		{
			if (oAckMapper == null)
			{
				oAckMapper = new TokenMapper();
				oAckMapper.OnRequestMap = OnRequestMap;
				oAckMapper.OnSaveTransaction = OnSaveTransaction;
				oAckMapper.IsAckMapper = true;
			}

			if ((string)GetValue(FindTokenByFunction(TokenFunctionality.Envelope_FuncID)) != "FA")
			{
				//MIME acks need to be built from X12 384.
				string version = GetValue(FindTokenByFunction(TokenFunctionality.Acknowledgment_Version));
				if (version == "")
					version = GetValue(FindTokenByFunction(TokenFunctionality.Envelope_VersionID));
				// Letters are stripped from the version, and a six-character result starting with
				// "00" loses that prefix; for example, "005030" becomes "5030".
				version = Conversions.StripLetters(version);
				if (version.Length == 6 && version.StartsWith("00"))
					version = version.Substring(2);
				oAckMapper.SetupForTransactionCreate(oActiveMapNode.ParentNode["EDFPrefix"].InnerText,
						oActiveMapNode["Standard"].InnerText,
						version,
						oEdiStandard.AcknowledgmentDocument,
						"",
						EPPVersion);
			}
		}
		/// <summary>
		/// Builds an acknowledgment for this transaction in oAckMapper and saves it. This is done
		/// only when the functional ID is not "FA", so an acknowledgment is never answered with
		/// another.
		/// </summary>
		public void CreateAcknowledgement()
		{
			int i, t, tc;
			string tv;
			string txnStatus = null;

			try
			{
				if (oAckMapper == null)
				{
					oAckMapper = new TokenMapper();
					oAckMapper.OnRequestMap = OnRequestMap;
					oAckMapper.OnSaveTransaction = OnSaveTransaction;
					oAckMapper.IsAckMapper = true;
				}
				if ((string)GetValue(FindTokenByFunction(TokenFunctionality.Envelope_FuncID)) != "FA")
				{
					//MIME acks need to be built from X12 384.
					string version = GetValue(FindTokenByFunction(TokenFunctionality.Acknowledgment_Version));
					// The version is taken from the envelope and normalized only for non-native
					// maps or X12 or unnamed standards. Other native standards pass the
					// acknowledgment version as read, even when it is empty.
					if (!NativeMap || oEdiStandard.Standard == "X12" || string.IsNullOrEmpty(oEdiStandard.Standard))
					{
						if (version == "")
							version = GetValue(FindTokenByFunction(TokenFunctionality.Envelope_VersionID));
						version = Conversions.StripLetters(version);
						if (version.Length == 6 && version.StartsWith("00"))
							version = version.Substring(2);
					}
					// This overload selects the acknowledgment map and runs default creation, so
					// the acknowledgment starts with its own header and defaults.
					oAckMapper.CreateTransaction(oActiveMapNode.ParentNode["EDFPrefix"].InnerText,
							oActiveMapNode["Standard"].InnerText,
							version,
							AcknowledgmentDocument,
							"",
							EPPVersion);

					// The transaction status is the first lookup value whose display value is
					// non-empty, or the token default when no lookup values exist. If lookup
					// values exist but none has a display value, txnStatus stays null.
					t = oAckMapper.FindTokenByFunction(TokenFunctionality.Acknowledgment_TxnErrCode);
					TokenTableEntry tte = (TokenTableEntry)oAckMapper.FindToken(t);
					if (tte != null)
					{
						if (tte.LookupValues.LookupValues.Count() > 0)
						{
							for (int j = 0; j < tte.LookupValues.Count; j++)
							{
								if (!string.IsNullOrEmpty(tte.LookupValues.DisplayValues[j]))
								{
									txnStatus = tte.LookupValues.LookupValues[j];
									break;
								}
							}
						}
						else
						{
							txnStatus = tte.Default;
						}
					}

					// Each pair links a token function read from this transaction to one written
					// in the acknowledgment. Sender and receiver identities cross over, and the
					// original control numbers and identifiers land in the acknowledgment's
					// reference fields.
					var swap = new List<AckToken>() {
						new AckToken(TokenFunctionality.Envelope_TestIndicator, TokenFunctionality.Envelope_TestIndicator),
						//Segment 1
						new AckToken(TokenFunctionality.Envelope_ReceiverID, TokenFunctionality.Envelope_SenderID),
						new AckToken(TokenFunctionality.Envelope_ReceiverIDQual, TokenFunctionality.Envelope_SenderIDQual),
						new AckToken(TokenFunctionality.Envelope_AppReceiverCode, TokenFunctionality.Envelope_AppSenderCode),
						new AckToken(TokenFunctionality.Envelope_AppReceiverCodeQualifier, TokenFunctionality.Envelope_AppSenderCodeQualifier),
						new AckToken(TokenFunctionality.Envelope_SenderID, TokenFunctionality.Envelope_ReceiverID),
						new AckToken(TokenFunctionality.Envelope_SenderIDQual, TokenFunctionality.Envelope_ReceiverIDQual),
						new AckToken(TokenFunctionality.Envelope_AppSenderCode, TokenFunctionality.Envelope_AppReceiverCode),
						new AckToken(TokenFunctionality.Envelope_AppSenderCodeQualifier, TokenFunctionality.Envelope_AppReceiverCodeQualifier),
						
						//Segment 2
						new AckToken(TokenFunctionality.Envelope_TransmissionCtrlNum, TokenFunctionality.Acknowledgment_Interchange_Control_Num),
						new AckToken(TokenFunctionality.Envelope_SenderID, TokenFunctionality.Acknowledgment_Interchange_Sender_ID),
						new AckToken(TokenFunctionality.Envelope_SenderIDQual, TokenFunctionality.Acknowledgment_Interchange_Sender_ID_Qual),
						
						new AckToken(TokenFunctionality.Envelope_ReceiverID, TokenFunctionality.Acknowledgment_Interchange_Receiver_ID),
						new AckToken(TokenFunctionality.Envelope_ReceiverIDQual, TokenFunctionality.Acknowledgment_Interchange_Receiver_ID_Qual),

						//Segment 3
						new AckToken(TokenFunctionality.Envelope_FuncID, TokenFunctionality.Acknowledgment_FuncID),
						new AckToken(TokenFunctionality.Envelope_GroupCtrlNum, TokenFunctionality.Acknowledgment_FuncCtrlNum),

						//Swap final two sender & receiver segments fields
						new AckToken(TokenFunctionality.Envelope_AppSenderCode, TokenFunctionality.Acknowledgment_Group_Sender_ID),
						new AckToken(TokenFunctionality.Envelope_AppSenderCodeQualifier, TokenFunctionality.Acknowledgment_Group_Sender_ID_Qual),
						new AckToken(TokenFunctionality.Envelope_AppReceiverCode, TokenFunctionality.Acknowledgment_Group_Receiver_ID),
						new AckToken(TokenFunctionality.Envelope_AppReceiverCodeQualifier, TokenFunctionality.Acknowledgment_Group_Receiver_ID_Qual)
					};
					// Values are copied by function, looking up the token id separately in each
					// mapper, so the two maps may number their tokens differently.
					foreach (var ack in swap)
					{
						t = (int)oAckMapper.FindTokenByFunction(ack.Destination);
						tc = FindTokenByFunction(ack.Source);
						tv = GetValue(tc);
						oAckMapper.SetValue(t, tv);
					}
					swap.Add(new AckToken(TokenFunctionality.Undefined, TokenFunctionality.Acknowledgment_Interchange_Status));
					// The overall acknowledgment status is always set to "Accepted".
					t = oAckMapper.FindTokenByFunction(TokenFunctionality.Acknowledgment_Status);
					oAckMapper.SetValue(t, "Accepted");

					// A non-empty transaction id means per-transaction detail is written.
					// Otherwise only the custom fields are copied, once, at the current loop
					// position.
					tc = FindTokenByFunction(TokenFunctionality.Acknowledgment_TxnID);
					if (GetValue(tc) != "")
					{
						swap.Clear();
						swap.Add(new AckToken(TokenFunctionality.Envelope_TxnIDCode, TokenFunctionality.Acknowledgment_TxnID));
						swap.Add(new AckToken(TokenFunctionality.Envelope_TxnCtrlNum, TokenFunctionality.Acknowledgment_TxnCtrlNum));
						swap.Add(new AckToken(TokenFunctionality.Envelope_Message_Version_Number, TokenFunctionality.Acknowledgment_Txn_Version_Num));
						swap.Add(new AckToken(TokenFunctionality.Envelope_Message_Revision_Number, TokenFunctionality.Acknowledgment_Txn_Release_Num));
						swap.Add(new AckToken(TokenFunctionality.Envelope_Txn_Controlling_Agency, TokenFunctionality.Acknowledgment_Controlling_Agency));
						// The custom-field token list is built once so that each loop pass reuses
						// it.
						var ackTokens = IterateTokensByFunction(TokenFunctionality.Acknowledgement_Custom_Field, true).ToList();

						// Adds one acknowledgment error loop for each loop-0 occurrence of this
						// transaction, positioned at that occurrence, and fills it with custom
						// fields, the five transaction-level values and the status. Three
						// transactions therefore give three error loops.
						for (i = 0; i < GetLoopCount(0); i++)
						{
							SetLoopIndex(0, i);
							oAckMapper.AddLoop(oAckMapper.AcknowledgmentErrorLoopID);

							foreach (var ackT in ackTokens)
							{
								PopulateAckTokenFromSource(ackT);
							}

							foreach (var ack in swap)
							{
								t = (int)oAckMapper.FindTokenByFunction(ack.Destination);
								tc = FindTokenByFunction(ack.Source);
								tv = GetValue(tc);
								oAckMapper.SetValue(t, tv);
							}
							if (tte != null)
							{
								// The status is written with the Raw option, so the lookup value
								// chosen above is stored as is.
								oAckMapper.SetValue(tte, txnStatus, TokenMapperValueOptions.Raw);
							}
						}
					}
					else
					{
						PopulateAckCustomFields();
					}

					// The counts for transactions included, received and accepted all take this
					// transaction's NumTransactions value, which matches the fixed "Accepted"
					// status.
					t = oAckMapper.FindTokenByFunction(TokenFunctionality.Acknowledgment_NumTxnsIncluded);
					tc = FindTokenByFunction(TokenFunctionality.Envelope_NumTransactions);
					tv = GetValue(tc);
					oAckMapper.SetValue(t, tv);
					t = oAckMapper.FindTokenByFunction(TokenFunctionality.Acknowledgment_NumReceived);
					oAckMapper.SetValue(t, tv);
					t = oAckMapper.FindTokenByFunction(TokenFunctionality.Acknowledgment_NumTxnsAccepted);
					oAckMapper.SetValue(t, tv);

					// Calculations run before the header update, and the acknowledgment's
					// ClientData is then saved inside a TransactionData element.
					oAckMapper.ProcessAllCalculations();

					//UpdateHeaderInfo also needs to be executed AFTER the acknowledgment has been built.
					oAckMapper.UpdateHeaderInfo();

					TokenMapperEventArgs e = new TokenMapperEventArgs(BuildRequest("SaveTransaction", string.Format("<TransactionData>{0}</TransactionData>", oAckMapper.ClientData)));
					oAckMapper.SaveTransaction(e);
				}
			}
			catch (Exception e)
			{
				// Every exception, TokenMapperException included, is wrapped here, unlike the
				// other public methods in this class.
				throw new TokenMapperException("CreateAcknowledgement", e);
			}
		}

		private void PopulateAckCustomFields()
		{
			foreach (var tok in IterateTokensByFunction(TokenFunctionality.Acknowledgement_Custom_Field, true))
			{
				PopulateAckTokenFromSource(tok);
			}
		}

		/// <summary>
		/// Copies a value under the same token id into the acknowledgment mapper. The copy carries
		/// over correctly only when both maps give that id the same meaning.
		/// </summary>
		private void PopulateAckTokenFromSource(int iTokenID)
		{
			string sData = this.GetValue(iTokenID);
			oAckMapper.SetValue(iTokenID, sData);
		}
		/// <summary>
		/// Transmission and functional date and time both come from tokens 2 and 3. The transaction
		/// count is loop 0's current count, and the EDF suffix comes from EDFSufix.
		/// </summary>
		public void UpdateHeaderInfo()
		{
			SetValue(FindTokenByFunction(TokenFunctionality.Envelope_TransmissionDate), GetValue(2));
			SetValue(FindTokenByFunction(TokenFunctionality.Envelope_TransmissionTime), GetValue(3));
			SetValue(FindTokenByFunction(TokenFunctionality.Envelope_FuncDate), GetValue(2));
			SetValue(FindTokenByFunction(TokenFunctionality.Envelope_FuncTime), GetValue(3));
			SetValue(FindTokenByFunction(TokenFunctionality.Envelope_NumTransactions), GetLoopCount(0).ToString());
			SetValue(FindTokenByFunction(TokenFunctionality.General_EdfSuffix), EDFSufix);
		}
		public void SaveTransaction()
		{
			try
			{
				// Requests a save with an empty TransactionData element.
				TokenMapperEventArgs e = new TokenMapperEventArgs(BuildRequest("SaveTransaction", string.Format("<TransactionData>{0}</TransactionData>", "")));
				SaveTransaction(e);
			}
			catch (TokenMapperException) { throw; }
			catch (Exception e)
			{
				throw new TokenMapperException("SaveTransaction()", e);
			}
		}
		/// <summary>
		/// Saves each loop-0 occurrence as its own transaction by sending its index. A LoopCount[0]
		/// of 3 sends indexes 0, 1 and 2. Clearing oClientData afterwards ends any append in
		/// progress.
		/// </summary>
		public void SplitTransaction()
		{
			try
			{
				for (int i = 0; i < LoopCount[0]; i++)
				{
					SetLoopIndex(0, i);
					TokenMapperEventArgs e = new TokenMapperEventArgs(BuildRequest("SaveTransaction", string.Format("<TransactionIndex>{0}</TransactionIndex>", i)));
					SaveTransaction(e);
				}
				oClientData = null;
			}
			catch (TokenMapperException) { throw; }
			catch (Exception e)
			{
				throw new TokenMapperException("SplitTransaction", e);
			}
		}
		/// <summary>
		/// Parses the current ClientData into oClientData, which AppendTransaction needs. Malformed
		/// XML surfaces as a wrapped exception.
		/// </summary>
		public void AppendInitialize()
		{
			try
			{
				oClientData = new XmlDocument();
				oClientData.InnerXml = ClientData;
			}
			catch (TokenMapperException) { throw; }
			catch (Exception e)
			{
				throw new TokenMapperException("AppendInitialize", e);
			}
		}
		/// <summary>
		/// Writes the merged document back to ClientData and ends the append. It does nothing when
		/// AppendInitialize was not called.
		/// </summary>
		public void AppendFinalize()
		{
			try
			{
				if (oClientData != null)
				{
					ClientData = oClientData.InnerXml;
					oClientData = null;
				}
			}
			catch (TokenMapperException) { throw; }
			catch (Exception e)
			{
				throw new TokenMapperException("AppendFinalize", e);
			}
		}
		public void AppendTransaction(TokenMapper NewMapper)
		{
			try
			{
				// Both transactions must match on EDF prefix, standard, X12 version, transaction
				// id, EDF suffix and project version, or nothing is appended.
				if (NewMapper.ActiveMapNode.ParentNode["EDFPrefix"].InnerText != ActiveMapNode.ParentNode["EDFPrefix"].InnerText ||
					NewMapper.ActiveMapNode["Standard"].InnerText != ActiveMapNode["Standard"].InnerText ||
					NewMapper.ActiveMapNode["X12Version"].InnerText != ActiveMapNode["X12Version"].InnerText ||
					NewMapper.ActiveMapNode["TransactionID"].InnerText != ActiveMapNode["TransactionID"].InnerText ||
					NewMapper.ActiveMapNode["EDFSuffix"].InnerText != ActiveMapNode["EDFSuffix"].InnerText ||
					NewMapper.ActiveMapNode.ParentNode["PrjVersion"].InnerText != ActiveMapNode.ParentNode["PrjVersion"].InnerText)
				{
					throw new Exception("Source and destination transactions must be of the same format and version");
				}
				if (oClientData == null)
				{
					throw new Exception("AppendInitialize() must be called before calling AppendTransaction()");
				}
				XmlDocument oNewClientData = new XmlDocument();
				oNewClientData.InnerXml = NewMapper.ClientData;
				// Each transaction node from the other mapper becomes a new XML_DATA_TXN_NODE
				// element under the EDI node. Only the inner XML is copied, so the source node's
				// own attributes are not carried over. ClientData is unchanged until
				// AppendFinalize runs.
				foreach (XmlNode oData in oNewClientData.SelectNodes(XML_DATA_TXN_QUERY))
				{
					XmlElement oNewNode = oClientData.CreateElement(XML_DATA_TXN_NODE);
					oNewNode.InnerXml = oData.InnerXml;
					oClientData.SelectSingleNode(XML_DATA_EDI_QUERY).AppendChild(oNewNode);
				}
			}
			catch (TokenMapperException) { throw; }
			catch (Exception e)
			{
				throw new TokenMapperException("AppendTransaction", e);
			}
		}
	}
}
