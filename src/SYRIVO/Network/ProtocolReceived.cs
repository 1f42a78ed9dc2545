/*
 * Decodes one received packet and raises the event for its message type. OnProtocolReceived splits
 * off the four-byte ID, looks up the class in ProtocolID, rebuilds the object with
 * ProtocolBase.UnPack and then raises the matching event with the socket it came from. The IDs
 * tested here repeat the keys of the ProtocolID table, so a new message class needs an entry in
 * both places and an event here. Packets that cannot be decoded are dropped without notice.
 */
using SYRIVO.Network.ProBase;
using SocketLibs;
using System;
using System.Linq;

namespace SYRIVO.Network
{
    public class ProtocolReceived
    {
		/// <summary>
		/// One event per message class; a handler gets the socket the message came from and the
		/// already typed object. With no handler attached, a message is decoded and then discarded.
		/// </summary>
		public event Action<TcpSocket, SYRIVO.Network.Protocols.DisConnect> OnDisConnectReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.B2M_ClientDisConnect> OnB2M_ClientDisConnectReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.MaxConnect> OnMaxConnectReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.Ping> OnPingReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.LogProtocol> OnLogProtocolReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.Reset> OnResetReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.C2M_Login> OnC2M_LoginReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.M2C_Login> OnM2C_LoginReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.B2M_Login> OnB2M_LoginReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.C2B_Login> OnC2B_LoginReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.B2M_ClientLogin> OnB2M_ClientLoginReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.B2C_ClientLogin> OnB2C_ClientLoginReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.M2B_ClientLogin> OnM2B_ClientLoginReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.M2B_LoginSuccess> OnM2B_LoginSuccessReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.M2B_DisconnectClient> OnM2B_DisconnectClientReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.B2C_DisconnectClient> OnB2C_DisconnectClientReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.LoginData> OnLoginDataReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.GetRankData> OnGetRankDataReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.ReportScore> OnReportScoreReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.DB_ACCOUNT_DATA> OnDB_ACCOUNT_DATAReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.DB_POINT_DATA> OnDB_POINT_DATAReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.C2B_ReConnect> OnC2B_ReConnectReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.LoadGameData> OnLoadGameDataReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.DB_STAGE_DATA> OnDB_STAGE_DATAReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.LandData> OnLandDataReceived;
		public event Action<TcpSocket, SYRIVO.Network.Protocols.CharacterData> OnCharacterDataReceived;
		/// <summary>
		/// Message is one whole packet as Pack builds it: four ID bytes, then UTF-8 JSON. Virtual,
		/// so a subclass can take over dispatch. Handlers run synchronously on the calling thread,
		/// and the first matching branch returns.
		/// </summary>
		public virtual void OnProtocolReceived(TcpSocket Remote, byte[] Message)
        {
            // Message needs at least four bytes; with fewer, ToUInt32 throws ArgumentException,
            // which is not caught here. The ID is read in machine byte order, the same order
            // GetHashID wrote it in.
            uint protocolID = BitConverter.ToUInt32(Message.Take(4).ToArray(), 0);
            // Only the JSON body goes on to UnPack.
            Message = Message.Skip(4).ToArray();
            Type t = ProtocolID.GetType(protocolID);
            var protocol = ProtocolBase.UnPack(Message, t);
            // An unknown ID yields a null Type and a malformed body an exception inside UnPack;
            // both arrive here as null and end the call without disconnecting the sender.
            if (protocol == null)
                return;
			// Each literal must equal the ProtocolID key for the same class; since UnPack built
			// the object from that key's Type, the as cast in the branch yields the object, not
			// null.
			if(protocolID == 1136040190)
			{
				OnDisConnectReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.DisConnect);
				return;
			}
			if(protocolID == 1466249799)
			{
				OnB2M_ClientDisConnectReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.B2M_ClientDisConnect);
				return;
			}
			if(protocolID == 3442152178)
			{
				OnMaxConnectReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.MaxConnect);
				return;
			}
			if(protocolID == 3092780496)
			{
				OnPingReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.Ping);
				return;
			}
			if(protocolID == 3116121857)
			{
				OnLogProtocolReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.LogProtocol);
				return;
			}
			if(protocolID == 3251878462)
			{
				OnResetReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.Reset);
				return;
			}
			if(protocolID == 427715655)
			{
				OnC2M_LoginReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.C2M_Login);
				return;
			}
			if(protocolID == 2589619964)
			{
				OnM2C_LoginReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.M2C_Login);
				return;
			}
			if(protocolID == 2185878968)
			{
				OnB2M_LoginReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.B2M_Login);
				return;
			}
			if(protocolID == 691130947)
			{
				OnC2B_LoginReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.C2B_Login);
				return;
			}
			if(protocolID == 1072946412)
			{
				OnB2M_ClientLoginReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.B2M_ClientLogin);
				return;
			}
			if(protocolID == 1053599168)
			{
				OnB2C_ClientLoginReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.B2C_ClientLogin);
				return;
			}
			if(protocolID == 1604612282)
			{
				OnM2B_ClientLoginReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.M2B_ClientLogin);
				return;
			}
			if(protocolID == 1341404025)
			{
				OnM2B_LoginSuccessReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.M2B_LoginSuccess);
				return;
			}
			if(protocolID == 2070659153)
			{
				OnM2B_DisconnectClientReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.M2B_DisconnectClient);
				return;
			}
			if(protocolID == 834552583)
			{
				OnB2C_DisconnectClientReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.B2C_DisconnectClient);
				return;
			}
			if(protocolID == 3072256861)
			{
				OnLoginDataReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.LoginData);
				return;
			}
			if(protocolID == 356076232)
			{
				OnGetRankDataReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.GetRankData);
				return;
			}
			if(protocolID == 3659136727)
			{
				OnReportScoreReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.ReportScore);
				return;
			}
			if(protocolID == 1682406262)
			{
				OnDB_ACCOUNT_DATAReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.DB_ACCOUNT_DATA);
				return;
			}
			if(protocolID == 2484553721)
			{
				OnDB_POINT_DATAReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.DB_POINT_DATA);
				return;
			}
			if(protocolID == 574149501)
			{
				OnC2B_ReConnectReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.C2B_ReConnect);
				return;
			}
			if(protocolID == 790681965)
			{
				OnLoadGameDataReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.LoadGameData);
				return;
			}
			if(protocolID == 1855949827)
			{
				OnDB_STAGE_DATAReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.DB_STAGE_DATA);
				return;
			}
			if(protocolID == 2067513527)
			{
				OnLandDataReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.LandData);
				return;
			}
			if(protocolID == 3763741239)
			{
				OnCharacterDataReceived?.Invoke(Remote, protocol as SYRIVO.Network.Protocols.CharacterData);
				return;
			}
			// Reached only when the ID has a Type in ProtocolID and decoded, yet no branch above
			// matches. With the tables as shown, all 26 keys have a branch, so this runs only
			// after a class is added to ProtocolID without a branch here.
			Remote.Disconnect();
        }
		
    }

}
