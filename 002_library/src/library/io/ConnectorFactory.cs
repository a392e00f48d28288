/*
 * Hands out one lazily made shared factory whose connectors are always HTTP connectors for the
 * url.
 */
namespace library.io
{
	/* makes the connector for a server url */
	public class ConnectorFactory
	{
		private static ConnectorFactory instance;

		public static ConnectorFactory getInstance()
		{
			if (instance == null)
			{
				instance = new ConnectorFactory();
			}
			return instance;
		}

		public IConnector createConnector(string url)
		{
			return new HttpConnector(url);
		}
	}
}
