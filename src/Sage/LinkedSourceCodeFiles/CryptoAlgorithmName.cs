/*
 * Supplies the string name for each cipher choice from the Type.Name of its
 * System.Security.Cryptography class, so DES gives "DES" and Rijndael gives "Rijndael".
 */
using System;
using System.Security.Cryptography;

namespace Sage.LinkedSourceCodeFiles
{
	internal static class CryptoAlgorithmName 
	{
        /// <summary>
        /// No algorithm type exists for None, so it returns String.Empty.
        /// </summary>
        public static string None       { get { return System.String.Empty; } }
        public static string DES        { get { return typeof(System.Security.Cryptography.DES).Name; } }
        public static string RC2        { get { return typeof(System.Security.Cryptography.RC2).Name; } }
        public static string Rijndael   { get { return typeof(System.Security.Cryptography.Rijndael).Name; } }
        public static string TripleDES  { get { return typeof(System.Security.Cryptography.TripleDES).Name; } }

    }
}
