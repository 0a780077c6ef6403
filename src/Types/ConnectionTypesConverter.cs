/*
 * Maps ConnectionTypes values to the names shown in the Connection Type list and back, and lists
 * every name for the setting's choices.
 */
using System;
using System.Linq;

namespace PriraTor.Connectors.Ftp.Types
{
	internal static class ConnectionTypesConverter
	{
		private const string Active = "Active";
		private const string Passive = "Passive";

		/// <summary>
		/// Matching is exact and case-sensitive. Null or any other name throws, and
		/// CreateAndConnectSession catches that.
		/// </summary>
		internal static ConnectionTypes FromName ( string value )
		{
			switch ( value )
			{
				case Active:
					return ConnectionTypes.Active;
				case Passive:
					return ConnectionTypes.Passive;
				default:
					throw new System.Exception ( $@"Invalid connection type name '{value}'" );
			};
		}

		internal static string ToName ( ConnectionTypes value )
		{
			switch ( value )
			{
				case ConnectionTypes.Active:
					return Active;
				case ConnectionTypes.Passive:
					return Passive;
				default:
					throw new System.Exception ( string.Format ( "Invalid connection type '{0}'", value ) );
			};
		}

		/// <summary>
		/// ToName throws for values it does not map, so an enum member without a case there makes
		/// GetNames throw.
		/// </summary>
		internal static string[] GetNames ( )
		{
			return Enum.GetValues ( typeof ( ConnectionTypes ) )
						.Cast<ConnectionTypes> ( )
						.Select ( ToName )
						.ToArray ( );
		}
	}
}
