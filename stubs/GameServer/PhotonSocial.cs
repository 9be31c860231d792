// Stand-in for the game's servers: Photon lobby handlers for teams, clans, the world boss and global chat status.
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.UserType;

namespace GameServer
{
	internal partial class PhotonServer
	{
		internal readonly Dictionary<int, TeamInfo> Teams = new Dictionary<int, TeamInfo>();
		internal readonly Dictionary<int, ClanInfo> Clans = new Dictionary<int, ClanInfo>();
		internal readonly BossInfo Boss = new BossInfo { BossId = 1, Health = 100000, CurHealth = 100000, IsAlive = true, Status = BossStatus.Alive, BeginTime = DateTime.UtcNow.Date, EndTime = DateTime.UtcNow.Date.AddDays(7), CurrencyType = PrileTia.Nornelia.CurrencyType.Gem, EntranceFee = 10, FreeTryCount = 3, MatchDuration = 180, BaseExpReward = 10, ExpPerDmgReward = 1, MaxExpReward = 500, Rewards = new List<BossReward>() };
		internal readonly Dictionary<long, BossLeaderboardEntry> BossRecords = new Dictionary<long, BossLeaderboardEntry>();
		readonly Dictionary<long, KeyValuePair<DateTime, int>> _bossTries = new Dictionary<long, KeyValuePair<DateTime, int>>();
		int _nextTeamId = 1, _nextClanId = 1;
		const int ClanFeeGold = 500, ClanFeeGem = 50;

		TeamMemberInfo TeamEntry(long uid, TeamMemberStatus status, int teamId = 0)
		{
			foreach (TeamInfo t in Teams.Values)
				if (teamId == 0 || t.ID == teamId)
					foreach (TeamMemberInfo m in t.TeamMembers)
						if (m.MemberID == uid && m.Status == status) return m;
			return null;
		}

		TeamInfo TeamView(TeamInfo t)
		{
			List<TeamMemberInfo> active = t.TeamMembers.FindAll(m => m.Status == TeamMemberStatus.Active);
			foreach (TeamMemberInfo m in t.TeamMembers) m.TeamInfoBase = TeamBase(t);
			return new TeamInfo { ID = t.ID, Name = t.Name, LeaderID = t.LeaderID, LeaderBattleTag = t.LeaderBattleTag, Logo = t.Logo, Mode = t.Mode, MemCount = active.Count, MaxMemCount = t.MaxMemCount, Win = t.Win, Lose = t.Lose, NetWin = t.NetWin, TeamMembers = active };
		}

		static TeamInfoBase TeamBase(TeamInfo t)
		{
			return new TeamInfoBase { ID = t.ID, Name = t.Name, LeaderID = t.LeaderID, LeaderBattleTag = t.LeaderBattleTag, Logo = t.Logo, Mode = t.Mode, MemCount = t.TeamMembers.FindAll(m => m.Status == TeamMemberStatus.Active).Count, MaxMemCount = t.MaxMemCount, Win = t.Win, Lose = t.Lose, NetWin = t.NetWin };
		}

		TeamMemberInfo TeamMember(Account a, TeamInfo t, TeamMemberRole role, TeamMemberStatus status)
		{
			return new TeamMemberInfo { MemberID = a.UId, TeamID = t.ID, Nickname = a.Profile.Nickname, BattleTag = a.Profile.BattleTag, Portrait = a.Profile.Portrait, Role = role, Status = status, DateJoined = DateTime.UtcNow, HeavenLevel = a.History.HeavenLevel, HellLevel = a.History.HellLevel };
		}

		void Activate(TeamInfo t, TeamMemberInfo m)
		{
			foreach (TeamInfo other in Teams.Values) other.TeamMembers.RemoveAll(x => x.MemberID == m.MemberID && x != m);
			m.Status = TeamMemberStatus.Active;
			m.DateJoined = DateTime.UtcNow;
		}

		ServerResult TeamAct(Call c, TeamMemberRequest q)
		{
			TeamInfo t;
			if (!Teams.TryGetValue(q.TeamID, out t)) return ServerResult.TEAM_DOEST_NOT_EXIST;
			bool leader = t.LeaderID == c.Me.UId;
			Account member = Server.ById(q.MemberID);
			TeamMemberInfo entry = t.TeamMembers.Find(m => m.MemberID == (q.Action == TeamAction.Apply || q.Action == TeamAction.Leave ? c.Me.UId : q.MemberID));
			int count = t.TeamMembers.FindAll(m => m.Status == TeamMemberStatus.Active).Count;
			switch (q.Action)
			{
				case TeamAction.Invite:
					if (!leader) return ServerResult.TEAM_NOT_AUTHORIZED;
					if (member == null) return ServerResult.INVALID_USERID;
					if (TeamEntry(member.UId, TeamMemberStatus.Active) != null) return ServerResult.ALREADY_IN_A_TEAM;
					if (entry != null) return ServerResult.TEAM_MEMBER_ALREADY_INVITE;
					if (count >= t.MaxMemCount) return ServerResult.TEAM_MEMCOUNT_EXCEEDED;
					t.TeamMembers.Add(TeamMember(member, t, TeamMemberRole.Member, TeamMemberStatus.InvitePending));
					break;
				case TeamAction.Apply:
					if (TeamEntry(c.Me.UId, TeamMemberStatus.Active) != null) return ServerResult.ALREADY_IN_A_TEAM;
					if (entry != null && entry.Status != TeamMemberStatus.InvitePending) return ServerResult.TEAM_MEMBER_IN_PENDING_STATUS;
					if (count >= t.MaxMemCount) return ServerResult.TEAM_MEMCOUNT_EXCEEDED;
					if (entry == null) t.TeamMembers.Add(entry = TeamMember(c.Me, t, TeamMemberRole.Member, TeamMemberStatus.RequestPending));
					if (t.Mode == TeamMode.Public || entry.Status == TeamMemberStatus.InvitePending) Activate(t, entry);
					break;
				case TeamAction.Accept:
					if (!(leader && entry != null && entry.Status == TeamMemberStatus.RequestPending))
						entry = t.TeamMembers.Find(m => m.MemberID == c.Me.UId && m.Status == TeamMemberStatus.InvitePending);
					if (entry == null) return leader ? ServerResult.TEAM_MEMBER_DOEST_NOT_EXIST : ServerResult.TEAM_NOT_AUTHORIZED;
					if (TeamEntry(entry.MemberID, TeamMemberStatus.Active) != null) return ServerResult.ALREADY_IN_A_TEAM;
					if (count >= t.MaxMemCount) return ServerResult.TEAM_MEMCOUNT_EXCEEDED;
					Activate(t, entry);
					break;
				case TeamAction.Reject:
					if (entry == null) entry = t.TeamMembers.Find(m => m.MemberID == c.Me.UId && m.Status == TeamMemberStatus.InvitePending);
					if (entry == null || entry.Status == TeamMemberStatus.Active) return ServerResult.TEAM_MEMBER_DOEST_NOT_EXIST;
					if (!leader && entry.MemberID != c.Me.UId) return ServerResult.TEAM_NOT_AUTHORIZED;
					t.TeamMembers.Remove(entry);
					break;
				case TeamAction.Kick:
					if (!leader || q.MemberID == c.Me.UId) return ServerResult.TEAM_NOT_AUTHORIZED;
					if (entry == null) return ServerResult.TEAM_MEMBER_DOEST_NOT_EXIST;
					t.TeamMembers.Remove(entry);
					break;
				case TeamAction.Leave:
					if (entry == null || entry.Status != TeamMemberStatus.Active) return ServerResult.TEAM_MEMBER_DOEST_NOT_EXIST;
					t.TeamMembers.Remove(entry);
					TeamMemberInfo next = t.TeamMembers.Find(m => m.Status == TeamMemberStatus.Active);
					if (next == null) Teams.Remove(t.ID);
					else if (leader) { next.Role = TeamMemberRole.Leader; t.LeaderID = next.MemberID; t.LeaderBattleTag = next.BattleTag; }
					break;
				case TeamAction.Transfer:
					if (!leader) return ServerResult.TEAM_NOT_AUTHORIZED;
					if (entry == null || entry.Status != TeamMemberStatus.Active) return ServerResult.TEAM_MEMBER_DOEST_NOT_EXIST;
					t.TeamMembers.Find(m => m.MemberID == c.Me.UId).Role = TeamMemberRole.Member;
					entry.Role = TeamMemberRole.Leader;
					t.LeaderID = entry.MemberID;
					t.LeaderBattleTag = entry.BattleTag;
					break;
			}
			c.Invalidate(c.Me, UpdateDataType.TEAMMEMBERINFO);
			if (member != null && member != c.Me) c.Invalidate(member, UpdateDataType.TEAMMEMBERINFO);
			return ServerResult.SUCCESS;
		}

		ClanMemberInfo ClanEntry(long uid, ClanMemberStatus status)
		{
			foreach (ClanInfo k in Clans.Values)
				foreach (ClanMemberInfo m in k.ClanMembers)
					if (m.MemberID == uid && m.Status == status) return m;
			return null;
		}

		internal ClanInfo ClanView(ClanInfo k)
		{
			List<ClanMemberInfo> active = k.ClanMembers.FindAll(m => m.Status == ClanMemberStatus.Active);
			foreach (ClanMemberInfo m in k.ClanMembers) { m.ClanInfoBase = ClanBase(k); Account a = Server.ById(m.MemberID); m.UserStatus = a != null && a.Profile.Status == UserStatus.ONLINE ? UserStatus.ONLINE : UserStatus.OFFLINE; }
			return new ClanInfo { ID = k.ID, Name = k.Name, LeaderID = k.LeaderID, LeaderBattleTag = k.LeaderBattleTag, Faction = k.Faction, Logo = k.Logo, Level = k.Level, Slogan = k.Slogan, Description = k.Description, Mode = k.Mode, MinJoinLevel = k.MinJoinLevel, Gold = k.Gold, Gem = k.Gem, Win = k.Win, Lose = k.Lose, NetWin = k.NetWin, Point = k.Point, MemCount = active.Count, MaxMemCount = k.MaxMemCount, ClanMembers = active };
		}

		static ClanInfoBase ClanBase(ClanInfo k)
		{
			return new ClanInfoBase { ID = k.ID, Name = k.Name, LeaderID = k.LeaderID, LeaderBattleTag = k.LeaderBattleTag, Faction = k.Faction, Logo = k.Logo, Level = k.Level, Slogan = k.Slogan, Description = k.Description, Mode = k.Mode, MinJoinLevel = k.MinJoinLevel, Gold = k.Gold, Gem = k.Gem, Win = k.Win, Lose = k.Lose, NetWin = k.NetWin, Point = k.Point, MemCount = k.ClanMembers.FindAll(m => m.Status == ClanMemberStatus.Active).Count, MaxMemCount = k.MaxMemCount };
		}

		static ClanMemberInfo ClanMember(Account a, ClanInfo k, ClanMemberRole role, ClanMemberStatus status)
		{
			return new ClanMemberInfo { ClanID = k.ID, MemberID = a.UId, Nickname = a.Profile.Nickname, BattleTag = a.Profile.BattleTag, Portrait = a.Profile.Portrait, Role = role, Status = status, DateJoined = DateTime.UtcNow };
		}

		void Activate(ClanInfo k, ClanMemberInfo m)
		{
			foreach (ClanInfo other in Clans.Values) other.ClanMembers.RemoveAll(x => x.MemberID == m.MemberID && x != m);
			m.Status = ClanMemberStatus.Active;
			m.DateJoined = DateTime.UtcNow;
		}

		ServerResult ClanAct(Call c, ClanMemberModRequest q)
		{
			ClanInfo k;
			if (!Clans.TryGetValue(q.ClanID, out k)) return ServerResult.CLAN_DOEST_NOT_EXIST;
			ClanMemberInfo me = k.ClanMembers.Find(m => m.MemberID == c.Me.UId);
			bool active = me != null && me.Status == ClanMemberStatus.Active, leader = active && me.Role == ClanMemberRole.Leader, officer = leader || active && me.Role == ClanMemberRole.Officer;
			Account member = Server.ById(q.MemberID);
			ClanMemberInfo entry = k.ClanMembers.Find(m => m.MemberID == q.MemberID);
			int count = k.ClanMembers.FindAll(m => m.Status == ClanMemberStatus.Active).Count;
			switch (q.Action)
			{
				case ClanAction.Invite:
					if (!officer) return ServerResult.CLAN_NOT_AUTHORIZED;
					if (member == null) return ServerResult.INVALID_USERID;
					if (ClanEntry(member.UId, ClanMemberStatus.Active) != null) return ServerResult.CLAN_ALREADY_IN_A_CLAN;
					if (entry != null) return ServerResult.CLAN_MEMBER_IN_PENDING_STATUS;
					k.ClanMembers.Add(ClanMember(member, k, ClanMemberRole.Member, ClanMemberStatus.InvitePending));
					break;
				case ClanAction.Apply:
					if (ClanEntry(c.Me.UId, ClanMemberStatus.Active) != null) return ServerResult.CLAN_ALREADY_IN_A_CLAN;
					if (me != null && me.Status != ClanMemberStatus.InvitePending) return ServerResult.CLAN_MEMBER_IN_PENDING_STATUS;
					if (count >= k.MaxMemCount) return ServerResult.CLAN_MEMCOUNT_EXCEEDED;
					if (Math.Max(c.Me.History.HeavenLevel, c.Me.History.HellLevel) < k.MinJoinLevel) return ServerResult.CLAN_LEVEL_NOT_MATCH;
					if (me == null) k.ClanMembers.Add(me = ClanMember(c.Me, k, ClanMemberRole.Member, ClanMemberStatus.RequestPending));
					if (k.Mode == ClanMode.Public || me.Status == ClanMemberStatus.InvitePending) Activate(k, me);
					break;
				case ClanAction.Accept:
					if (officer && entry != null && entry.Status == ClanMemberStatus.RequestPending) { }
					else if (me != null && me.Status == ClanMemberStatus.InvitePending) entry = me;
					else return entry == null && me == null ? ServerResult.CLAN_MEMBER_DOEST_NOT_EXIST : ServerResult.CLAN_NOT_AUTHORIZED;
					if (ClanEntry(entry.MemberID, ClanMemberStatus.Active) != null) return ServerResult.CLAN_ALREADY_IN_A_CLAN;
					if (count >= k.MaxMemCount) return ServerResult.CLAN_MEMCOUNT_EXCEEDED;
					Activate(k, entry);
					break;
				case ClanAction.Reject:
					if (officer && entry != null && entry.Status == ClanMemberStatus.RequestPending) k.ClanMembers.Remove(entry);
					else if (me != null && me.Status == ClanMemberStatus.InvitePending) k.ClanMembers.Remove(me);
					else return ServerResult.CLAN_MEMBER_DOEST_NOT_EXIST;
					break;
				case ClanAction.Donate:
					if (!active) return ServerResult.CLAN_NOT_AUTHORIZED;
					if (q.Gold < 0 || q.Gem < 0 || c.Me.Player.Gold < q.Gold || c.Me.Player.Gem < q.Gem) return ServerResult.INSUFFICENT_GOLDS_OR_GEMS;
					c.Me.Player.Gold -= q.Gold;
					c.Me.Player.Gem -= q.Gem;
					k.Gold += q.Gold;
					k.Gem += q.Gem;
					me.Point += q.Gold / 100 + q.Gem;
					k.Point += q.Gold / 100 + q.Gem;
					c.Invalidate(c.Me, UpdateDataType.PLAYERINFO);
					break;
				case ClanAction.Kick:
					if (!officer || entry == null || entry.Role == ClanMemberRole.Leader || entry.Role == ClanMemberRole.Officer && !leader) return ServerResult.CLAN_NOT_AUTHORIZED;
					k.ClanMembers.Remove(entry);
					break;
				case ClanAction.Leave:
					if (!active) return ServerResult.CLAN_MEMBER_DOEST_NOT_EXIST;
					k.ClanMembers.Remove(me);
					ClanMemberInfo next = k.ClanMembers.Find(m => m.Status == ClanMemberStatus.Active && m.Role == ClanMemberRole.Officer) ?? k.ClanMembers.Find(m => m.Status == ClanMemberStatus.Active);
					if (next == null) Clans.Remove(k.ID);
					else if (leader) { next.Role = ClanMemberRole.Leader; k.LeaderID = next.MemberID; k.LeaderBattleTag = next.BattleTag; }
					break;
				case ClanAction.Promote:
				case ClanAction.Demote:
					if (!leader) return ServerResult.CLAN_NOT_AUTHORIZED;
					if (entry == null || entry.Status != ClanMemberStatus.Active || entry == me) return ServerResult.CLAN_MEMBER_DOEST_NOT_EXIST;
					entry.Role = q.Action == ClanAction.Promote ? ClanMemberRole.Officer : ClanMemberRole.Member;
					break;
				case ClanAction.Transfer:
					if (!leader) return ServerResult.CLAN_NOT_AUTHORIZED;
					if (entry == null || entry.Status != ClanMemberStatus.Active || entry == me) return ServerResult.CLAN_MEMBER_DOEST_NOT_EXIST;
					me.Role = ClanMemberRole.Officer;
					entry.Role = ClanMemberRole.Leader;
					k.LeaderID = entry.MemberID;
					k.LeaderBattleTag = entry.BattleTag;
					break;
			}
			c.Invalidate(c.Me, UpdateDataType.CLANMEMBERINFO);
			if (member != null && member != c.Me) c.Invalidate(member, UpdateDataType.CLANMEMBERINFO);
			return ServerResult.SUCCESS;
		}

		void RegisterSocialHandlers()
		{
			On<CreateTeamRequest, CreateTeamResponse>(ClientOpCode.CreateTeam, (c, q, r) =>
			{
				if (TeamEntry(c.Me.UId, TeamMemberStatus.Active) != null) return ServerResult.ALREADY_IN_A_TEAM;
				if (string.IsNullOrWhiteSpace(q.Name)) return ServerResult.INVALID_USERDATA;
				foreach (TeamInfo other in Teams.Values) if (other.Name == q.Name) return ServerResult.TEAM_NAME_ALREADY_EXIST;
				TeamInfo t = new TeamInfo { ID = _nextTeamId++, Name = q.Name, Mode = q.Mode, Logo = q.Logo ?? new TeamLogo(), LeaderID = c.Me.UId, LeaderBattleTag = c.Me.Profile.BattleTag, MaxMemCount = 4, TeamMembers = new List<TeamMemberInfo>() };
				TeamMemberInfo m = TeamMember(c.Me, t, TeamMemberRole.Leader, TeamMemberStatus.Active);
				t.TeamMembers.Add(m);
				Teams[t.ID] = t;
				Activate(t, m);
				c.Invalidate(c.Me, UpdateDataType.TEAMMEMBERINFO);
				return ServerResult.SUCCESS;
			});
			On<DisbandTeamRequest, DisbandTeamResponse>(ClientOpCode.DisbandTeam, (c, q, r) =>
			{
				TeamInfo t;
				if (!Teams.TryGetValue(q.TeamID, out t)) return ServerResult.TEAM_DOEST_NOT_EXIST;
				if (t.LeaderID != c.Me.UId) return ServerResult.TEAM_NOT_AUTHORIZED;
				Teams.Remove(t.ID);
				foreach (TeamMemberInfo m in t.TeamMembers) { Account a = Server.ById(m.MemberID); if (a != null) c.Invalidate(a, UpdateDataType.TEAMMEMBERINFO); }
				return ServerResult.SUCCESS;
			});
			On<UpdateTeamSettingRequest, UpdateTeamSettingResponse>(ClientRequestCode.UpdateTeamSettingRequest, (c, q, r) =>
			{
				TeamInfo t;
				if (!Teams.TryGetValue(q.TeamID, out t)) return ServerResult.TEAM_DOEST_NOT_EXIST;
				if (t.LeaderID != c.Me.UId) return ServerResult.TEAM_NOT_AUTHORIZED;
				if ((q.Flags & TeamSettingFlags.TeamMode) != 0) t.Mode = q.Mode;
				if ((q.Flags & TeamSettingFlags.TeamLogo) != 0 && q.Logo != null) t.Logo = q.Logo;
				c.Invalidate(c.Me, UpdateDataType.TEAMMEMBERINFO);
				return ServerResult.SUCCESS;
			});
			On<TeamMemberRequest, TeamMemberResponse>(ClientOpCode.TeamMember, (c, q, r) => TeamAct(c, q));
			On<GetTeamInfoRequest, GetTeamInfoResponse>(ClientOpCode.GetTeamInfo, (c, q, r) =>
			{
				TeamInfo t;
				if (!Teams.TryGetValue(q.TeamID, out t)) return ServerResult.TEAM_DOEST_NOT_EXIST;
				r.TeamInfo = TeamView(t);
				return ServerResult.SUCCESS;
			});
			On<GetTeamMemberInfoRequest, GetTeamMemberInfoResponse>(ClientOpCode.GetTeamMemberInfo, (c, q, r) =>
			{
				long uid = q.TeamMemberID <= 0 ? c.Me.UId : q.TeamMemberID;
				r.TeamMemberInfo = TeamEntry(uid, TeamMemberStatus.Active, q.TeamID);
				if (r.TeamMemberInfo != null) r.TeamMemberInfo.TeamInfoBase = TeamBase(Teams[r.TeamMemberInfo.TeamID]);
				return r.TeamMemberInfo != null || uid == c.Me.UId ? ServerResult.SUCCESS : ServerResult.TEAM_MEMBER_DOEST_NOT_EXIST;
			});
			On<GetTeamPendingListRequest, GetTeamPendingListResponse>(ClientOpCode.GetTeamPendingList, (c, q, r) =>
			{
				long uid = q.TeamMemberID <= 0 ? c.Me.UId : q.TeamMemberID;
				r.TeamPendingList = new List<TeamMemberInfo>();
				foreach (TeamInfo t in Teams.Values)
					foreach (TeamMemberInfo m in t.TeamMembers)
						if (t.LeaderID == uid && m.Status == TeamMemberStatus.RequestPending || m.MemberID == uid && m.Status == TeamMemberStatus.InvitePending)
						{
							m.TeamInfoBase = TeamBase(t);
							r.TeamPendingList.Add(m);
						}
				return ServerResult.SUCCESS;
			});
			On<SearchTeamRequest, SearchTeamResponse>(ClientOpCode.SearchTeam, (c, q, r) =>
			{
				r.TeamList = new List<TeamInfo>();
				foreach (TeamInfo t in Teams.Values)
					if (t.Name.IndexOf(q.TeamName ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0) r.TeamList.Add(TeamView(t));
				return ServerResult.SUCCESS;
			});
			On<GetRecommendedTeamListRequest, GetRecommendedTeamListResponse>(ClientOpCode.GetRecommendedTeamList, (c, q, r) =>
			{
				r.TeamList = new List<TeamInfo>();
				foreach (TeamInfo t in Teams.Values)
				{
					TeamInfo v = TeamView(t);
					if (t.Mode != TeamMode.Private && v.MemCount < v.MaxMemCount) r.TeamList.Add(v);
				}
				return ServerResult.SUCCESS;
			});
			On<GetTeamListRequest, GetTeamListResponse>(ClientOpCode.GetTeamList, (c, q, r) =>
			{
				r.TeamList = new List<TeamInfo>();
				foreach (TeamInfo t in Teams.Values) r.TeamList.Add(TeamView(t));
				return ServerResult.SUCCESS;
			});

			On<CreateClanRequest, CreateClanResponse>(ClientRequestCode.CreateClanRequest, (c, q, r) =>
			{
				if (ClanEntry(c.Me.UId, ClanMemberStatus.Active) != null) return ServerResult.CLAN_ALREADY_IN_A_CLAN;
				if (string.IsNullOrWhiteSpace(q.Name)) return ServerResult.INVALID_USERDATA;
				foreach (ClanInfo other in Clans.Values) if (other.Name == q.Name) return ServerResult.CLAN_NAME_ALREADY_EXIST;
				if (!(q.CurrencyType == PrileTia.Nornelia.CurrencyType.Gem ? Pay(c.Me, 0, ClanFeeGem) : Pay(c.Me, ClanFeeGold, 0))) return ServerResult.INSUFFICENT_GOLDS_OR_GEMS;
				ClanInfo k = new ClanInfo { ID = _nextClanId++, Name = q.Name, Faction = q.Faction, Logo = q.Logo ?? new ClanLogo(), Mode = q.Mode, Slogan = q.Message, Level = 1, LeaderID = c.Me.UId, LeaderBattleTag = c.Me.Profile.BattleTag, MaxMemCount = 30, ClanMembers = new List<ClanMemberInfo>() };
				ClanMemberInfo m = ClanMember(c.Me, k, ClanMemberRole.Leader, ClanMemberStatus.Active);
				k.ClanMembers.Add(m);
				Clans[k.ID] = k;
				Activate(k, m);
				c.Invalidate(c.Me, UpdateDataType.CLANMEMBERINFO, UpdateDataType.PLAYERINFO);
				return ServerResult.SUCCESS;
			});
			On<DisbandClanRequest, DisbandClanResponse>(ClientRequestCode.DisbandClanRequest, (c, q, r) =>
			{
				ClanInfo k;
				if (!Clans.TryGetValue(q.ClanID, out k)) return ServerResult.CLAN_DOEST_NOT_EXIST;
				if (k.LeaderID != c.Me.UId) return ServerResult.CLAN_NOT_AUTHORIZED;
				Clans.Remove(k.ID);
				foreach (ClanMemberInfo m in k.ClanMembers) { Account a = Server.ById(m.MemberID); if (a != null) c.Invalidate(a, UpdateDataType.CLANMEMBERINFO); }
				return ServerResult.SUCCESS;
			});
			On<ChangeClanSettingRequest, ChangeClanSettingResponse>(ClientRequestCode.ChangeClanSettingRequest, (c, q, r) =>
			{
				ClanInfo k;
				if (!Clans.TryGetValue(q.ClanID, out k)) return ServerResult.CLAN_DOEST_NOT_EXIST;
				ClanMemberInfo me = k.ClanMembers.Find(m => m.MemberID == c.Me.UId && m.Status == ClanMemberStatus.Active);
				if (me == null || me.Role == ClanMemberRole.Member) return ServerResult.CLAN_NOT_AUTHORIZED;
				if ((q.Flags & ClanSettingFlags.ClanMode) != 0) k.Mode = q.Mode;
				if ((q.Flags & ClanSettingFlags.ClanLogo) != 0 && q.Logo != null) k.Logo = q.Logo;
				if ((q.Flags & ClanSettingFlags.JoinLevel) != 0) k.MinJoinLevel = q.MinJoinLevel;
				if ((q.Flags & ClanSettingFlags.Slogan) != 0) k.Slogan = q.Message;
				if ((q.Flags & ClanSettingFlags.Description) != 0) k.Description = q.Message;
				c.Invalidate(c.Me, UpdateDataType.CLANMEMBERINFO);
				return ServerResult.SUCCESS;
			});
			On<ClanMemberModRequest, ClanMemberModResponse>(ClientRequestCode.ClanMemberModRequest, (c, q, r) => ClanAct(c, q));
			On<GetClanInfoRequest, GetClanInfoResponse>(ClientRequestCode.GetClanInfoRequest, (c, q, r) =>
			{
				ClanInfo k;
				if (!Clans.TryGetValue(q.ClanID, out k)) return ServerResult.CLAN_DOEST_NOT_EXIST;
				r.clanInfo = ClanView(k);
				return ServerResult.SUCCESS;
			});
			On<GetClanMemberInfoRequest, GetClanMemberInfoResponse>(ClientRequestCode.GetClanMemberInfoRequest, (c, q, r) =>
			{
				long uid = q.ClanMemberID <= 0 ? c.Me.UId : q.ClanMemberID;
				r.clanMemberInfo = ClanEntry(uid, ClanMemberStatus.Active);
				if (r.clanMemberInfo != null) ClanView(Clans[r.clanMemberInfo.ClanID]);
				return r.clanMemberInfo != null || uid == c.Me.UId ? ServerResult.SUCCESS : ServerResult.CLAN_MEMBER_DOEST_NOT_EXIST;
			});
			On<GetClanListRequest, GetClanListResponse>(ClientRequestCode.GetClanListRequest, (c, q, r) => { r.ClanList = ClanList(k => true); return ServerResult.SUCCESS; });
			On<SearchClanRequest, SearchClanResponse>(ClientRequestCode.SearchClanRequest, (c, q, r) => { r.ClanList = ClanList(k => k.Name.IndexOf(q.ClanName ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0); return ServerResult.SUCCESS; });
			On<GetRecommendedClanListRequest, GetRecommendedClanListResponse>(ClientRequestCode.GetRecommendedClanListRequest, (c, q, r) => { r.ClanList = ClanList(k => k.Mode != ClanMode.Private && k.MemCount < k.MaxMemCount); return ServerResult.SUCCESS; });
			On<GetClanPendingListRequest, GetClanPendingListResponse>(ClientRequestCode.GetClanPendingListRequest, (c, q, r) =>
			{
				long uid = q.UserID <= 0 ? c.Me.UId : q.UserID;
				r.ClanPendingList = new List<ClanMemberInfo>();
				foreach (ClanInfo k in Clans.Values)
				{
					bool officer = k.ClanMembers.Exists(m => m.MemberID == uid && m.Status == ClanMemberStatus.Active && m.Role != ClanMemberRole.Member);
					foreach (ClanMemberInfo m in k.ClanMembers)
						if (officer && m.Status == ClanMemberStatus.RequestPending || m.MemberID == uid && m.Status == ClanMemberStatus.InvitePending)
						{
							m.ClanInfoBase = ClanBase(k);
							r.ClanPendingList.Add(m);
						}
				}
				return ServerResult.SUCCESS;
			});
			On<ExchangeClanMemberPointsRequest, ExchangeClanMemberPointsResponse>(ClientRequestCode.ExchangeClanMemberPointsRequest, (c, q, r) =>
			{
				ClanMemberInfo me = ClanEntry(c.Me.UId, ClanMemberStatus.Active);
				if (me == null) return ServerResult.CLAN_MEMBER_DOEST_NOT_EXIST;
				if (q.Amount <= 0) return ServerResult.INVALID_USERDATA;
				switch (q.CurrencyType)
				{
					case ClanMemberPointExchangeType.GEM_TO_CLAN_MEMBER_POINT:
					case ClanMemberPointExchangeType.GOLD_TO_CLAN_MEMBER_POINT:
						bool gem = q.CurrencyType == ClanMemberPointExchangeType.GEM_TO_CLAN_MEMBER_POINT;
						if (!Pay(c.Me, gem ? 0 : q.Amount, gem ? q.Amount : 0)) return ServerResult.INSUFFICENT_GOLDS_OR_GEMS;
						me.Point += q.Amount;
						break;
					default:
						if (me.Point < q.Amount) return ServerResult.CLAN_MEMBER_POINT_NOT_ENOUGH;
						me.Point -= q.Amount;
						Grant(c.Me, q.CurrencyType == ClanMemberPointExchangeType.CLAN_MEMBER_POINT_TO_GEM ? ItemType.GEM : ItemType.GOLD, 0, q.Amount);
						break;
				}
				c.Invalidate(c.Me, UpdateDataType.PLAYERINFO, UpdateDataType.CLANMEMBERINFO);
				return ServerResult.SUCCESS;
			});

			On<BossFightRequest, BossFightResponse>(ClientRequestCode.BossFightRequest, (c, q, r) =>
			{
				r.BossList = new List<BossInfo> { Boss };
				r.ToDayTries = BossTries(c.Me);
				if (q.Action == 0) return ServerResult.SUCCESS;
				if (q.BossId != Boss.BossId) return ServerResult.INVALID_USERDATA;
				if (q.Action == 1)
				{
					ServerResult start = BossStart(c);
					r.ToDayTries = BossTries(c.Me);
					return start;
				}
				BossEnd(c, c.Me, q.Damage, q.Duration, q.Faction);
				c.Invalidate(c.Me, UpdateDataType.HISTORYRECORDINFO);
				return ServerResult.SUCCESS;
			});
			On<CanChatGlobalRequest, CanChatGlobalResponse>(ClientRequestCode.CanChatGlobalRequest, (c, q, r) => { r.TotalViolationsForPermanent = 3; return ServerResult.SUCCESS; });
		}

		/// <summary>The player's tries against the world boss today.</summary>
		int BossTries(Account a)
		{
			KeyValuePair<DateTime, int> tries;
			return _bossTries.TryGetValue(a.UId, out tries) && tries.Key == DateTime.UtcNow.Date ? tries.Value : 0;
		}

		/// <summary>A fight against the world boss starts (BossFight or a boss room's match search): it counts a try, and past the free tries it takes the fee.</summary>
		ServerResult BossStart(Call c)
		{
			int tries = BossTries(c.Me);
			if (!Boss.IsAlive) return ServerResult.ROOM_CLOSED;
			if (tries >= Boss.FreeTryCount && !Pay(c.Me, 0, Boss.EntranceFee)) return ServerResult.INSUFFICENT_GOLDS_OR_GEMS;
			_bossTries[c.Me.UId] = new KeyValuePair<DateTime, int>(DateTime.UtcNow.Date, tries + 1);
			c.Invalidate(c.Me, UpdateDataType.PLAYERINFO);
			return ServerResult.SUCCESS;
		}

		/// <summary>A fight against the world boss ended: the damage goes to the boss and its leaderboard; returns the exp given.</summary>
		internal int BossEnd(Call c, Account a, int damage, int duration, Faction faction)
		{
			BossLeaderboardEntry e;
			if (!BossRecords.TryGetValue(a.UId, out e)) BossRecords[a.UId] = e = new BossLeaderboardEntry { UId = a.UId };
			e.Name = a.Profile.Nickname;
			e.PortraitId = a.Profile.Portrait;
			e.Damaged += Math.Max(0, damage);
			e.Duration += duration;
			e.TotalMatch++;
			if (Boss.IsAlive)
			{
				Boss.CurHealth = Math.Max(0, Boss.CurHealth - Math.Max(0, damage));
				if (Boss.CurHealth == 0) { Boss.IsAlive = false; Boss.Status = BossStatus.Dead; Boss.KilledTime = DateTime.UtcNow; Boss.KillerUid = a.UId; }
			}
			int exp = Math.Min(Boss.MaxExpReward, Boss.BaseExpReward + Boss.ExpPerDmgReward * Math.Max(0, damage));
			AddExp(c, a, faction, exp);
			return exp;
		}

		List<ClanInfo> ClanList(Predicate<ClanInfo> match)
		{
			List<ClanInfo> list = new List<ClanInfo>();
			foreach (ClanInfo k in Clans.Values)
			{
				ClanInfo v = ClanView(k);
				if (match(v)) list.Add(v);
			}
			return list;
		}
	}
}
