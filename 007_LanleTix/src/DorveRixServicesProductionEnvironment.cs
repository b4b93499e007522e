namespace LanleTix
{
    /// <summary>The production region of the cloud services (setting Foundry_Env: US or EMEA).</summary>
    public enum DorveRixServicesProductionEnvironment
    {
        US,
        EMEA
    }
}
