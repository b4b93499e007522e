/*
 * Holds scheduler data in three tables of typed rows; each property reads and writes its value
 * through the base row class's Get and Set helpers. Trading partners and their transactions share
 * TradingPartnerID, so a partner's transactions are the rows whose TradingPartnerID matches its
 * own.
 */
namespace BrateVex.Pub.Common.DataObjects.dsoScheduler
{
    /// <summary>The scheduled events with their settings, and the trading partners with their transactions.</summary>
    public class dsoScheduler : DataSetObject
    {
        public DataTableObject<droScheduledEvents> ScheduledEvents { get; set; } = new();
        public DataTableObject<droTradingPartners> TradingPartners { get; set; } = new();
        public DataTableObject<droTradingPartnerTransactions> TradingPartnerTransactions { get; set; } = new();
    }

    public class droScheduledEvents : DataRowObject
    {
        public int EventId { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// Nullable, unlike EventId, so a scheduled event row may carry no scheduled or pending
        /// event id.
        /// </summary>
        public int? ScheduledOrPendingEventID { get => Get<int?>(); set => Set(value); }
        public string EventSettings { get => Get<string>(); set => Set(value); }
    }

    public class droTradingPartners : DataRowObject
    {
        public int TradingPartnerID { get => Get<int>(); set => Set(value); }
        /// <summary>
        /// Nullable, so a trading partner row may have no company.
        /// </summary>
        public int? BspCompanyID { get => Get<int?>(); set => Set(value); }
    }

    public class droTradingPartnerTransactions : DataRowObject
    {
        public int TradingPartnerID { get => Get<int>(); set => Set(value); }
        public int? IntegrationFormatID { get => Get<int?>(); set => Set(value); }
        /// <summary>
        /// A nullable bool has three states here: true, false, or unset.
        /// </summary>
        public bool? ToExport { get => Get<bool?>(); set => Set(value); }
    }
}
