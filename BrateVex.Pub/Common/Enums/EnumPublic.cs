namespace BrateVex.Pub.Common.EnumPublic
{
	// EnumPublic is imported as a namespace by some files (using BrateVex.Pub.Common.EnumPublic;) and
	// written as EnumPublic.X by others; the consuming projects add
	// "global using EnumPublic = BrateVex.Pub.Common.EnumPublic;" so both forms name these enums.

	/// <summary>State of an asynchronous event. The local service (Success/Warning/Error) and the
	/// cloud path (Completed/CompletedWithWarnings/Failed) name the same three outcomes.</summary>
	public enum AsyncStatus
	{
		Completed = 0,
		Success = Completed,
		CompletedWithWarnings = 1,
		Warning = CompletedWithWarnings,
		Failed = 2,
		Error = Failed,
	}

	/// <summary>Which copy of an asynchronous response is meant.</summary>
	public enum AsyncEvents_Mode
	{
		Processing = 0,
		Exception = 1,
	}

	/// <summary>The part of the system an exception comes from.</summary>
	public enum ErrorModule
	{
		Framework = 0,
		SDK = 1,
		SDK_Authentication = 2,
		IntegrationService = 3,
		WcfIntegrationServices = 4,
		WebInterface = 5,
	}

	public enum MessageType
	{
		Normal = 0,
		Information = 1,
		Status = 2,
		Success = 3,
		Warning = 4,
		Error = 5,
	}

	public enum ImportProcessingMode
	{
		All = 0,
		cloudscheduler = 1,
		Async = 2,
		BatchProcessingLocal = 3,
		AdapterOnlyPostProcess = 4,
		FrameworkOnly = 5,
	}

	public enum TxnEvent
	{
		NoEvent = 0,
		GetTransactionList,
		GetSessionInfo,
		GetExportCompanies,
		ExportStatusUpdate,
		EndEventReceived,
		RetrieveCompanyInfo,
		GetFrameworkEdiPartners,
		GetExportPartnerNextDocumentControl,
		Send,
		ExportToFulfill,
		ImportFile,
		ExportFile,
		ShipExport,
		ShipImport,
		LockEvent, // Sdk.BuildLockEventArgs: lock or unlock an interface's event
		UnlockEvent,
	}

	public enum TxnFrameworkEvent
	{
		InvokeTxnList = 0,
		ValidateOutboundTransaction = 1,
	}

	public enum FrameworkImportPhase
	{
		GetData = 0,
		ImportEligibleTransactions,
		ValidateInboundTransactionInterfaceRequest,
		ImportInterfaceOrganizeToIntegration,
		Finalize,
		CleanUp,
		Rollback,
	}

	public enum SchedulerEvent
	{
		ClearLocks = 0,
		FinalizeEvent = 1,
	}

	public enum SysActivityEvent
	{
		GetSysActDetails = 0,
	}

	/// <summary>Format type codes. TxnEventArgs.FormatType is an int that also takes the literals 0 and 1.</summary>
	public static class FormatTypes
	{
		public const int Default = 0;
	}

	public static class FormatType
	{
		public const int Database = 1;
	}
}
