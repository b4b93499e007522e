namespace BrateVex.Pub.Common.DataObjects.dsoLabelTemplates
{
    /// <summary>The label templates of the companies, saved into the labeling utility's template folder.</summary>
    public class dsoLabelTemplates : DataSetObject
    {
        public DataTableObject<droLabelTemplates> LabelTemplates { get; set; } = new();
    }

    public class droLabelTemplates : DataRowObject
    {
        public int BspCompanyID { get => Get<int>(); set => Set(value); }
        public string TemplateName { get => Get<string>(); set => Set(value); }
        public string TemplateData { get => Get<string>(); set => Set(value); }
    }
}
