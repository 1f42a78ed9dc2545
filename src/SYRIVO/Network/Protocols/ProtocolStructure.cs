/*
 * Defines the message classes carried by Pack and UnPack. Each derives from ProtocolBase<Self>, so
 * its class name and field types determine its packet ID, and its public fields and properties
 * form the JSON body. Fields holding another protocol class or an array of one, such as LoginData,
 * travel as nested JSON without their own ID.
 */
using SYRIVO.Network.ProBase;
using System;

namespace SYRIVO.Network.Protocols
{
	public class DisConnect : ProtocolBase<DisConnect>
	{
		public DisConnect() { }
	}

	public class B2M_ClientDisConnect : ProtocolBase<B2M_ClientDisConnect>
	{
		/// <summary>
		/// The ID comes from hashing "B2M_ClientDisConnect Int64", so changing lAid to int changes
		/// it while renaming lAid does not.
		/// </summary>
		public long lAid;
		public B2M_ClientDisConnect() { }
	}

	public class MaxConnect : ProtocolBase<MaxConnect>
	{
		/// <summary>
		/// Built once when MaxConnect is first used; with no fields the body is "{}", so the array
		/// is four ID bytes plus two JSON bytes, six in all, and can be reused without calling Pack
		/// again.
		/// </summary>
		public static byte[] g_PackData = new MaxConnect().Pack();

		public MaxConnect() { }
	}

	public class Ping : ProtocolBase<Ping>
	{
		public Ping() { }
	}

	public class LogProtocol : ProtocolBase<LogProtocol>
	{
		public int nLogType;
		public int nServerID;
		public long lAid;
		public long lValue1;
		public long lValue2;
		public long lValue3;
		public string pComment;
		public DateTime logTime;

		public LogProtocol() { }
	}

	public class Reset : ProtocolBase<Reset>
	{
		public byte cType;
		public long lTicks;

		/// <summary>
		/// The setter keeps only the low 8 bits of the enum value. As a public property it is also
		/// written to and read from JSON next to cType, though it never counts in the hash.
		/// </summary>
		public DEFINE.SERVER_VALUE_TYPE GetOrSetResetType { get { return (DEFINE.SERVER_VALUE_TYPE)cType; } set { cType = (byte)value; } }

		public Reset() { }
	}

	public class C2M_Login : ProtocolBase<C2M_Login>
	{
		public bool CreateAccount;
		/// <summary>
		/// These defaults make a freshly built message serialize "" rather than null;
		/// ReportScore.Key has none and starts as null.
		/// </summary>
		public string Account = string.Empty;
		public string PassWord = string.Empty;
		public string NickName = string.Empty;

		public C2M_Login() { }
	}

	public class M2C_Login : ProtocolBase<M2C_Login>
	{
		public uint Result;
		public int nPort;
		public long lKey;
		public string pIP = string.Empty;

		public M2C_Login() { }
	}

	public class B2M_Login : ProtocolBase<B2M_Login>
	{
		public uint uServerID;
		public byte cSet;
		public byte cMainServerID;

		public B2M_Login() { }
	}

	public class C2B_Login : ProtocolBase<C2B_Login>
	{
		public long lKey;

		public C2B_Login() { }
	}

	public class B2M_ClientLogin : ProtocolBase<B2M_ClientLogin>
	{
		public long lKey;
		public B2M_ClientLogin() { }
	}

	public class B2C_ClientLogin : ProtocolBase<B2C_ClientLogin>
	{
        public long lServerTicks;
		/// <summary>
		/// Sent as a nested JSON object inside this message; LoginData's own ID is not written.
		/// </summary>
		public LoginData LoginData = new LoginData();

		public B2C_ClientLogin() { }
	}

	public class M2B_ClientLogin : ProtocolBase<M2B_ClientLogin>
	{
		public long lKey;
		public LoginData LoginData = new LoginData();
		public M2B_ClientLogin() { }
	}

	public class M2B_LoginSuccess : ProtocolBase<M2B_LoginSuccess>
	{
		public M2B_LoginSuccess() { }
	}

	public class M2B_DisconnectClient : ProtocolBase<M2B_DisconnectClient>
	{
		public uint uResult;
		/// <summary>
		/// Defaults to an empty array, so a message without IDs serializes [] rather than null.
		/// </summary>
		public long[] lAIDs = new long[0];

		public M2B_DisconnectClient() { }
	}

	public class B2C_DisconnectClient : ProtocolBase<B2C_DisconnectClient>
	{
		public uint uResult;
		public B2C_DisconnectClient() { }
	}

	public class LoginData : ProtocolBase<LoginData>
	{
		public long Aid;
		public long GamePoint;
		public long LastReportTime;
		public string NickName = string.Empty;
		public LoginData() { }
	}
	
	public class GetRankData : ProtocolBase<GetRankData>
	{
		public long Aid;
		/// <summary>
		/// Sent as a JSON array of LoginData objects.
		/// </summary>
		public LoginData[] RankData = new LoginData[0];
		public GetRankData() { }
	}

	public class ReportScore : ProtocolBase<ReportScore>
	{
		public long Aid;
		public long GamePoint;
		public string Key;
		public ReportScore() { }
	}

	public class DB_ACCOUNT_DATA : ProtocolBase<DB_ACCOUNT_DATA>
	{
		public long lAID;
		public int Money;
		public int BestDistance;
		public long LastADCoinTime;
		public int TargetRewardIndex;
		public long GamePoint;
		public bool RemoveAd;
		public long LastDailyGiftTime;
		public int KeyNum;
		public DB_ACCOUNT_DATA() { }
	}

	public class DB_POINT_DATA : ProtocolBase<DB_POINT_DATA>
	{
		public long lAID;
		public int nPoint;
		public int nFreePoint;
		public int nCostPoint;
		public int nCostFreePoint;
		public int nTotalPoint;
		public int nTotalFreePoint;

		public DB_POINT_DATA() { }
		
	}

	public class C2B_ReConnect : ProtocolBase<C2B_ReConnect>
	{
		public long lToken;
		public C2B_ReConnect() { }
	}

	public class LoadGameData : ProtocolBase<LoadGameData>
	{
		public long lAID;
		public LoadGameData() { }		
	}

	public class DB_STAGE_DATA : ProtocolBase<DB_STAGE_DATA>, IGameDataCol<uint>
	{
		public uint Xid;
		public int MaxJumpNum;
		public DB_STAGE_DATA() { }
		/// <summary>
		/// Read-only, so JSON writes Key but never reads it back; Xid alone restores it.
		/// </summary>
		public uint Key => Xid;
	}
	
	public class LandData : ProtocolBase<LandData>, IGameDataCol<uint>
	{
		public uint LandID;
		public bool[] UnLockRecord = new bool[0];
		public LandData() { }
		
		public uint Key => LandID;
	}

	public class CharacterData : ProtocolBase<CharacterData>, IGameDataCol<uint>
	{
		public uint Xid;
		public bool IsUsing;
		public bool IsNew;
		public string CharacterName = string.Empty;
		
		public CharacterData() { }
		
		public uint Key => Xid;
	}
}
