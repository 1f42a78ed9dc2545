/*
 * Runs one TCP connection that carries length-prefixed frames. Outgoing messages are packed, given
 * a 4-byte length prefix and written to the stream. ReceiveMsg reads the stream, splits it into
 * frames by that prefix and hands each payload, with a TcpSocket wrapping the socket, to the
 * ProtocolReceived handler. Ping detects a dead peer. When the send path finds the peer dead,
 * DisConnect sets the shared m_bDisConnect flag once and raises m_DisConnectEvent. After that,
 * Send drops messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using SYRIVO.Network;
using SYRIVO.Network.ProBase;
using SocketLibs;

namespace SYRIVO.CSBase
{
    public class CommunicationBase
    {
        public readonly ProtocolReceived m_protocolReceived;
        public TcpClient m_client;
        public bool m_bDisConnect = false;

        /// <summary>
        /// Sets 30-second send and receive timeouts; the 65535 receive buffer size also fixes the
        /// chunk size ReceiveMsg reads at a time.
        /// </summary>
        public CommunicationBase(TcpClient client, ProtocolReceived protocolReceived)
        {
            m_client = client;
            m_client.ReceiveTimeout = 30000;
            m_client.SendTimeout = 30000;
            m_client.ReceiveBufferSize = 65535;
            m_protocolReceived = protocolReceived;
        }

        public event Action m_DisConnectEvent;


        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="message">写入buffer</param>
        public virtual void Send(ProtocolBase message)
        {
            // Once DisConnect has run, messages are dropped without any error or log.
            if (m_bDisConnect) return;
            SendProtocol(message);
        }

        /// <summary>
        /// Overridable hook whose text prefixes the log line written when ReceiveMsg fails.
        /// </summary>
        protected virtual string GetSomeMsg()
        {
            return String.Empty;
        }

        /// <summary>
        /// 说明该连接已断开
        /// </summary>
        bool m_IsPreDispose = false;

        /// <summary>
        /// Returns true when the connection is dead, not when it is alive. Poll with a
        /// 10-microsecond wait reports readable either when data is waiting or when the peer has
        /// closed. A Peek that returns 0 bytes identifies the closed case without consuming any
        /// data.
        /// </summary>
        public bool Ping()
        {
            bool isDead = !m_client.Connected;
            try
            {
                if (m_client.Connected && m_client.Client.Poll(10, SelectMode.SelectRead))
                {
                    isDead = m_client.Client.Receive(new byte[1], SocketFlags.Peek) == 0;
                }
            }
            catch (SocketException e)
            {
                Console.Write(e);
                isDead = true;
            }

            return isDead;
        }

        /// <summary>
        /// 发送协议
        /// </summary>
        /// <param name="values">协议对象</param>
        protected virtual void SendProtocol(ProtocolBase values)
        {
            try
            {
                // A dead peer triggers DisConnect and this message is dropped.
                if (Ping())
                {
                    DisConnect();
                    return;
                }

                byte[] message;

                try
                {
                    // A Pack failure is logged and only this message is skipped; the connection
                    // stays open.
                    message = values.Pack();
                }
                catch (Exception e)
                {
                    ProtocolBase.Log(e);
                    return;
                }

                byte[] sendBytesValue = GetSendByteArray(message);

                var stream = m_client.GetStream();
                stream.Write(sendBytesValue, 0, sendBytesValue.Length);
                stream.Flush();
            }
            catch (Exception exception)
            {
                ProtocolBase.Log(exception);
            }
        }


        /// <summary>
        /// Frames a payload as its length, as an Int32 in machine byte order, followed by the
        /// payload. The length excludes the prefix itself, so a 10-byte payload becomes 14 bytes
        /// whose first four encode 10.
        /// </summary>
        private byte[] GetSendByteArray(byte[] aData)
        {
            List<byte> data = new List<byte>();
            data.AddRange(BitConverter.GetBytes(aData.Length));
            data.AddRange(aData);
            return data.ToArray();
        }


        /// <summary>
        /// 无限接收消息
        /// </summary>
        public virtual void ReceiveMsg()
        {
            byte[] bytes = new byte[m_client.ReceiveBufferSize];
            int count = 0;
            List<byte> netCacheBytes = new List<byte>();
            int nFrameLength = -1;
            var readStream = m_client.GetStream();
            var remote = new TcpSocket(m_client.Client);

            try
            {
                // Loops while the peer is alive. After the peer dies, it keeps looping while the
                // buffer still holds enough for the next step (4 bytes for a header, or the whole
                // pending frame), so frames already received are still delivered.
                while (!Ping() || readStream.CanRead && netCacheBytes.Count >= (nFrameLength < 0 ? 4 : nFrameLength))
                {
                    if (readStream.CanRead)
                    {
                        if (readStream.DataAvailable)
                        {
                            // Reads only when data is waiting, so the loop polls with a 1 ms sleep
                            // rather than blocking on Read.
                            count = readStream.Read(bytes, 0, m_client.ReceiveBufferSize);
                            netCacheBytes.AddRange(bytes.Take(count));
                        }

                        if (nFrameLength < 0)
                        {
                            if (netCacheBytes.Count >= 4)
                            {
                                // The header holds the payload length; a value below 4 is treated
                                // as corrupt and ends the loop.
                                nFrameLength = BitConverter.ToInt32(netCacheBytes.GetRange(0, 4).ToArray(), 0);
                                netCacheBytes.RemoveRange(0, 4);
                                if (nFrameLength < 4)
                                {
                                    ProtocolBase.Log("nFrameLength : " + nFrameLength);
                                    break;
                                }
                            }
                        }
                        else if (nFrameLength >= 4)
                        {
                            if (nFrameLength <= netCacheBytes.Count)
                            {
                                // Delivers exactly one frame, then resets to reading a header, so
                                // further frames already buffered are handled on later iterations.
                                m_protocolReceived.OnProtocolReceived(remote, netCacheBytes.GetRange(0, nFrameLength).ToArray());
                                netCacheBytes.RemoveRange(0, nFrameLength);
                                nFrameLength = -1;
                            }
                        }
                        else
                        {
                            ProtocolBase.Log("nFrameLength : " + nFrameLength);
                            break;
                        }
                    }

                    Thread.Sleep(1);
                }
            }
            catch (Exception exception)
            {
                ProtocolBase.Log(GetSomeMsg() + " " + exception);
            }
            finally
            {
                // However the loop ends, the stream and client are closed. DisConnect is not
                // called here, so m_DisConnectEvent is not raised by the receive side.
                readStream.Close();
                readStream.Dispose();
                m_client.Close();
            }
        }

        /// <summary>
        /// 断开连接
        /// </summary>
        public virtual void DisConnect()
        {
            // This guard lets the event fire at most once per instance.
            if (m_IsPreDispose)
            {
                return;
            }

            m_IsPreDispose = true;
            m_bDisConnect = true;
            if (m_DisConnectEvent != null)
            {
                m_DisConnectEvent();
            }
        }
    }
}
