/*
 * Carries the detail lines of integration activity as one table of typed rows, whose properties
 * read and write through the base row class's Get and Set helpers.
 */
using System;

namespace BrateVex.Pub.Common.DataObjects.dsoSystemIntActGetDetails
{
    /// <summary>The detail lines of integration activity log entries.</summary>
    public class dsoSystemIntActGetDetails : DataSetObject
    {
        public DataTableObject<droSystemActivityDetails> SystemActivityDetails { get; set; } = new();
    }

    public class droSystemActivityDetails : DataRowObject
    {
        public string TxnType { get => Get<string>(); set => Set(value); }
        public string EDIPartnerName { get => Get<string>(); set => Set(value); }
        public string AltDocID { get => Get<string>(); set => Set(value); }
        public string AccountID { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Both dates and Amount are nullable, so a detail line may lack a processing date, a log
        /// time or an amount.
        /// </summary>
        public DateTime? DateProcessed { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? LogTime { get => Get<DateTime?>(); set => Set(value); }
        public string Description { get => Get<string>(); set => Set(value); }
        public decimal? Amount { get => Get<decimal?>(); set => Set(value); }
    }
}
