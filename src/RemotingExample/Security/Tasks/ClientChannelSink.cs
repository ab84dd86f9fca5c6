/*
 * Adds security headers to each outgoing remoting request and records a successful sign-in from
 * the response headers, keeping its state in the ClientSecurityContext held in the call context.
 * Until the context is authenticated it sends the login and password, and it blanks the password
 * as soon as it has been copied into the headers. After that it sends only the session ID. When a
 * response reports Authenticated for a context that is not yet signed in, the context gets that
 * state, a principal built from the roles header and the returned session ID, and is stored in the
 * shared container under that ID. ProcessMessage does all of this in one call; the async pair
 * splits it and passes the context through the sink stack.
 */
using System;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Proxies;
using System.Security.Principal;

 
namespace RemotingExample.Security
{
	public class ClientChannelSink : BaseChannelObjectWithProperties, IClientChannelSink 
	{
		private string _url = null;
		/// <summary>
		/// Next sink in the chain; both request paths call it without a null check.
		/// </summary>
		private IClientChannelSink _nextSink = null;

        public ClientChannelSink(string url, IClientChannelSink nextSink)
		{
            _url = url;
			_nextSink = nextSink;
		}

		/// <summary>
		/// Only the next sink is kept from this overload; channel, url and remote channel data are
		/// not stored.
		/// </summary>
		public ClientChannelSink(IChannelSender channel, string url, 
			object remoteChannelData, IClientChannelSink nextSink)
		{
			_nextSink = nextSink;
		}

		#region IClientChannelSink Members

		public void ProcessMessage (IMessage msg, 
			ITransportHeaders requestHeaders, 
			Stream requestStream,
			out ITransportHeaders responseHeaders, 
			out Stream responseStream) 
		{
            // Out parameters must be assigned on every path; the next sink's call overwrites
            // these.
            responseHeaders = null;
            responseStream = null;

            //Get security context from Call Context
            ClientSecurityContext context = ClientSecurityContext.Current;
            // With no context in the call context, the request goes out without any security
            // headers.
            if (context != null)
            {
                AuthenticationStates authState = context.AuthState;
                switch(authState)
                {
                    case AuthenticationStates.Authenticated :
                    {
                        //set message  headers
                        string sid = context.SessionID;
                        // An authenticated context with a missing or empty session ID stops the
                        // call here, before anything reaches the next sink.
                        if((sid == null) || (sid.Length == 0))
                            throw new System.Security.SecurityException("SessionID must be set!");
                        requestHeaders[ChannelSinkHeaders.SID_HEADER] = context.SessionID;
                        break;
                    }
                    // Covers every state other than Authenticated.
                    default:
                    {
                        //SecurityContext is initialized with Username and password
                        //It was not authenticated yet.
                        requestHeaders[ChannelSinkHeaders.USER_NAME_HEADER] = context.Login;
                        requestHeaders[ChannelSinkHeaders.PASSWORD_HEADER] = context.Password;
                        // Because the password is blanked here, a second request from a context
                        // that is still not authenticated sends an empty password.
                        context.ClearPassword();
                        break;
                    }
                }
            }

            _nextSink.ProcessMessage(msg, requestHeaders, 
				requestStream, out responseHeaders, out responseStream);

            // A missing auth-state header counts as NotAuthenticated, which returns with the
            // response untouched; Enum.Parse ignores case, so "authenticated" also matches, and an
            // unknown name throws ArgumentException.
            AuthenticationStates responseAuthState = AuthenticationStates.NotAuthenticated;
            string authStateHeader = (string)responseHeaders[ChannelSinkHeaders.AUTH_STATE_HEADER];
            if(authStateHeader != null)
                responseAuthState = (AuthenticationStates)Enum.Parse(typeof(AuthenticationStates), authStateHeader, true);
            switch(responseAuthState)
            {
                case AuthenticationStates.Authenticated :
                {
                    // Only the first Authenticated response updates the context; later ones leave
                    // it as it is.
                    if(context.AuthState != AuthenticationStates.Authenticated)
                    {
                        //Sign-in successfull.
                        //Obtain sender's principal.
                        string rolesString = responseHeaders[ChannelSinkHeaders.ROLES_HEADER].ToString();
                        // For example "Admin,User" gives the roles Admin and User; a space after a
                        // comma stays part of the next role name.
                        string [] roles = rolesString.Split(',');
                        IIdentity identity = new GenericIdentity(ClientSecurityContext.Current.Login);
                        IPrincipal principal = new GenericPrincipal(identity, roles);

                        //Update context
                        context.SetAuthState(AuthenticationStates.Authenticated);
                        context.SetPrincipal(principal);
                        context.SetSessionID(responseHeaders[ChannelSinkHeaders.SID_HEADER].ToString());

                        //Add this context to SecurityContextContainer
                        SecurityContextContainer container = SecurityContextContainer.GetInstance();
                        // Stored under the session ID the server returned, so the context can be
                        // looked up later by that key.
                        container[context.SessionID] = context;
                    }
                    break;
                }
                default:
                {
                    // The response is already in the out parameters, so there is nothing more to
                    // do.
                    return;
                }
            }
        }

        public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, 
			ITransportHeaders headers, Stream stream)
		{
			//Get security context from Call Context and set the headers as ProcessMessage does
			ClientSecurityContext context = ClientSecurityContext.Current;
			if (context != null)
			{
				// Same header choice as ProcessMessage, but an empty session ID is not checked
				// here.
				if (context.AuthState == AuthenticationStates.Authenticated)
					headers[ChannelSinkHeaders.SID_HEADER] = context.SessionID;
				else
				{
					headers[ChannelSinkHeaders.USER_NAME_HEADER] = context.Login;
					headers[ChannelSinkHeaders.PASSWORD_HEADER] = context.Password;
					context.ClearPassword();
				}
			}
			//The response may come on another thread: hand the context on to AsyncProcessResponse
			sinkStack.Push(this, context);
			// The context was pushed first, so the response reaches AsyncProcessResponse with it
			// as state even if that runs on another thread.
			_nextSink.AsyncProcessRequest(sinkStack, msg, headers, stream);
		}

		public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, 
			Object state, ITransportHeaders headers, Stream stream)
		{
			//Sign-in successfull: update the context as ProcessMessage does
			ClientSecurityContext context = (ClientSecurityContext)state;
			string authStateHeader = (string)headers[ChannelSinkHeaders.AUTH_STATE_HEADER];
			// The conditions short-circuit, so the header is parsed only when present and the
			// context is read only when the header says Authenticated.
			if ((authStateHeader != null)
				&& ((AuthenticationStates)Enum.Parse(typeof(AuthenticationStates), authStateHeader, true) == AuthenticationStates.Authenticated)
				&& (context.AuthState != AuthenticationStates.Authenticated))
			{
				string [] roles = headers[ChannelSinkHeaders.ROLES_HEADER].ToString().Split(',');
				context.SetAuthState(AuthenticationStates.Authenticated);
				context.SetPrincipal(new GenericPrincipal(new GenericIdentity(context.Login), roles));
				context.SetSessionID(headers[ChannelSinkHeaders.SID_HEADER].ToString());
				SecurityContextContainer.GetInstance()[context.SessionID] = context;
			}
			// Passes the response on up the stack whether or not the context was updated.
			sinkStack.AsyncProcessResponse(headers, stream);
		}

		public Stream GetRequestStream (IMessage msg, ITransportHeaders headers) 
		{
			// Returning null means this sink supplies no request stream of its own.
			return null;
		}

		public IClientChannelSink NextChannelSink
		{
			get { return _nextSink; }
		}

		#endregion
	}
}
