/*
 * Builds one link of the server sink chain: CreateSink asks the following provider for its sink
 * first, then wraps that sink in a ServerChannelSink, so the authentication sink runs before the
 * rest of the chain.
 */
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Channels;
using System.Xml.Serialization;
using System.Security.Principal;

namespace RemotingExample.Security
{
	public class ServerChannelSinkProvider : IServerChannelSinkProvider
	{
		IServerChannelSinkProvider _next=null;

		public IServerChannelSinkProvider Next {get {return _next;} set {_next=value;}}

		public ServerChannelSinkProvider()
		{
		}

		public ServerChannelSinkProvider(IDictionary properties, ICollection providerData)					
		{
		}

		public void GetChannelData(IChannelDataStore channelData)
		{
		}

		public IServerChannelSink CreateSink(IChannelReceiver channel)
		{
			IServerChannelSink nextSink=null;
			// With no following provider, the new sink gets a null next sink.
			if (_next!=null)
				nextSink=_next.CreateSink(channel);

			return new ServerChannelSink(nextSink);
		}
	}
}
