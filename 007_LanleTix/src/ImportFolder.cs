namespace LanleTix.ImportService
{
    /// <summary>The folder an import file is moved to: the import folder itself or its _Processing, _Archive or _Error folder.</summary>
    public enum ImportFolder
    {
        Import,
        Processing,
        Archive,
        Error
    }
}
