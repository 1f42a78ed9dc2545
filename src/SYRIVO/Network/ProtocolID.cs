/*
 * Maps the four-byte ID at the start of each received packet to the message class that decodes it;
 * OnProtocolReceived does the lookup and hands the Type to ProtocolBase.UnPack.
 */
using SYRIVO.Network.ProBase;
using SYRIVO.Network.Protocols;
using System;
using System.Security.Cryptography;
using System.Collections.Generic;


namespace SYRIVO.Network
{
    public static class ProtocolID
    {
		/// <summary>
		/// A key must equal the g_PacketID of its class, derived by GetHash from the class name and
		/// field types, or that message decodes as another type or not at all. Each key also needs
		/// a matching branch in ProtocolReceived. A duplicate key makes this initializer throw when
		/// the class is first used.
		/// </summary>
		private static readonly Dictionary<uint, Type> ProtocolIDs = new Dictionary<uint, Type >{
			{1136040190, typeof(SYRIVO.Network.Protocols.DisConnect)}, 
			{1466249799, typeof(SYRIVO.Network.Protocols.B2M_ClientDisConnect)}, 
			{3442152178, typeof(SYRIVO.Network.Protocols.MaxConnect)}, 
			{3092780496, typeof(SYRIVO.Network.Protocols.Ping)}, 
			{3116121857, typeof(SYRIVO.Network.Protocols.LogProtocol)}, 
			{3251878462, typeof(SYRIVO.Network.Protocols.Reset)}, 
			{427715655, typeof(SYRIVO.Network.Protocols.C2M_Login)}, 
			{2589619964, typeof(SYRIVO.Network.Protocols.M2C_Login)}, 
			{2185878968, typeof(SYRIVO.Network.Protocols.B2M_Login)}, 
			{691130947, typeof(SYRIVO.Network.Protocols.C2B_Login)}, 
			{1072946412, typeof(SYRIVO.Network.Protocols.B2M_ClientLogin)}, 
			{1053599168, typeof(SYRIVO.Network.Protocols.B2C_ClientLogin)}, 
			{1604612282, typeof(SYRIVO.Network.Protocols.M2B_ClientLogin)}, 
			{1341404025, typeof(SYRIVO.Network.Protocols.M2B_LoginSuccess)}, 
			{2070659153, typeof(SYRIVO.Network.Protocols.M2B_DisconnectClient)}, 
			{834552583, typeof(SYRIVO.Network.Protocols.B2C_DisconnectClient)}, 
			{3072256861, typeof(SYRIVO.Network.Protocols.LoginData)}, 
			{356076232, typeof(SYRIVO.Network.Protocols.GetRankData)}, 
			{3659136727, typeof(SYRIVO.Network.Protocols.ReportScore)}, 
			{1682406262, typeof(SYRIVO.Network.Protocols.DB_ACCOUNT_DATA)}, 
			{2484553721, typeof(SYRIVO.Network.Protocols.DB_POINT_DATA)}, 
			{574149501, typeof(SYRIVO.Network.Protocols.C2B_ReConnect)}, 
			{790681965, typeof(SYRIVO.Network.Protocols.LoadGameData)}, 
			{1855949827, typeof(SYRIVO.Network.Protocols.DB_STAGE_DATA)}, 
			{2067513527, typeof(SYRIVO.Network.Protocols.LandData)}, 
			{3763741239, typeof(SYRIVO.Network.Protocols.CharacterData)}, 
		};
        /// <summary>
        /// An unknown key leaves t at its default, so the method returns null rather than throwing.
        /// </summary>
        public static Type GetType(uint uKey)
        {
            Type t;
            ProtocolIDs.TryGetValue(uKey, out t);
            return t;
        }
    }
}
