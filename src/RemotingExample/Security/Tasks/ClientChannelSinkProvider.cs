/*
 * Creates a ClientChannelSink for each client channel and places it in front of the sink that the
 * next provider builds.
 */
using System.Runtime.Remoting.Channels;
using System.Collections;


namespace RemotingExample.Security
{
	public class ClientChannelSinkProvider : IClientChannelSinkProvider
	{
        private IClientChannelSinkProvider _next = null;

		public ClientChannelSinkProvider() {}

		/// <summary>
		/// Configuration properties and provider data are accepted but ignored.
		/// </summary>
		public ClientChannelSinkProvider(IDictionary properties, ICollection providerData) {}

		#region IClientChannelSinkProvider Members

        public IClientChannelSink CreateSink(IChannelSender channel, string url, 
			object remoteChannelData) 
		{
			IClientChannelSink next = null;

			if(_next != null)
			{
				next = _next.CreateSink(channel, url, remoteChannelData);
				// If the next provider declines to create a sink, this provider returns null too,
				// so no chain is built.
				if(next == null)
					return null;
			}

            return new ClientChannelSink(url, next);
		}

        public IClientChannelSinkProvider Next
		{
			get { return _next; }
			set { _next = value; }
		}

		#endregion
	}
}
