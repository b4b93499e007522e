using System;
using System.Runtime.Serialization;

namespace EldeNix.Map
{
    /// <summary>
    /// The known transformation events.
    /// </summary>
    [DataContract]
    public enum TokenMapperEvents
    {
        /// <summary>
        /// OnAddressGet.
        /// </summary>
        [EnumMember]
        AddressGet = 1,

        /// <summary>
        /// OnAddressSave.
        /// </summary>
        [EnumMember]
        AddressSave = 2,

        /// <summary>
        /// OnItemGet.
        /// </summary>
        [EnumMember]
        ItemGet = 3,

        /// <summary>
        /// OnItemSave.
        /// </summary>
        [EnumMember]
        ItemSave = 4,

        /// <summary>
        /// FunctionalControlNumber1Get
        /// </summary>
        [EnumMember]
        FuncCtrlNum1Get,

        /// <summary>
        /// FunctionalControlNumber2Get
        /// </summary>
        [EnumMember]
        FuncCtrlNum2Get,

        /// <summary>
        /// FunctionalControlNumber3Get
        /// </summary>
        [EnumMember]
        FuncCtrlNum3Get,

        /// <summary>
        /// PlugInGet
        /// </summary>
        [EnumMember]
        PlugInGet,

        /// <summary>
        /// Used to get the UCC-128 barcode elements
        /// </summary>
        [EnumMember]
        Ucc128Get,

        /// <summary>
        /// Used to get the test mode flag
        /// </summary>
        [EnumMember]
        TestModeGet,
    }

    /// <summary>
    /// Additional options for token retrieval.
    /// </summary>
    [DataContract]
    [Flags]
    public enum TokenMapperValueOptions
    {
        /// <summary>
        /// ValueData
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// AliasIfAvailable
        /// </summary>
        [EnumMember]
        Alias = 1,

        /// <summary>
        /// ForceValueData
        /// </summary>
        [EnumMember]
        Force = 2,

        /// <summary>
        /// RawData
        /// </summary>
        [EnumMember]
        Raw = 4,

        /// <summary>
        /// Comparison
        /// </summary>
        [EnumMember]
        Comparison = 8
    }

    /// <summary>
    /// Specifies when a data transformation should take place.
    /// </summary>
    [Flags]
    [DataContract]
    public enum TransformationExecution
    {
        /// <summary>
        /// Never
        /// </summary>
        [EnumMember]
        Never = 0,

        /// <summary>
        /// Setting for TokenMapper.Get() calls.
        /// </summary>
        [EnumMember]
        Get = 0x1,

        /// <summary>
        /// Setting for Turnaround.
        /// </summary>
        [EnumMember]
        Turnaround = 0x2,

        /// <summary>
        /// Setting for Import.
        /// </summary>
        [EnumMember]
        Import = 0x4,

        /// <summary>
        /// All
        /// </summary>
        [EnumMember]
        All = Get | Turnaround | Import
    }

    /// <summary>
    /// Specifies the functionality against which to evaluate the associated dataIDs.
    /// </summary>
    /// <remarks>
    /// Instead of hard-coding the dataIDs in the trx-dm, we use TokenFunctionality
    /// to map the dataIDs we want to use. If we're running in production mode
    /// we map the dataIDs to their production values, otherwise we map the
    /// dataIDs to their test or functional-control values.
    /// </remarks>
    [DataContract]
    public enum TokenFunctionality
    {
        /// <summary>
        /// Undefined
        /// </summary>
        [EnumMember]
        Undefined = 0,

        /// <summary>
        /// Acknowledgment_FuncCtrlNum
        /// </summary>
        [EnumMember]
        Acknowledgment_FuncCtrlNum = 1,

        /// <summary>
        /// Acknowledgment_FuncID
        /// </summary>
        [EnumMember]
        Acknowledgment_FuncID = 2,

        /// <summary>
        /// Acknowledgment_Status
        /// </summary>
        [EnumMember]
        Acknowledgment_Status = 3,

        /// <summary>
        /// Acknowledgment_TxnCtrlNum
        /// </summary>
        [EnumMember]
        Acknowledgment_TxnCtrlNum = 4,

        /// <summary>
        /// Acknowledgment_TxnErrCode
        /// </summary>
        [EnumMember]
        Acknowledgment_TxnErrCode = 5,

        /// <summary>
        /// Acknowledgment_TxnID
        /// </summary>
        [EnumMember]
        Acknowledgment_TxnID = 6,

        /// <summary>
        /// Acknowledgment_TxnRejected
        /// </summary>
        [EnumMember]
        Acknowledgment_TxnRejected = 7,

        /// <summary>
        /// Acknowledgment_TxnType
        /// </summary>
        [EnumMember]
        Acknowledgment_TxnType = 8,

        /// <summary>
        /// Acknowledgment_Version
        /// </summary>
        [EnumMember]
        Acknowledgment_Version = 9,

        /// <summary>
        /// Acknowledgment_NumTxnsAccepted
        /// </summary>
        [EnumMember]
        Acknowledgment_NumTxnsAccepted = 10,

        /// <summary>
        /// Acknowledgment_NumTxnsIncluded
        /// </summary>
        [EnumMember]
        Acknowledgment_NumTxnsIncluded = 11,

        /// <summary>
        /// Acknowledgment_NumReceived
        /// </summary>
        [EnumMember]
        Acknowledgment_NumReceived = 12,

        /// <summary>
        /// Acknowledgement_Custom_Field
        /// </summary>
        [EnumMember]
        Acknowledgement_Custom_Field = 151,

        /// <summary>
        /// Address_Status
        /// </summary>
        [EnumMember]
        Address_Status = 145,

        /// <summary>
        /// Address_AddressLine1
        /// </summary>
        [EnumMember]
        Address_AddressLine1 = 13,

        /// <summary>
        /// Address_AddressLine2
        /// </summary>
        [EnumMember]
        Address_AddressLine2 = 14,

        /// <summary>
        /// Address_AddressLine3
        /// </summary>
        [EnumMember]
        Address_AddressLine3 = 129,

        /// <summary>
        /// Address_AddressLine4
        /// </summary>
        [EnumMember]
        Address_AddressLine4 = 130,

        /// <summary>
        /// Address_City
        /// </summary>
        [EnumMember]
        Address_City = 15,

        /// <summary>
        /// Address_CodeID
        /// </summary>
        [EnumMember]
        Address_CodeID = 16,

        /// <summary>
        /// Address_StoreCode
        /// </summary>
        [EnumMember]
        Address_StoreCode = 17,

        /// <summary>
        /// Address_Country
        /// </summary>
        [EnumMember]
        Address_Country = 18,

        /// <summary>
        /// Address_Name
        /// </summary>
        [EnumMember]
        Address_Name = 19,

        /// <summary>
        /// Address_PhoneNum
        /// </summary>
        [EnumMember]
        Address_PhoneNum = 20,

        /// <summary>
        /// Address_State
        /// </summary>
        [EnumMember]
        Address_State = 21,

        /// <summary>
        /// Address_ZipCode
        /// </summary>
        [EnumMember]
        Address_ZipCode = 22,

        /// <summary>
        /// Address_DistributionCenterCode
        /// </summary>
        [EnumMember]
        Address_DistributionCenterCode = 131,

        /// <summary>
        /// Address_ShipToCode
        /// </summary>
        [EnumMember]
        Address_ShipToCode = 132,

        /// <summary>
        /// AutoPack_InnerPerOuter
        /// </summary>
        [EnumMember]
        AutoPack_InnerPerOuter = 23,

        /// <summary>
        /// AutoPack_PackQuantity
        /// </summary>
        [EnumMember]
        AutoPack_PackQuantity = 24,

        /// <summary>
        /// Envelope_AckRequested
        /// </summary>
        [EnumMember]
        Envelope_AckRequested = 25,

        /// <summary>
        /// Not used.
        /// </summary>
        Envelope_AppReceiverCode = 26,

        /// <summary>
        /// Envelope_AppSenderCode
        /// </summary>
        [EnumMember]
        Envelope_AppSenderCode = 27,

        /// <summary>
        /// Not used.
        /// </summary>
        Envelope_FuncID = 28,

        /// <summary>
        /// Envelope_FuncDate
        /// </summary>
        [EnumMember]
        Envelope_FuncDate = 29,

        /// <summary>
        /// Envelope_FuncTime
        /// </summary>
        [EnumMember]
        Envelope_FuncTime = 30,

        /// <summary>
        /// Envelope_GroupCtrlNum
        /// </summary>
        [EnumMember]
        Envelope_GroupCtrlNum = 31,

        /// <summary>
        /// Envelope_TransmissionCtrlNum
        /// </summary>
        [EnumMember]
        Envelope_TransmissionCtrlNum = 32,

        /// <summary>
        /// Envelope_TransmissionDate
        /// </summary>
        [EnumMember]
        Envelope_TransmissionDate = 33,

        /// <summary>
        /// Envelope_TransmissionTime
        /// </summary>
        [EnumMember]
        Envelope_TransmissionTime = 34,

        /// <summary>
        /// Envelope_ReceiverIDQual
        /// </summary>
        [EnumMember]
        Envelope_ReceiverIDQual = 35,

        /// <summary>
        /// Envelope_ReceiverID
        /// </summary>
        [EnumMember]
        Envelope_ReceiverID = 36,

        /// <summary>
        /// Envelope_SenderIDQual
        /// </summary>
        [EnumMember]
        Envelope_SenderIDQual = 37,

        /// <summary>
        /// Envelope_SenderID
        /// </summary>
        [EnumMember]
        Envelope_SenderID = 38,

        /// <summary>
        /// Envelope_TestIndicator
        /// </summary>
        [EnumMember]
        Envelope_TestIndicator = 39,

        /// <summary>
        /// Envelope_TrailerTxnCtrlNum
        /// </summary>
        [EnumMember]
        Envelope_TrailerTxnCtrlNum = 40,

        /// <summary>
        /// Envelope_TrailerGroupCtrlNum
        /// </summary>
        [EnumMember]
        Envelope_TrailerGroupCtrlNum = 41,

        /// <summary>
        /// Envelope_TxnCtrlNum
        /// </summary>
        [EnumMember]
        Envelope_TxnCtrlNum = 42,

        /// <summary>
        /// Envelope_VersionID
        /// </summary>
        [EnumMember]
        Envelope_VersionID = 43,

        /// <summary>
        /// Envelope_AuthInfoQual
        /// </summary>
        [EnumMember]
        Envelope_AuthInfoQual = 117,

        /// <summary>
        /// Envelope_AuthInfo
        /// </summary>
        [EnumMember]
        Envelope_AuthInfo = 118,

        /// <summary>
        /// Envelope_SecurityInfoQual
        /// </summary>
        [EnumMember]
        Envelope_SecurityInfoQual = 119,

        /// <summary>
        /// Envelope_SecurityInfo
        /// </summary>
        [EnumMember]
        Envelope_SecurityInfo = 120,

        /// <summary>
        /// Envelope_ControlStandardsID
        /// </summary>
        [EnumMember]
        Envelope_ControlStandardsID = 121,

        /// <summary>
        /// Envelope_ControlVersion
        /// </summary>
        [EnumMember]
        Envelope_ControlVersion = 122,

        /// <summary>
        /// Envelope_AgencyCode
        /// </summary>
        [EnumMember]
        Envelope_AgencyCode = 123,

        /// <summary>
        /// Envelope_TxnIDCode
        /// </summary>
        [EnumMember]
        Envelope_TxnIDCode = 124,

        /// <summary>
        /// Envelope_NumSegments
        /// </summary>
        [EnumMember]
        Envelope_NumSegments = 125,

        /// <summary>
        /// Envelope_NumTransactions
        /// </summary>
        [EnumMember]
        Envelope_NumTransactions = 126,

        /// <summary>
        /// Envelope_NumGroups
        /// </summary>
        [EnumMember]
        Envelope_NumGroups = 127,

        /// <summary>
        /// Envelope_TrailerTransmissionCtrlNum
        /// </summary>
        [EnumMember]
        Envelope_TrailerTransmissionCtrlNum = 128,

        /// <summary>
        /// Envelope_FauxAckRequested
        /// </summary>
        [EnumMember]
        Envelope_FauxAckRequested = 150,

        /// <summary>
        /// General_AltDocID
        /// </summary>
        [EnumMember]
        General_AltDocID = 44,

        /// <summary>
        /// General_DisplayDocID
        /// </summary>
        [EnumMember]
        General_DisplayDocID = 45,

        /// <summary>
        /// General_DocID
        /// </summary>
        [EnumMember]
        General_DocID = 46,

        /// <summary>
        /// General_ImportType
        /// </summary>
        [EnumMember]
        General_ImportType = 47,

        /// <summary>
        /// General_InvoiceDate
        /// </summary>
        [EnumMember]
        General_InvoiceDate = 48,

        /// <summary>
        /// General_InvoiceNum
        /// </summary>
        [EnumMember]
        General_InvoiceNum = 49,

        /// <summary>
        /// General_Note
        /// </summary>
        [EnumMember]
        General_Note = 50,

        /// <summary>
        /// General_PODate
        /// </summary>
        [EnumMember]
        General_PODate = 51,

        /// <summary>
        /// General_PODueDate
        /// </summary>
        [EnumMember]
        General_PODueDate = 52,

        /// <summary>
        /// General_PONum
        /// </summary>
        [EnumMember]
        General_PONum = 53,

        /// <summary>
        /// General_RefNum
        /// </summary>
        [EnumMember]
        General_RefNum = 54,

        /// <summary>
        /// General_ShippingDate
        /// </summary>
        [EnumMember]
        General_ShippingDate = 55,

        /// <summary>
        /// General_ShippingCost
        /// </summary>
        [EnumMember]
        General_ShippingCost = 56,

        /// <summary>
        /// General_StoreID
        /// </summary>
        [EnumMember]
        General_StoreID = 57,

        /// <summary>
        /// General_TaxAmount
        /// </summary>
        [EnumMember]
        General_TaxAmount = 58,

        /// <summary>
        /// General_TxnPurpose
        /// </summary>
        [EnumMember]
        General_TxnPurpose = 59,

        /// <summary>
        /// General_TxnTypeCode
        /// </summary>
        [EnumMember]
        General_TxnTypeCode = 60,

        /// <summary>
        /// General_TxnTypeDisplay
        /// </summary>
        [EnumMember]
        General_TxnTypeDisplay = 61,

        /// <summary>
        /// General_NumItems
        /// </summary>
        [EnumMember]
        General_NumItems = 62,

        /// <summary>
        /// General_CreationDate
        /// </summary>
        [EnumMember]
        General_CreationDate = 63,

        /// <summary>
        /// General_CreationDefaults
        /// </summary>
        [EnumMember]
        General_CreationDefaults = 64,

        /// <summary>
        /// General_ImportDefaults
        /// </summary>
        [EnumMember]
        General_ImportDefaults = 65,

        /// <summary>
        /// General_TurnaroundDefaults
        /// </summary>
        [EnumMember]
        General_TurnaroundDefaults = 66,

        /// <summary>
        /// General_ContactSalesRep.
        /// </summary>
        [EnumMember]
        General_ContactSalesRep = 67,

        /// <summary>
        /// General_DiscountTotal.
        /// </summary>
        [EnumMember]
        General_DiscountTotal = 68,

        /// <summary>
        /// General_DiscountBasis.
        /// </summary>
        [EnumMember]
        General_DiscountBasis = 69,

        /// <summary>
        /// General_TotalTax.
        /// </summary>
        [EnumMember]
        General_TotalTax = 70,

        /// <summary>
        /// General_TotalAfterDiscount.
        /// </summary>
        [EnumMember]
        General_TotalAfterDiscount = 71,

        /// <summary>
        /// General_Total
        /// </summary>
        [EnumMember]
        General_Total = 72,

        /// <summary>
        /// General_ShipVia
        /// </summary>
        [EnumMember]
        General_ShipVia = 73,

        /// <summary>
        /// General_TradeDiscount
        /// </summary>
        [EnumMember]
        General_TradeDiscount = 74,

        /// <summary>
        /// General_LoopDefaults
        /// </summary>
        [EnumMember]
        General_LoopDefaults = 111,

        /// <summary>
        /// General_EdfSuffix
        /// </summary>
        [EnumMember]
        General_EdfSuffix = 144,

        /// <summary>
        /// Item_AssignedIDNum
        /// </summary>
        [EnumMember]
        Item_AssignedIDNum = 75,

        /// <summary>
        /// Item_Description
        /// </summary>
        [EnumMember]
        Item_Description = 76,

        /// <summary>
        /// Item_HubIDNum
        /// </summary>
        [EnumMember]
        Item_HubIDNum = 77,

        /// <summary>
        /// Item_IDNum
        /// </summary>
        [EnumMember]
        Item_IDNum = 78,

        /// <summary>
        /// Item_PriceCodeBasis
        /// </summary>
        [EnumMember]
        Item_PriceCodeBasis = 79,

        /// <summary>
        /// Item_Quantity
        /// </summary>
        [EnumMember]
        Item_Quantity = 80,

        /// <summary>
        /// Item_UnitOfMeasure
        /// </summary>
        [EnumMember]
        Item_UnitOfMeasure = 81,

        /// <summary>
        /// Item_UnitPrice
        /// </summary>
        [EnumMember]
        Item_UnitPrice = 82,

        /// <summary>
        /// Item_UPCID
        /// </summary>
        [EnumMember]
        Item_UPCID = 83,

        /// <summary>
        /// Terms_BasisDateCode
        /// </summary>
        [EnumMember]
        Terms_BasisDateCode = 84,

        /// <summary>
        /// Terms_CreditCardNum
        /// </summary>
        [EnumMember]
        Terms_CreditCardNum = 85,

        /// <summary>
        /// Terms_DayOfMonth
        /// </summary>
        [EnumMember]
        Terms_DayOfMonth = 86,

        /// <summary>
        /// Terms_DaysDue
        /// </summary>
        [EnumMember]
        Terms_DaysDue = 87,

        /// <summary>
        /// Terms_DeferredAmount
        /// </summary>
        [EnumMember]
        Terms_DeferredAmount = 88,

        /// <summary>
        /// Terms_DeferredDueDate
        /// </summary>
        [EnumMember]
        Terms_DeferredDueDate = 89,

        /// <summary>
        /// Terms_Description
        /// </summary>
        [EnumMember]
        Terms_Description = 90,

        /// <summary>
        /// Terms_DiscountPercent
        /// </summary>
        [EnumMember]
        Terms_DiscountPercent = 91,

        /// <summary>
        /// Terms_DiscountAmount
        /// </summary>
        [EnumMember]
        Terms_DiscountAmount = 92,

        /// <summary>
        /// Terms_DiscountDaysDue
        /// </summary>
        [EnumMember]
        Terms_DiscountDaysDue = 93,

        /// <summary>
        /// Terms_DiscountDueDate
        /// </summary>
        [EnumMember]
        Terms_DiscountDueDate = 94,

        /// <summary>
        /// Terms_DueDate
        /// </summary>
        [EnumMember]
        Terms_DueDate = 95,

        /// <summary>
        /// Terms_Percent
        /// </summary>
        [EnumMember]
        Terms_Percent = 96,

        /// <summary>
        /// Terms_Type
        /// </summary>
        [EnumMember]
        Terms_Type = 97,

        /// <summary>
        /// Shipping_GenerateContainerCode
        /// </summary>
        [EnumMember]
        Shipping_GenerateContainerCode = 98,

        /// <summary>
        /// FuncCtrlNum_GroupFormat
        /// </summary>
        [EnumMember]
        FuncCtrlNum_GroupFormat = 99,

        /// <summary>
        /// FuncCtrlNum_TransmissionFormat
        /// </summary>
        [EnumMember]
        FuncCtrlNum_TransmissionFormat = 100,

        /// <summary>
        /// FuncCtrlNum_TransactionFormat
        /// </summary>
        [EnumMember]
        FuncCtrlNum_TransactionFormat = 101,

        /// <summary>
        /// FuncCtrlNum_ControlMode
        /// </summary>
        [EnumMember]
        FuncCtrlNum_ControlMode = 133,

        /// <summary>
        /// Labeling_ItemLoop
        /// </summary>
        [EnumMember]
        Labeling_ItemLoop = 102,

        /// <summary>
        /// Labeling_NestedUCCLoop
        /// </summary>
        [EnumMember]
        Labeling_NestedUCCLoop = 103,

        /// <summary>
        /// Labeling_OrderLoop
        /// </summary>
        [EnumMember]
        Labeling_OrderLoop = 104,

        /// <summary>
        /// Labeling_PackLoop
        /// </summary>
        [EnumMember]
        Labeling_PackLoop = 105,

        /// <summary>
        /// Labeling_TareLoop
        /// </summary>
        [EnumMember]
        Labeling_TareLoop = 106,

        /// <summary>
        /// Turnaround_ItemLoop
        /// </summary>
        [EnumMember]
        Turnaround_ItemLoop = 107,

        /// <summary>
        /// Turnaround_MainLoop
        /// </summary>
        [EnumMember]
        Turnaround_MainLoop = 108,

        /// <summary>
        /// Turnaround_OrderLoop
        /// </summary>
        [EnumMember]
        Turnaround_OrderLoop = 109,

        /// <summary>
        /// Turnaround_PackLoop
        /// </summary>
        [EnumMember]
        Turnaround_PackLoop = 110,

        /// <summary>
        /// HL_Child_Code
        /// </summary>
        [EnumMember]
        HL_Child_Code = 114,

        /// <summary>
        /// Misc_1
        /// </summary>
        [EnumMember]
        Misc_1 = 112,

        /// <summary>
        /// Misc_2
        /// </summary>
        [EnumMember]
        Misc_2 = 113,

        /// <summary>
        /// Misc_3
        /// </summary>
        [EnumMember]
        Misc_3 = 116,

        /// <summary>
        /// Misc_4
        /// </summary>
        [EnumMember]
        Misc_4 = 115,

        /// <summary>
        /// Counter 1
        /// </summary>
        [EnumMember]
        Counter1 = 134,

        /// <summary>
        /// Counter 2
        /// </summary>
        [EnumMember]
        Counter2 = 135,

        /// <summary>
        /// Counter 3
        /// </summary>
        [EnumMember]
        Counter3 = 136,

        /// <summary>
        /// Counter 4
        /// </summary>
        [EnumMember]
        Counter4 = 137,

        /// <summary>
        /// Counter 5
        /// </summary>
        [EnumMember]
        Counter5 = 138,

        /// <summary>
        /// Counter 6
        /// </summary>
        [EnumMember]
        Counter6 = 139,

        /// <summary>
        /// Counter 7
        /// </summary>
        [EnumMember]
        Counter7 = 140,

        /// <summary>
        /// Counter 8
        /// </summary>
        [EnumMember]
        Counter8 = 141,

        /// <summary>
        /// Counter 9
        /// </summary>
        [EnumMember]
        Counter9 = 142,

        /// <summary>
        /// Counter 10
        /// </summary>
        [EnumMember]
        Counter10 = 143,

        /// <summary>
        /// Used Envelope_Message_Type (GS08, GS01) for test/production logic
        /// </summary>
        [EnumMember]
        Envelope_Message_Type = 146,

        /// <summary>
        /// Used Envelope_Message_Version_Number (GS08, GS03)  for test/production logic
        /// </summary>
        [EnumMember]
        Envelope_Message_Version_Number = 147,

        /// <summary>
        /// Used Envelope_Message_Revision_Number (GS08, GS03, GS07)  for test/production logic
        /// </summary>
        [EnumMember]
        Envelope_Message_Revision_Number = 148,

        /// <summary>
        /// Used for test/production logic. Substitute for the old hard-coded constants.
        /// </summary>
        Envelope_Document_Standard = 149,

        /// <summary>
        /// Envelope_AppReceiverCodeQualifier
        /// </summary>
        Envelope_AppReceiverCodeQualifier = 152,

        /// <summary>
        /// Envelope_AppSenderCodeQualifier
        /// </summary>
        [EnumMember]
        Envelope_AppSenderCodeQualifier = 153,

        /// <summary>
        /// General_Currency_Code
        /// </summary>
        [EnumMember]
        General_Currency_Code = 154,

        /// <summary>
        /// Acknowledgment_Interchange_Control_Num
        /// </summary>
        [EnumMember]
        Acknowledgment_Interchange_Control_Num = 155,

        /// <summary>
        /// Acknowledgment_Interchange_Sender_ID
        /// </summary>
        [EnumMember]
        Acknowledgment_Interchange_Sender_ID = 156,

        /// <summary>
        /// Acknowledgment_Interchange_Sender_ID_Qual
        /// </summary>
        [EnumMember]
        Acknowledgment_Interchange_Sender_ID_Qual = 157,

        /// <summary>
        /// Acknowledgment_Interchange_Receiver_ID
        /// </summary>
        [EnumMember]
        Acknowledgment_Interchange_Receiver_ID = 158,

        /// <summary>
        /// Acknowledgment_Interchange_Receiver_ID_Qual
        /// </summary>
        [EnumMember]
        Acknowledgment_Interchange_Receiver_ID_Qual = 159,

        /// <summary>
        /// Acknowledgment_Interchange_Status
        /// </summary>
        [EnumMember]
        Acknowledgment_Interchange_Status = 160,

        /// <summary>
        /// Acknowledgment_Interchange_Error_Code
        /// </summary>
        [EnumMember]
        Acknowledgment_Interchange_Error_Code = 161,

        /// <summary>
        /// Acknowledgment_Group_Sender_ID
        /// </summary>
        [EnumMember]
        Acknowledgment_Group_Sender_ID = 162,

        /// <summary>
        /// Acknowledgment_Group_Sender_ID_Qual
        /// </summary>
        [EnumMember]
        Acknowledgment_Group_Sender_ID_Qual = 163,

        /// <summary>
        /// Acknowledgment_Group_Receiver_ID
        /// </summary>
        [EnumMember]
        Acknowledgment_Group_Receiver_ID = 164,

        /// <summary>
        /// Acknowledgment_Group_Receiver_ID_Qual
        /// </summary>
        [EnumMember]
        Acknowledgment_Group_Receiver_ID_Qual = 165,

        /// <summary>
        /// Acknowledgment_Txn_Version_Num
        /// </summary>
        [EnumMember]
        Acknowledgment_Txn_Version_Num = 166,

        /// <summary>
        /// Acknowledgment_Txn_Release_Num
        /// </summary>
        [EnumMember]
        Acknowledgment_Txn_Release_Num = 167,

        /// <summary>
        /// Acknowledgment_Controlling_Agency
        /// </summary>
        [EnumMember]
        Acknowledgment_Controlling_Agency = 168,

        /// <summary>
        /// Acknowledgment_Segment_ID
        /// </summary>
        [EnumMember]
        Acknowledgment_Segment_ID = 169,

        /// <summary>
        /// Acknowledgment_Segment_Index
        /// </summary>
        [EnumMember]
        Acknowledgment_Segment_Index = 170,

        /// <summary>
        /// Acknowledgment_Segment_Error_Code
        /// </summary>
        [EnumMember]
        Acknowledgment_Segment_Error_Code = 171,

        /// <summary>
        /// Acknowledgment_Element_Index
        /// </summary>
        [EnumMember]
        Acknowledgment_Element_Index = 172,

        /// <summary>
        /// Acknowledgment_Element_Reference
        /// </summary>
        [EnumMember]
        Acknowledgment_Element_Reference = 173,

        /// <summary>
        /// Acknowledgment_Element_Error_Code
        /// </summary>
        [EnumMember]
        Acknowledgment_Element_Error_Code = 174,

        /// <summary>
        /// Envelope_Txn_Controlling_Agency
        /// </summary>
        [EnumMember]
        Envelope_Txn_Controlling_Agency = 175,

        /// <summary>
        /// Envelope_Header_Document
        /// </summary>
        [EnumMember]
        Envelope_Header_Document = 176,

        /// <summary>
        /// Envelope_Vat_Trailer_Document
        /// </summary>
        [EnumMember]
        Envelope_Vat_Trailer_Document = 177,

        /// <summary>
        /// Envelope_Trailer_Document
        /// </summary>
        [EnumMember]
        Envelope_Trailer_Document = 178,

        /// <summary>
        /// Max
        /// </summary>
        [EnumMember]
        Max = 178,
    }
}
