/*
 * Hosts a .NET Remoting server from a console: it loads channel and service settings from a config
 * file, reports each registered channel, serves until Enter is pressed, then unregisters the
 * channels and exits.
 */
using System;

using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;

using System.Runtime.Remoting.Lifetime;


namespace RemotingExample.ConsoleServer
{
    class Starter
    {
        [MTAThread]
        static void Main(string[] args)
        {
            Console.WriteLine(".NET Version: " + Environment.Version);

            //Load remoting service configuration from file
            RemotingConfiguration.Configure("ConsoleServer.exe.config");
            // These are the channels that the Configure call just registered from the file.
            IChannel[] channels = ChannelServices.RegisteredChannels;
            foreach (IChannel channel in channels)
                Console.WriteLine(string.Format(DateTime.Now + " :Remoting chanel {0} initialized", channel.ChannelName));

            Console.WriteLine(DateTime.Now + " :Server started!");

            Console.WriteLine("Press \"Enter\" for exit");
            // Blocking here keeps the process alive so that the channels can keep serving remote
            // calls.
            Console.ReadLine();
            Console.WriteLine("Server stopping...");  
            // The list is read again at shutdown, and the null check guards the unregister loop.
            channels = ChannelServices.RegisteredChannels;
            if(channels != null)
            {
                foreach (IChannel channel in channels)
                    ChannelServices.UnregisterChannel(channel);
            }
            // Ends the whole process with exit code 0 once the channels are released.
            Environment.Exit(0);
        }
    }
}
