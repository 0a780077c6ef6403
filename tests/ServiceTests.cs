using System.IO;
using System.Linq;
using System.Threading;
using PriraTor.Connectors.Sdk.Host;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Authorisation;
using Xunit;

namespace PriraTor.Connectors.Ftp.Tests
{
	public class ServiceTests
	{
		readonly ConsoleContext _context = new ConsoleContext();
		readonly ConnectorActions _actions = new ConnectorActions();
		readonly Service.Connector _connector = new Service.Connector();

		public ServiceTests()
		{
			_connector.RegisterActions(_context, _actions);
		}

		Settings Connection(string security = "None", int port = 2121, string password = Server.Password) =>
			Server.Connection(settings => _connector.SettingDefinitions(_context, settings), security, port, Server.User, password);

		[Fact]
		public void CheckUserAuth_GoodLoginSucceeds()
		{
			Assert.Equal(StatusCodes.Success, _connector.CheckUserAuth(_context, Connection(), new ClientAuthorisation()).Status);
		}

		[Theory]
		[InlineData("127.0.0.1", 2121, "wrong", "Invalid login or password.")]
		[InlineData("127.0.0.1", 2199, Server.Password, "Connect Rejected (or failed for some other reason).")]
		[InlineData("no-such-host.invalid", 2121, Server.Password, "DNS lookup failed")]
		public void CheckUserAuth_FailureGivesTheReason(string host, int port, string password, string reason)
		{
			var settings = Connection(port: port, password: password);
			settings["Server"].Value = host;

			var result = _connector.CheckUserAuth(_context, settings, new ClientAuthorisation());

			Assert.Equal(StatusCodes.Failure, result.Status);
			Assert.Equal(reason, result.Message);
		}
	}
}
