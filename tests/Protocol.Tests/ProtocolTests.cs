/*
 * Checks packing and dispatch of the protocol messages, the logging of bad input, Clone, the
 * binary decoding helpers, and game-data keys. A packed message starts with its 4-byte packet ID,
 * and ProtocolReceived.OnProtocolReceived maps that ID to a message class and raises the matching
 * On<Name>Received event. One test redirects the console, so test parallelism is switched off for
 * the assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using SocketLibs;
using SYRIVO.Network;
using SYRIVO.Network.ProBase;
using SYRIVO.Network.Protocols;
using Xunit;

// ProtocolBase.Log writes to the console, which one test redirects.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ProtocolTests
{
    /// <summary>
    /// The method is generic so that reflection can close it over each message class, giving a
    /// handler of the Action&lt;TcpSocket, T&gt; type that each event expects.
    /// </summary>
    static Action<TcpSocket, T> Into<T>(List<object> got)
    {
        return (remote, message) => got.Add(message);
    }

    [Fact]
    public void EveryMessageClassRoundTripsToItsOwnEvent()
    {
        var received = new ProtocolReceived();
        var got = new List<object>();
        // Every type in the Ping namespace is treated as a message class that needs an event and
        // an ID.
        var types = typeof(ProtocolID).Assembly.GetTypes().Where(t => t.Namespace == typeof(Ping).Namespace).ToList();
        var into = typeof(ProtocolTests).GetMethod(nameof(Into), BindingFlags.NonPublic | BindingFlags.Static);
        foreach (var t in types)
        {
            var handler = (Delegate)into.MakeGenericMethod(t).Invoke(null, new object[] { got });
            // The event name is built from the class name. A class without a matching event makes
            // GetEvent return null, so the test fails here.
            typeof(ProtocolReceived).GetEvent("On" + t.Name + "Received").AddEventHandler(received, handler);
        }
        foreach (var t in types)
        {
            // g_PacketID is read from each class's direct base type, and ProtocolID must map it
            // back to that same class.
            Assert.Equal(t, ProtocolID.GetType((uint)t.BaseType.GetField("g_PacketID").GetValue(null)));
            got.Clear();
            // The remote socket is null because the handlers here ignore it.
            received.OnProtocolReceived(null, ((ProtocolBase)Activator.CreateInstance(t)).Pack());
            Assert.IsType(t, Assert.Single(got));
        }

        got.Clear();
        // The non-ASCII nicknames check that text survives the round trip unchanged.
        var rank = new GetRankData { Aid = 7, RankData = new[] { new LoginData { Aid = 1, GamePoint = 50, NickName = "李雷" }, new LoginData { Aid = 2, NickName = "Zoë" } } };
        var packed = rank.Pack();
        // The first four bytes must be the packet ID in BitConverter's byte order.
        Assert.Equal(BitConverter.GetBytes(GetRankData.g_PacketID), packed.Take(4));
        received.OnProtocolReceived(null, packed);
        received.OnProtocolReceived(null, MaxConnect.g_PackData);
        var back = Assert.IsType<GetRankData>(got[0]);
        Assert.Equal(7, back.Aid);
        Assert.Equal(new long[] { 1, 2 }, back.RankData.Select(r => r.Aid));
        Assert.Equal(50, back.RankData[0].GamePoint);
        Assert.Equal(new[] { "李雷", "Zoë" }, back.RankData.Select(r => r.NickName));
        Assert.IsType<MaxConnect>(got[1]);
    }

    [Fact]
    public void UnknownIdsAndUndecodableBodiesAreDroppedAndLogged()
    {
        var received = new ProtocolReceived();
        var got = new List<object>();
        received.OnC2M_LoginReceived += (remote, message) => got.Add(message);
        // Skip(4) drops the ID, leaving a valid body that is then sent under a different ID.
        var body = new C2M_Login { Account = "alice" }.Pack().Skip(4);
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try
        {
            // 12345 is an ID that this test treats as unregistered, so no event may fire.
            received.OnProtocolReceived(null, BitConverter.GetBytes(12345u).Concat(body).ToArray());
            // A known ID followed by malformed JSON must be logged, and the log must name
            // JsonReaderException.
            received.OnProtocolReceived(null, BitConverter.GetBytes(C2M_Login.g_PacketID).Concat(Encoding.UTF8.GetBytes("{not json")).ToArray());
        }
        finally
        {
            // The console is restored in finally so a failure cannot leave later output
            // redirected.
            Console.SetOut(console);
        }
        Assert.Empty(got);
        Assert.Contains("JsonReaderException", log.ToString());
    }

    [Fact]
    public void CloneCopiesFieldsAndSharesNestedMessages()
    {
        var original = new M2B_ClientLogin { lKey = 4 };
        var copy = original.Clone();
        Assert.NotSame(original, copy);
        Assert.IsType<M2B_ClientLogin>(copy);
        Assert.Equal(4, copy.lKey);
        // Clone is shallow: the nested LoginData object is shared with the copy.
        Assert.Same(original.LoginData, copy.LoginData);
    }

    static byte[] Serialize(object value)
    {
#pragma warning disable SYSLIB0011
        var stream = new MemoryStream();
        new BinaryFormatter().Serialize(stream, value);
        return stream.ToArray();
#pragma warning restore SYSLIB0011
    }

    [Fact]
    public void BinaryValuesDecodeOnlyThroughTheAllowList()
    {
        var strings = ProtocolBase.ChangeDeSerializeType(Serialize(new[] { "a", "b" }).ToList(), typeof(string[]));
        Assert.Equal(new[] { "a", "b" }, strings);
        // List<int> is rejected with SerializationException, while the string[] above decodes.
        Assert.Throws<SerializationException>(() => ProtocolBase.DeSerializeData<List<int>>(Serialize(new List<int> { 1 })));
        // ChangeArrayType turns a ProtocolBase[] into a typed LoginData[] that keeps its elements.
        var rows = ProtocolBase.ChangeArrayType(new ProtocolBase[] { new LoginData { Aid = 3 } }, typeof(LoginData));
        Assert.Equal(3, Assert.IsType<LoginData[]>(rows)[0].Aid);
    }

    [Fact]
    public void GameDataRowsKeepTheirKeysAndResetStoresItsTypeAsAByte()
    {
        var rows = new IGameDataCol<uint>[] { new DB_STAGE_DATA { Xid = 1 }, new LandData { LandID = 2 }, new CharacterData { Xid = 3 } };
        // Each row is packed, its 4-byte ID is stripped, and it is unpacked by its runtime type.
        var back = rows.Select(r => (IGameDataCol<uint>)ProtocolBase.UnPack(((ProtocolBase)r).Pack().Skip(4).ToArray(), r.GetType()));
        Assert.Equal(new uint[] { 1, 2, 3 }, back.Select(r => r.Key));
        // cType is a byte, so 300 wraps to 300 - 256 = 44, and reading the type back gives 44.
        var reset = new Reset { GetOrSetResetType = (DEFINE.SERVER_VALUE_TYPE)300 };
        Assert.Equal(44, reset.cType);
        Assert.Equal((DEFINE.SERVER_VALUE_TYPE)44, reset.GetOrSetResetType);
    }
}
