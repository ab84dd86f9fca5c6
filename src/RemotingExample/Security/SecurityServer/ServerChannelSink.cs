using System;
using System.Xml;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Channels;
using System.IO;
using System.Xml.Serialization;
using System.Security;
using System.Security.Principal;
using System.Threading;

namespace RemotingExample.Security
{
	/// <summary>
	/// Server side of the authentication. A request carries either a session id, or a login and
	/// password on the first call. Any other request is refused with SecurityException before it
	/// reaches the next sink.
	/// </summary>
	public class ServerChannelSink : BaseChannelObjectWithProperties, IServerChannelSink
	{
		IServerChannelSink	_nextSink=null;

		public ServerChannelSink(IServerChannelSink nextSink)
		{
			_nextSink=nextSink;
		}

		public ServerChannelSink(IChannelReceiver channel,IServerChannelSink nextSink)
		{
			_nextSink=nextSink;
		}


		public ServerProcessing  ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, Stream requestStream, out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
		{
			// intialize out parameters
			responseHeaders = null;
			responseStream = null;
			responseMsg=null;

			// chek if the clinet has sent a server context Id. if this is not
			// the first call by the client the call will contain a session ID
			// normally we would use the sessi9n if to retirieve the authentication token
			// in this implementation we do not support session time out so why bother...
			string sid = (string)requestHeaders[ChannelSinkHeaders.SID_HEADER];
			ServerSecurityContext context=null;

			if (sid == null)
			{
				// this is the first call by the client
				string login = (string)requestHeaders[ChannelSinkHeaders.USER_NAME_HEADER];
				string password = (string)requestHeaders[ChannelSinkHeaders.PASSWORD_HEADER];
				AuthenticationStates authState = AuthenticationStates.NotAuthenticated;

				// decide based on the username and the password
				// if this if the first call by this user
				if (login != null && password != null)
				{
					// dtermine the user role
					string roles;
					// roles comes back as the user's roles attribute. The client splits it on
					// commas.
					authState = Authenticate(login, password, out roles);
					if (authState == AuthenticationStates.Authenticated)
					{
						// if he is an authenticated user then associate
						// a context with him so that we can search based on the ID
						// on the next call
						context = new ServerSecurityContext(login,roles);
						context.SetAuthState(AuthenticationStates.Authenticated);
						// The context is stored under its new session id so that later calls
						// carrying that id find it. The id goes back to the client in the response
						// headers.
						SecurityContextContainer.GetInstance()[context.SessionID] = context;
					}
					else
						// the client is not authenticated
						throw new SecurityException("Authentication failed");
				}
				else
					// the client sent neither a session id nor a login and password
					throw new SecurityException("Authentication failed");
			}
			else
			{
				// The call contains the session id
				// Hence retirive the security context from the container
				context = (ServerSecurityContext)SecurityContextContainer.GetInstance()[sid];
				// An id that was never issued, or that has since been removed from the container,
				// is refused the same way as a bad password.
				if (context==null)
					// throw an exception if the SID
					// did not map to a session
					throw new SecurityException("Authentication failed");

				// set the global current context static property to the the current
				// context so that during the call remote object can retireve the
				// current security context  
				ServerSecurityContext.Current=context;
			}

			// the principal associated with the client may change because of
			// the login call we made we hold on to the current thread principal
			// and reinstate it after the call completes.
			IPrincipal princ = Thread.CurrentPrincipal;

			// During the call the remote object sees the session's principal on its thread. The
			// previous principal is restored after the next sink returns.
			if (ServerSecurityContext.Current != null)
				Thread.CurrentPrincipal=ServerSecurityContext.Current.Principal;

			// next push the next sink onto the sinkstack and call processmessage
			// on the next channel sink 
			sinkStack.Push(this, null);
			// The push before and the pop after the synchronous call keep the sink stack balanced.
			ServerProcessing srvState=_nextSink.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream, out responseMsg, out responseHeaders, out responseStream);
			sinkStack.Pop(this);

			// reinstate the principal
			Thread.CurrentPrincipal=princ;

			// build the repsonse headers
			// get the result of the login call
			AuthenticationStates authResult = AuthenticationStates.NotAuthenticated;
			if (ServerSecurityContext.Current != null)
				authResult = context.AuthState;

			// The next sink may return no headers, so a set is created before the auth state is
			// added.
			if (responseHeaders == null)
				responseHeaders = new TransportHeaders();
			// Only an authenticated context sends back the session id and roles. The client takes
			// them from these headers to finish its sign-in.
			if (authResult == AuthenticationStates.Authenticated)
			{
				responseHeaders[ChannelSinkHeaders.AUTH_STATE_HEADER] = AuthenticationStates.Authenticated;
				responseHeaders[ChannelSinkHeaders.SID_HEADER] = ServerSecurityContext.Current.SessionID;
				responseHeaders[ChannelSinkHeaders.ROLES_HEADER] = ServerSecurityContext.Current.Roles;
			}
			else
				responseHeaders[ChannelSinkHeaders.AUTH_STATE_HEADER] = authResult;

			// reset the current thread context so that the next thread that processes
			// this gets a new context
			ServerSecurityContext.Current=null;

			// Only synchronous completion is accepted. Any other state from the next sink becomes
			// an exception, raised after the headers are built.
			if (srvState!=ServerProcessing.Complete)
				throw new Exception("SecurityServerChannelSink: ProcessRequest: Did not get ServerProcessing.Complete from next message sink");

			return ServerProcessing.Complete;
		}

		/// <summary>
		/// Looks the user up by name in passwords.xml, read from the working directory on every
		/// login. The first user element with a matching name attribute decides.
		/// </summary>
		static AuthenticationStates  Authenticate(string username, string password, out string roles)
		{
			roles="";
			// load the password file from passwords.xml in the same
			// directory as the prime sink server.
			XmlDocument secDoc=new XmlDocument();
			// No resolver, so DTDs and external entities named in the file are not fetched.
			secDoc.XmlResolver=null;
			secDoc.Load("passwords.xml");

			// find the user username in the xml doc
			XmlNode userNode = null;
			foreach (XmlNode node in secDoc.DocumentElement.SelectNodes("user"))
			{
				XmlAttribute nameAttr = node.Attributes["name"];
				if (nameAttr != null && nameAttr.Value == username)
				{
					userNode = node;
					break;
				}
			}
			if (userNode==null) return AuthenticationStates.NotAuthenticated;

			// check the password
			string pass=userNode.Attributes["password"].Value;
			// Exact, case-sensitive comparison.
			if (pass!=password) return AuthenticationStates.NotAuthenticated;

			// retirve the roles for this user
			roles = userNode.Attributes["roles"].Value;
			return AuthenticationStates.Authenticated;
		}

		#region IServerChannelSink Members

		public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, Stream stream)
		{
			sinkStack.AsyncProcessResponse(msg, headers, stream);
		}

		public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers)
		{
			return null;
		}

		#endregion

		#region IChannelSinkBase Members
		public IServerChannelSink NextChannelSink
		{
			get {return _nextSink;}
		}
		#endregion
	}
}
