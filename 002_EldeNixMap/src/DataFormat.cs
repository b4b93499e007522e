namespace EldeNix.Map
{
	/// <summary>
	/// Token data formats, as numbered by the map file's Token@DataType.
	/// </summary>
	public enum DataFormat
	{
		income,
		cost,
		date,
		checkSum,
		originalAmount,
		isoCurrency,
		exchangeRate,
		percentage
	}
}
