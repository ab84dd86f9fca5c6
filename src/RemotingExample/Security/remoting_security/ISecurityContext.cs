/*
 * A disposable security context exposing its session ID, last activity time and per-session item
 * table.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Security.Principal;
using System.Collections;

namespace RemotingExample.Security
{
	public interface ISecurityContext:IDisposable
	{
		DateTime LastActivity{get;}
		string SessionID{get;}
		Hashtable Items{get;}
	}

}
