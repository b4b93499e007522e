namespace BrateVex.Pub.Common.DataObjects.dsoPartnerCounters
{
    /// <summary>The next document number (counter value) of a partner or plug-in document control.</summary>
    public class dsoPartnerCountersData : DataSetObject
    {
        public DataTableObject<droPartnerCounters> PartnerCounters { get; set; } = new();
    }

    public class droPartnerCounters : DataRowObject
    {
        public string CounterValue { get => Get<string>(); set => Set(value); }
    }
}
