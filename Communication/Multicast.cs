/*
 * Sends and receives ASCII text over an IPv4 UDP multicast group using two sockets: a listener
 * bound to the local address and group port, and a sender bound to an OS-chosen port and connected
 * to the group. Init must run first. It closes any earlier sockets through End, builds both
 * sockets, joins the group on the given local interface and records that interface for later
 * membership calls. Receive blocks for one datagram, while ReceiveAsync starts an asynchronous
 * read and spins until a completion callback sets NewData or clears NoError. Each public method
 * catches its own exceptions and reports failure as a false return, or swallows it in End.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace Communication
{
    public class Multicast
    {
        private Socket _listener_socket;
        private Socket _tx_socket;
        private IPEndPoint localEndPoint;
        private IPAddress mcastAddress;
        /// <summary>
        /// NewData and NoError are volatile because the completion callback may set them on another
        /// thread while ReceiveAsync reads them in its wait loop.
        /// </summary>
        private volatile bool NewData;
        private byte[] receiveBuffer = new byte[1024];
        private volatile bool NoError = true;
        /// <summary>
        /// Set only after Init succeeds; End, DropMembership and AddMembership use it to name the
        /// interface for the group option.
        /// </summary>
        private IPAddress _localIPAddr;
        /// <summary>
        /// Set true by Init and AddMembership and false by DropMembership and End; End checks it to
        /// decide whether to leave the group.
        /// </summary>
        public bool isGroupMember;

        
        public void End()
        {
            try
            {
                if (_listener_socket != null)
                {
                    // Leaves the group, if still a member, before closing; any failure is swallowed,
                    // so sockets after the failing step may stay open.
                    if (isGroupMember)
                    {
                        _listener_socket.SetSocketOption(SocketOptionLevel.IP,
                        SocketOptionName.DropMembership, new MulticastOption(mcastAddress,_localIPAddr));
                        isGroupMember = false;
                    }
                    _listener_socket.Shutdown(SocketShutdown.Both);
                    _listener_socket.Close();
                    // Nulling the field lets End run again without touching a closed socket.
                    _listener_socket = null;
                }
                if (_tx_socket != null)
                {
                    _tx_socket.Shutdown(SocketShutdown.Both);
                    _tx_socket.Close();
                    _tx_socket = null;
                }
            }catch (Exception ) 
            {

            }


        }
        /// <summary>
        /// With no listener this still clears isGroupMember and returns true; if the option call
        /// throws, the flag is left unchanged and false is returned.
        /// </summary>
        public bool DropMembership()
        {
            try
            {
                if (_listener_socket != null)
                {
                    _listener_socket.SetSocketOption(SocketOptionLevel.IP,
        SocketOptionName.DropMembership, new MulticastOption(mcastAddress, _localIPAddr));
                }
                isGroupMember = false;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            
        }
        /// <summary>
        /// With no listener this still sets isGroupMember and returns true; if the option call
        /// throws, the flag is left unchanged.
        /// </summary>
        public bool AddMembership()
        {
            try
            {
                if (_listener_socket != null)
                {
                    _listener_socket.SetSocketOption(SocketOptionLevel.IP,
                    SocketOptionName.AddMembership, new MulticastOption(mcastAddress, _localIPAddr));
                }
                isGroupMember = true;
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }
        /// <summary>
        /// Returns false and fills exception with the error text on failure; sockets made before
        /// the failure, or by an earlier call, are closed.
        /// </summary>
        public bool Init(string mcastAddressString, int mcastPort, int ttl, ref string exception, IPAddress localIPAddr)
        {

            try
            {
                End();
                NoError = true;

                _listener_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                localEndPoint = new IPEndPoint(localIPAddr, mcastPort);

                // ReuseAddress must be set before Bind to take effect; it lets other sockets on
                // this host bind the same port.
                _listener_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                _listener_socket.Bind(localEndPoint);

                // Enables the packet information that ReceiveMessageFrom and
                // ReceiveMessageFromAsync report.
                _listener_socket.SetSocketOption(
                          SocketOptionLevel.IP,
                          SocketOptionName.PacketInformation, true);

                
                // A malformed address throws FormatException here, after the listener is bound;
                // the catch then closes it through End.
                mcastAddress = IPAddress.Parse(mcastAddressString);
                

                _listener_socket.SetSocketOption(SocketOptionLevel.IP,                        
                    SocketOptionName.AddMembership, new MulticastOption(mcastAddress, localIPAddr));




                _tx_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                // Port 0 lets the OS pick the sender's local port.
                _tx_socket.Bind(new IPEndPoint(localIPAddr, 0));

                _tx_socket.SetSocketOption(SocketOptionLevel.IP,
                    SocketOptionName.AddMembership, new MulticastOption(mcastAddress, localIPAddr));

                // TTL caps router hops; for example, ttl 1 keeps datagrams on the local subnet.
                _tx_socket.SetSocketOption(SocketOptionLevel.IP,
                    SocketOptionName.MulticastTimeToLive, ttl);
                IPEndPoint ip = new IPEndPoint(mcastAddress, mcastPort);
                
                // Connecting fixes the destination, so Transmit can call Send with no address.
                _tx_socket.Connect(ip);
                // Recorded only after every earlier step succeeded.
                _localIPAddr = localIPAddr;
                
                
                isGroupMember = true;
            
                return true;
            }
            catch (Exception e)
            {
                exception = e.ToString();
                End();
                return false;
            }

        }
        /// <summary>
        /// Returns true only when Send reports at least one byte, so an empty array gives false;
        /// before Init, the null sender throws and false is returned.
        /// </summary>
        public bool Transmit(byte[] b)
        {
            try
            {
                if (_tx_socket.Send(b) > 0)
                {
                    return true;
                }
                return false;
            }catch (Exception)
            {
           return false;
            }
        }

        /// <summary>
        /// Closes only the listener, leaving the sender and isGroupMember unchanged.
        /// </summary>
        private void CloseClientSocket()
        {
            try
            {
                _listener_socket.Shutdown(SocketShutdown.Send);
                _listener_socket.Close();

                _listener_socket = null;
            }
            catch (Exception)
            {
            }
        }

       
        private void ProcessReceiveMessageFromAsync(SocketAsyncEventArgs e)
        {
            // Both conditions are required, so a zero-byte datagram is treated as an error.
            if ((e.BytesTransferred > 0) && (e.SocketError == SocketError.Success))
            {

                NewData = true;

            }
            else
            {
                NoError = false;
            }



        }

        /// <summary>
        /// Completed is raised only when the receive finishes later, on another thread.
        /// </summary>
        private void ReceiveMessageFromAsync_Completed(object sender, SocketAsyncEventArgs e)
        {
            ProcessReceiveMessageFromAsync(e);
        }




        public bool ReceiveAsync(ref string data, ref string ipAddress)
        {
            try
            {

                NoError = true;
                // A new event-args object and handler are made on every call, and each one reads
                // into the shared buffer receiveBuffer.
                using SocketAsyncEventArgs recvArgs = new SocketAsyncEventArgs();
                // ReceiveMessageFromAsync needs an IPv4 endpoint here; localEndPoint supplies one,
                // and completion replaces it with the sender.
                recvArgs.RemoteEndPoint = localEndPoint;
                recvArgs.SocketFlags = SocketFlags.None;
                recvArgs.AcceptSocket = _listener_socket;
                recvArgs.SetBuffer(receiveBuffer, 0, receiveBuffer.Length);
                recvArgs.Completed += ReceiveMessageFromAsync_Completed;

                // A false return means the receive completed synchronously and Completed will not
                // fire, so the result is processed here.
                if (!_listener_socket.ReceiveMessageFromAsync(recvArgs))
                {
                    ProcessReceiveMessageFromAsync(recvArgs);
                }

                // Spins without sleeping or timing out; it exits only when a datagram arrives or
                // the receive fails.
                do
                {
                } while (!NewData && NoError);

                if (NoError)
                {
                    // Decodes only the bytes received; RemoteEndPoint now holds the sender.
                    data = Encoding.ASCII.GetString(receiveBuffer, 0, recvArgs.BytesTransferred);
                    ipAddress = ((IPEndPoint)recvArgs.RemoteEndPoint).Address.ToString();
                    // Clearing NewData makes the next call wait for its own datagram.
                    NewData = false;

                    return true;
                }
                else
                {
                    data = "Error";
                    NewData = false;
             
               return false;
                }
              

            }
            catch (Exception e)
            {
                // Unlike Receive, an exception here leaves the sockets open.
                data = e.ToString();
                NewData = false;
                return false;
            }
        }
        
       


        public bool Receive(ref string data, ref string ipAddress)
        {
            try
            {

                // A local buffer, separate from the field receiveBuffer used by ReceiveAsync.
                Byte[] b = new Byte[1024];
                // ReceiveMessageFrom needs an endpoint of the socket's family, and it overwrites
                // remote with the sender's address.
                EndPoint remote = localEndPoint;
                SocketFlags flags = SocketFlags.None;
                IPPacketInformation properties;

                // Blocks until one datagram arrives.
                int bytes = _listener_socket.ReceiveMessageFrom(b, 0, b.Length, ref flags, ref remote, out properties);

                if (bytes > 0)
                {
                    ipAddress = ((IPEndPoint)remote).Address.ToString();
                    data = Encoding.ASCII.GetString(b, 0, bytes);
                    return true;
                }
                else
                    data = "Received 0 bytes";



                return false;
            }
            catch (Exception e)
            {
                data = e.ToString();
                // Closes both sockets, so Init must run again before any further send or receive.
                End();
                return false;
            }
        }

    }

 
}
