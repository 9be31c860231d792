/*
 * Describes one person's membership in a clan: identity, role, points, win and loss record, rank,
 * status, and join and leave times. It also carries an optional clan summary and the user's
 * status.
 */
using PrileTia.Nornelia.Domain.Enum;
using System;

namespace PrileTia.Nornelia.Domain
{
    public class ClanMemberInfo
    {
        public Int32 ClanID { get; set; }

        public Int64 MemberID { get; set; }

        public String Nickname { get; set; }

        public String BattleTag { get; set; }

        public Int32 Portrait { get; set; }

        public ClanMemberRole Role { get; set; }

        public Int32 Point { get; set; }

        public Int32 Win { get; set; }

        public Int32 Lose { get; set; }

        public Int32 NetWin { get; set; }

        public Int32 Rank { get; set; }

        public ClanMemberStatus Status { get; set; }

        public DateTime DateJoined { get; set; }

        /// <summary>
        /// Nullable, unlike DateJoined, so a record can carry no leave time at all.
        /// </summary>
        public DateTime? DateLeft { get; set; }

        public ClanInfoBase ClanInfoBase { get; set; }

        public UserStatus UserStatus { get; set; }
    }
}
