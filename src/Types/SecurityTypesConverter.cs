/*
 * Converts between SecurityTypes values and the names used in the Security Type list setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PriraTor.Connectors.Ftp.Types
{
	internal static class SecurityTypesConverter
	{
		public const string None = "None";
		public const string ExplicitSslTls = "Explicit SSL/TLS";
		public const string ImplicitSslTls = "Implicit SSL/TLS";

		/// <summary>
		/// Names must match exactly, case included. Anything else, null too, throws.
		/// </summary>
		internal static SecurityTypes FromName ( string value )
		{
			switch ( value )
			{
				case None:
					return SecurityTypes.NoSecurity;
				case ExplicitSslTls:
					return SecurityTypes.ExplicitSSLTLS;
				case ImplicitSslTls:
					return SecurityTypes.ImplicitSSLTLS;
				default:
					throw new Exception ( "Invalid security type name - " + value );
			};
		}

		/// <summary>
		/// Unlike FromName, this never throws: every value other than the two SSL/TLS ones maps to
		/// None.
		/// </summary>
		internal static string ToName ( SecurityTypes value )
		{
			switch ( value )
			{
				case SecurityTypes.ExplicitSSLTLS:
					return ExplicitSslTls;
				case SecurityTypes.ImplicitSSLTLS:
					return ImplicitSslTls;
				default:
					return None;
			};
		}

		/// <summary>
		/// Because ToName folds unmapped values into None, None appears once for each such enum
		/// member. The sequence is built lazily, when it is enumerated.
		/// </summary>
		internal static IEnumerable<string> GetNames ( )
		{
			return Enum.GetValues ( typeof ( SecurityTypes ) )
				.Cast<SecurityTypes> ( )
				.Select ( ToName );
		}
	}
}
