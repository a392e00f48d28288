using System;

namespace library.io
{
	/* one request to the server and its response */
	public interface IConnector
	{
		void setRequest(byte[] data);
		void send();
		byte[] readResponse();
		CommState status();
		Exception errorObject();
		void setMetaData(string key, string val);
	}
}
