namespace Sage.LinkedSourceCodeFiles
{
	/// <summary>
	/// None = 0 is the default; the rest number 1 to 4 by order, so reordering renumbers them.
	/// </summary>
	internal enum CryptoAlgorithm 
	{
		/// <summary>
		/// None; no symmetric algorithm
		/// </summary>
		None = 0,
		/// <summary>
		/// System.Security.Cryptography.DES
		/// </summary>
		DES,
		/// <summary>
		/// System.Security.Cryptography.RC2
		/// </summary>
		RC2,
		/// <summary>
		/// System.Security.Cryptography.Rijndael
		/// </summary>
		Rijndael,
		/// <summary>
		/// System.Security.Cryptography.TripleDES
		/// </summary>
		TripleDES		
	}
}
