/*
 * Checks two connector rules that need no server: how FtpPath.GetFullPath normalises a path, and
 * how the security and connection type converters map between names and values.
 */
using System;
using System.Linq;
using PriraTor.Connectors.Ftp.Library;
using PriraTor.Connectors.Ftp.Types;
using Xunit;

namespace PriraTor.Connectors.Ftp.Tests
{
	public class RuleTests
	{
		[Theory]
		[InlineData(@"in\2024", "/in/2024")]
		[InlineData("in//2024///x", "/in/2024/x")]
		[InlineData("", "/")]
		public void FtpPath_NormalisesDelimitersAndEmptyParts(string path, string expected)
		{
			Assert.Equal(expected, FtpPath.GetFullPath(path));
		}

		[Theory]
		[InlineData("/in/../x")]
		[InlineData("~/in")]
		[InlineData("/in/.")]
		public void FtpPath_RefusesNavigationSymbols(string path)
		{
			// Assert.Throws requires exactly the type Exception, so a subclass such as
			// ArgumentException thrown for '..', '~' or '.' would fail the test.
			Assert.Throws<Exception>(() => FtpPath.GetFullPath(path));
		}

		[Fact]
		public void TypeNames_RoundTripAndUnknownNamesThrow()
		{
			// Each name is turned into its value and back again, so the two tables must agree, and
			// the names must come out in the order GetNames lists them.
			Assert.Equal(new[] { "None", "Explicit SSL/TLS", "Implicit SSL/TLS" }, SecurityTypesConverter.GetNames().Select(SecurityTypesConverter.FromName).Select(SecurityTypesConverter.ToName));
			Assert.Equal(new[] { "Active", "Passive" }, ConnectionTypesConverter.GetNames().Select(ConnectionTypesConverter.FromName).Select(ConnectionTypesConverter.ToName));
			Assert.Throws<Exception>(() => SecurityTypesConverter.FromName("SSH"));
			// Lower-case 'passive' must throw, so name lookup is case-sensitive.
			Assert.Throws<Exception>(() => ConnectionTypesConverter.FromName("passive"));
		}
	}
}
