using System.Collections.Generic;

namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    /// <summary>
    /// The passive (equipment) side of the SEMI E84 hand-off: the active side's signals go in, the
    /// passive signals come out through PassiveCmds.
    /// </summary>
    public interface IE84HandoffPassive
    {
        delegate void d_PassiveCmds(object sender, IDictionary<string, bool> cmds);

        /// <summary>
        /// The passive signals that changed (or all of them after GetE84Status), by name.
        /// </summary>
        event d_PassiveCmds PassiveCmds;

        void Initialize();
        void Reset();
        void Start();
        void Stop();
        void GetE84Status();
        bool IsActive();
        void Load(bool ready);
        void LoadMagazineRequest(bool l_req);
        void Unload(bool ready);
        void UnloadMagazineRequest(bool u_req);
        bool IsDone();
        string StateText();

        bool VALID { set; }
        bool CS_0 { set; }
        bool CS_1 { set; }
        bool TR_REQ { set; }
        bool BUSY { set; }
        bool COMPT { set; }
        bool CONT { set; }
        bool AM_AVBL { set; }

        bool L_REQ { get; }
        bool U_REQ { get; }
        bool READY { get; }
        bool HO_AVBL { get; }
        bool ES { get; }
        bool VA { get; }
        bool VS_0 { get; }
        bool VS_1 { get; }
    }
}
