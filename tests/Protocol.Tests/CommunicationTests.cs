/*
 * Tests CommunicationBase over real loopback TCP pairs: one end sends messages, and the other runs
 * ReceiveMsg, which hands each decoded message to ProtocolReceived events. Connect builds each
 * pair, and Receive starts the reading side on its own thread. The cases cover back-to-back order,
 * a message that arrives after its peer has closed, a length prefix below four, and sending on a
 * connection whose peer has gone.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SYRIVO.CSBase;
using SYRIVO.Network;
using SYRIVO.Network.ProBase;
using SYRIVO.Network.Protocols;
using Xunit;

public class CommunicationTests
{
    static (TcpClient client, TcpClient server) Connect()
    {
        // Port 0 lets the operating system choose a free port. The listener is stopped after its
        // single accept because each test needs only one connection.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new TcpClient();
        client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
        var server = listener.AcceptTcpClient();
        listener.Stop();
        // A 5-second receive timeout on both ends makes a stalled read throw instead of hanging
        // the test run.
        server.ReceiveTimeout = client.ReceiveTimeout = 5000;
        return (client, server);
    }

    static Thread Receive(TcpClient server, ProtocolReceived received)
    {
        // A background thread cannot keep the test process alive if ReceiveMsg never returns.
        var reader = new Thread(new CommunicationBase(server, received).ReceiveMsg) { IsBackground = true };
        reader.Start();
        return reader;
    }

    [Fact]
    public void MessagesSentBackToBackArriveInOrder()
    {
        var (client, server) = Connect();
        var received = new ProtocolReceived();
        // Handlers run on the reader thread, so a BlockingCollection lets the test thread wait for
        // them with a timeout.
        var got = new BlockingCollection<ProtocolBase>();
        received.OnC2M_LoginReceived += (remote, message) => got.Add(message);
        received.OnLoginDataReceived += (remote, message) => got.Add(message);
        var reader = Receive(server, received);

        var sender = new CommunicationBase(client, new ProtocolReceived());
        sender.Send(new C2M_Login { Account = "alice" });
        sender.Send(new LoginData { Aid = 5 });
        Assert.True(got.TryTake(out var first, 5000));
        Assert.True(got.TryTake(out var second, 5000));
        Assert.Equal("alice", Assert.IsType<C2M_Login>(first).Account);
        Assert.Equal(5, Assert.IsType<LoginData>(second).Aid);

        // Closing the client ends the server's read loop, and Join checks that ReceiveMsg actually
        // returns.
        client.Close();
        Assert.True(reader.Join(5000));

        // A message whose peer has already closed is still handed on.
        (client, server) = Connect();
        new CommunicationBase(client, new ProtocolReceived()).Send(new C2M_Login { Account = "bob" });
        client.Close();
        // Poll waits up to 5,000,000 microseconds (5 s) until both the message and the close have
        // reached the server, so the reader starts with both already buffered.
        Assert.True(server.Client.Poll(5000000, SelectMode.SelectRead));
        Assert.True(Receive(server, received).Join(5000));
        // No timeout is needed here because Join has already returned, so the handler must already
        // have run.
        Assert.True(got.TryTake(out var last));
        Assert.Equal("bob", Assert.IsType<C2M_Login>(last).Account);
    }

    [Fact]
    public void ALengthPrefixBelowFourEndsReceiveAndClosesTheConnection()
    {
        var (client, server) = Connect();
        var reader = Receive(server, new ProtocolReceived());
        // Writes only a 4-byte length prefix of 2, with no body after it; ReceiveMsg is expected
        // to return and close the server side.
        client.GetStream().Write(BitConverter.GetBytes(2), 0, 4);
        Assert.True(reader.Join(5000));
        // A read that returns 0 bytes means the server closed its end.
        Assert.Equal(0, client.GetStream().Read(new byte[1], 0, 1));
    }

    [Fact]
    public void SendAfterThePeerClosedRaisesDisConnectOnceAndSendsNothing()
    {
        var (client, server) = Connect();
        var sender = new CommunicationBase(client, new ProtocolReceived());
        int disconnects = 0;
        sender.m_DisConnectEvent += () => disconnects++;
        // Shutting down the server's send side makes the client read end-of-stream, and Poll waits
        // until that has arrived.
        server.Client.Shutdown(SocketShutdown.Send);
        Assert.True(client.Client.Poll(5000000, SelectMode.SelectRead));

        sender.Send(new Ping());
        sender.Send(new Ping());
        // Two sends raise the event only once.
        Assert.Equal(1, disconnects);
        client.Close();
        // Zero bytes at the server means neither Send wrote anything before the close.
        Assert.Equal(0, server.Client.Receive(new byte[1]));

        // Once ReceiveMsg has closed the lost connection, Send still tells of it.
        (client, server) = Connect();
        var receiver = new CommunicationBase(server, new ProtocolReceived());
        receiver.m_DisConnectEvent += () => disconnects++;
        client.Close();
        // ReceiveMsg runs on the test thread and returns once it sees the client's close.
        receiver.ReceiveMsg();
        receiver.Send(new Ping());
        Assert.Equal(2, disconnects);
    }
}
