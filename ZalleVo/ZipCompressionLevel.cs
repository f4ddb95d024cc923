namespace ZalleVo
{
	/// <summary>
	/// ZipCompressionLevel enumerator specifies how well the source file will be compressed. 
	/// </summary>
	public enum ZipCompressionLevel : int
	{
		/// <summary>
		/// This method of compression yeilds the fastest excution and puts the least amount of CPU stress as compression is done.
		/// </summary>
		Low = 3,
		/// <summary>
		/// This method of compression yeilds the average excution and compremise of CPU stress an compression.
		/// </summary>
		Medium = 5,
		/// <summary>
		/// This method of compression yeilds the slowest compression with the greatest amount of CPU stress and compression.
		/// </summary>
		High = 6
	}
}
