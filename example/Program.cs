// Does a caller's part: one side of a loopback connection sends a C2M_Login made from the
// arguments, the other receives it through ProtocolReceived and prints it.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SYRIVO.CSBase;
using SYRIVO.Network;
using SYRIVO.Network.Protocols;

if (args.Length < 3)
{
    Console.WriteLine("usage: dotnet run --project example -- ACCOUNT PASSWORD NICKNAME");
    return 2;
}

var listener = new TcpListener(IPAddress.Loopback, 0);
listener.Start();
var client = new TcpClient();
client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
var accepted = listener.AcceptTcpClient();
listener.Stop();

var printed = new ManualResetEventSlim();
var received = new ProtocolReceived();
received.OnC2M_LoginReceived += (remote, login) =>
{
    Console.WriteLine($"C2M_Login received: Account={login.Account} PassWord={login.PassWord} NickName={login.NickName}");
    printed.Set();
};
new Thread(new CommunicationBase(accepted, received).ReceiveMsg) { IsBackground = true }.Start();

new CommunicationBase(client, new ProtocolReceived()).Send(new C2M_Login { Account = args[0], PassWord = args[1], NickName = args[2] });
bool ok = printed.Wait(5000);
client.Close();
return ok ? 0 : 1;
