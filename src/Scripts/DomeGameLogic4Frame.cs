/*
 * Defines frame-stamped action records. A base class holds the role id, the action type and the
 * begin, expected and end frame numbers. There is one subclass per action kind: role, attack, hit,
 * hit effect, hit damage, shift, move, travel, death, status, resist regain, omni element add and
 * remove, AI, revive, emit, bonus add and remove, and dungeon star. Each subclass constructor
 * passes role and begin frame to the base and sets actionType to its own enum value, so consumers
 * can switch on actionType. Most records are plain public fields that callers fill in.
 * FrameAttackSync computes its end frame from skill data, and FrameMoveSync sets its end to one
 * frame after its begin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using AssetEngine;

namespace ComponentEngine
{
    /// <summary>
    /// Common header for every action record; subclasses add the payload for their action kind.
    /// </summary>
    public class FrameSync
    {
        public int iRole;
        public EFrameSyncType actionType;
        public uint iBeginFrameo;				//start frame no,the action happens from beginning to the end
        public uint iExpectedFameno;            //if this action can be recovered and should to recover ,what is the right frame no for recovery. 
        /// <summary>
        /// Frame at which the action ends; stays 0 unless a subclass constructor, ComputeEndFrameo
        /// or a caller sets it.
        /// </summary>
        public uint iEndFameno;
        /// <summary>
        /// Stores only role and begin frame; actionType keeps its enum default until the subclass
        /// constructor assigns it.
        /// </summary>
        public FrameSync(int role, uint begin)
        {
            iRole = role;
            iBeginFrameo = begin;
        }

    }
    public class FrameRoleSync : FrameSync
    {
        /// <summary>
        /// Created empty here, so callers can append unit ids without a null check.
        /// </summary>
        public List<int> unitList;
        public FrameRoleSync(int role, uint begin)
            : base(role, begin)
        {
            unitList = new List<int>();
            actionType = EFrameSyncType.ERoleSync;
        }
    }

    public class FrameAttackSync : FrameSync
    {
        public int iAttackNumber;
        public int iSkillId;
        /// <summary>
        /// With the default -1, ComputeEndFrameo finds no matching action segment and stops on the
        /// first action, which gives a zero duration.
        /// </summary>
        public int iActionBaseId = -1;
        public byte iSkillType;
        /// <summary>
        /// Defaults to 1.0 when a caller never assigns a speed.
        /// </summary>
        public float fSpeed = 1.0f;
        public Vector3 goalPos;
        public Skill skillData;
        public bool hadTargetPos;

        public FrameAttackSync(int role, uint begin)
            : base(role, begin)
        {
            actionType = EFrameSyncType.EAttack;
        }

        /// <summary>
        /// The goal arrives in thousandths and is mapped onto the ground plane, e.g. goal (1500,
        /// -2000) becomes (1.5, 0, -2.0).
        /// </summary>
        public FrameAttackSync(int role, uint begin ,int attackNumber,int skillId,Vector2 goal,int baseActionId)
            :base(role,begin)
        {
            actionType = EFrameSyncType.EAttack;
            iAttackNumber = attackNumber;
            iSkillId = skillId;
            goalPos = new Vector3(goal.x * 0.001f,0,goal.y * 0.001f);
            iActionBaseId = baseActionId;
        }

        /// <summary>
        /// Splits the skill's actions into segments numbered from 1: a segment starts at the first
        /// action and at each click-triggered action. Segments before iActionBaseId are skipped.
        /// The matching segment adds its opening action's time, and a later segment start ends the
        /// loop. Non-click actions add their time only when they cannot be skipped and come after
        /// the matching segment has begun. Example with iActionBaseId 2 and actions [first 0.5,
        /// non-click 0.3, click 0.4, non-click 0.25, click 0.6]: 0.5 and 0.3 are skipped, then 0.4
        /// + 0.25 = 0.65, and the final click breaks the loop.
        /// </summary>
        public void ComputeEndFrameo(DomeUnitCore unit)
        {
            float skill_frame = 0.0f;
            int action_base_id = 1;
            // Cached on the record for later readers; if the lookup yields null, the method
            // returns and iEndFameno is left unchanged.
            skillData = FightManager.GetSkill(iSkillId);
            if (skillData == null) return;
            List<Action> actions = skillData.actions;
            for (int k = 0; k < actions.Count; k++)
            {
                if (k == 0 || actions[k].triger_mode == EnumTriggerMode.TM_CLICK)
                {
                    if (iActionBaseId > action_base_id)
                    {
                        action_base_id++;
                        continue;
                    }
                    else if (iActionBaseId == action_base_id)
                    {
                        skill_frame += actions[k].time;
                        action_base_id++;
                    }
                    else
                        break;
                }
                else if (actions[k].can_skip == false && action_base_id > iActionBaseId)
                {
                    skill_frame += actions[k].time;
                }
            }
            // Time is converted at 10 frames per unit and rounded up, so 0.65 becomes ceil(6.5) =
            // 7 frames.
            int frame_index = Mathf.CeilToInt(skill_frame * 10);           
            
            // A zero or negative duration gives towers and statues a 5-frame action; every other
            // unit falls back to the 1-frame minimum on the end-frame line.
            if (frame_index <= 0)
            {
                if (unit.uType == EUnitType.ETower || unit.uType == EUnitType.EStatue)
                {
                    frame_index = 5;
                }
            }
            // The sum is done in ulong and cast back to uint; the end is always at least one frame
            // after the begin, e.g. begin 100 with 7 frames gives 107.
            iEndFameno = (uint)((ulong)iBeginFrameo + (frame_index > 0 ? (ulong)frame_index : 1));
        }
    }

    public class FrameHitSync : FrameSync
    {
        /// <summary>
        /// Per-target damage entry; FrameHitDamageSync copies one of these into its own fields.
        /// </summary>
        public class HitDamage
        {
            public int iRole;
            public int iCast;
            public int iHurt;
            public int iFactor;
            public int iHpAfter;
            public int iArmorAfter;
            public int iElemBaseid;
        }
        public class HitEffect
        {
            public int iRole;
            public int iElemBaseId;
        }

        public int iAttackNumber;
        public short iEmiterBaseId;
        public short iBulletIndex;
		public int iEnergyRegain;
        public int iEnergyAfter;
		public int iHpRegain;

        public Hit skill_hit;

        /// <summary>
        /// The constructor creates none of these four collections, so hurts, shifts, dodges and
        /// effects stay null until a caller assigns them.
        /// </summary>
        public Dictionary<int, HitDamage> hurts;

        public List<FrameShiftSync> shifts;

        public List<int> dodges;

        public List<HitEffect> effects;
        
        public FrameHitSync(int role, uint begin)
            : base(role, begin)
        {
            actionType = EFrameSyncType.EHit;
        }
    }


    public class FrameHitEffectSync : FrameSync
    {
        public int iHurt;
        public int iElemBaseId;
        public int iFactor;
        public int iHpAfter;

        public DomeUnitCore castUnit;

        public Hit skill_hit;

        /// <summary>
        /// With a null effect only actionType is set and skill_hit stays null, because that
        /// assignment comes after the early return. iHurt, iFactor, iHpAfter and castUnit are never
        /// filled here.
        /// </summary>
        public FrameHitEffectSync(int role, uint begin, FrameHitSync.HitEffect effect, Hit skill_hit)
            : base(role, begin)
        {
            actionType = EFrameSyncType.EHitEffect;
            if (effect == null)
            {
                return;
            }
            iElemBaseId = effect.iElemBaseId;
            this.skill_hit = skill_hit;
        }
    }

    public class FrameHitDamageSync : FrameSync
    {
        public int iHurt;
        public int iCast;
        public int iFactor;
        public int iHpAfter;
        public int iArmorAfter;

        public DomeUnitCore castUnit;

        public Hit skill_hit;

        public int iElemBaseid;

        /// <summary>
        /// With null damage only actionType is set; otherwise every damage field and skill_hit are
        /// copied. castUnit is never filled here.
        /// </summary>
        public FrameHitDamageSync(int role, uint begin, FrameHitSync.HitDamage damage, Hit skill_hit)
            : base(role, begin)
        {
            actionType = EFrameSyncType.EHitDamage;
            if (damage == null)
            {
                return;
            }

            iCast = damage.iCast;
            iHurt = damage.iHurt;
            iHpAfter = damage.iHpAfter;
            iArmorAfter = damage.iArmorAfter;
            iFactor = damage.iFactor;
            iElemBaseid = damage.iElemBaseid;
            this.skill_hit = skill_hit;
        }
    }


    public class FrameShiftSync : FrameSync
    {
        public Hit hit;
        public Vector3 hit_pos;
        public Vector3 dst_pos;
        public DomeUnitCore attacker;

        public FrameShiftSync(int role, uint begin, Hit hit, Vector3 hit_pos, Vector3 dst_pos, DomeUnitCore attacker)
            : base(role, begin)
        {
            actionType = EFrameSyncType.EShift;
            this.hit = hit;
            this.hit_pos = hit_pos;
            this.dst_pos = dst_pos;
            this.attacker = attacker;
        }
    }


    public class FrameMoveSync : FrameSync
    {
        public EMoveType iType;
        public Vector3 startPos;
        public Vector3 goalPos;
        public Vector3 dir;

        #region pure walk
        public float fSpeed;
        #endregion

        /// <summary>
        /// A move always spans exactly one frame from its begin, e.g. begin 40 ends at 41.
        /// </summary>
        public FrameMoveSync(int role, uint begin)
            : base(role, begin)
        {
            actionType = EFrameSyncType.EMove;
            iEndFameno = iBeginFrameo + 1;
        }

        public FrameMoveSync(int role, uint begin, Vector3 start, Vector3 goal, EMoveType type)
            : base(role, begin)
        {
            actionType = EFrameSyncType.EMove;
            iType = type;
            iEndFameno = iBeginFrameo + 1;
            startPos = start;
            goalPos = goal;
        }
    }

    public class FrameTravelSync : FrameSync
    {
        public Vector3 goalPos;
        public Vector3 startPos;
        public float fSpeed;
        public bool isLocalPlayer;
        public bool isAiControl;

        /// <summary>
        /// 人物控制方向
        /// </summary>
        public Vector3 faceDir;
        public bool needToFace;
        /// <summary>
        /// Animation speed and action flag default to 1 when the caller leaves them unset.
        /// </summary>
        public float fAnimationSpeed = 1;
        public byte actionFlag = 1;

        public FrameTravelSync(int role, uint begin) : base(role, begin) 
        {
            actionType = EFrameSyncType.ETravel;
        }
        public FrameTravelSync(int role, uint begin, Vector3 start, Vector3 goal)
            : base(role, begin)
        {
            actionType = EFrameSyncType.ETravel;
            startPos = start;
            goalPos = goal;
        }
    }

    public class FrameDeathSync : FrameSync
    {
        public int iBigType;
        public int iSmallType;
        public int iReliveTime;
        public FrameDeathSync(int role, uint begin)
            : base(role, begin)
        {
            actionType = EFrameSyncType.EDeath;
        }
    }
    public class FrameStatusSync : FrameSync
    {
        public short iStatus;
        public FrameStatusSync(int role, uint begin, short status)
            : base(role, begin)
        {
            iStatus = status;
            actionType = EFrameSyncType.EStatusSync;
        }
    }

	public class FrameRegainResistSync:FrameSync
	{
		public int iResistAfter;
		
		/// <summary>
		/// The value passed as status is stored as the resist value after regain.
		/// </summary>
		public FrameRegainResistSync(int role, uint begin,int status):base(role, begin)
		{
			iResistAfter = status;
			actionType = EFrameSyncType.ERegainResist;
		}
	}

	public class FrameAppendOmniElemSync:FrameSync
	{
		public int iAffairRefid;
		public int iOmniElemId;
        public float fDuration;
		public BaseElem omniElem;

        /// <summary>
        /// The value passed as status is stored as the affair reference id; the element id,
        /// duration and element object are left for the caller to fill.
        /// </summary>
        public FrameAppendOmniElemSync(int role, uint begin, int status)
			:base(role, begin)
		{
			iAffairRefid = status;
			actionType = EFrameSyncType.EAppendOmniElem;
		}
	}

	public class FrameRemoveOmniElemSync:FrameSync{
		public int iAffairRefid;
		/// <summary>
		/// As with the append record, the status argument becomes the affair reference id.
		/// </summary>
		public FrameRemoveOmniElemSync(int role, uint begin, int status)
			:base(role, begin)
		{
			iAffairRefid = status;
			actionType = EFrameSyncType.ERemoveOmniElem;
		}
	}

    public class FrameAISync : FrameSync
    {
        public string strMsg;
        public AiType type;
        public float fDuration;

        /// <summary>
        /// The AI kind comes from the status argument; strMsg and fDuration are left for the
        /// caller.
        /// </summary>
        public FrameAISync(int role, uint begin, AiType status)
            : base(role, begin)
        {
            type = status;
            actionType = EFrameSyncType.EAi;
        }

        /// <summary>
        /// EChat is 0 and EStandy is 1.
        /// </summary>
        public enum AiType : int
        {
            EChat = 0,
            EStandy,
        }
    }

    public class FrameReviveSync : FrameSync
    {
        public byte type;
        public int iCurrHp;
        public FrameReviveSync(int role, uint begin)
            : base(role, begin)
        {
            actionType = EFrameSyncType.ERevive;
        }
    }

    public class FrameEmitSync : FrameSync
    {
        public int iCastId;
        /// <summary>
        /// Short emitter and bullet ids, matching the iEmiterBaseId and iBulletIndex fields of
        /// FrameHitSync.
        /// </summary>
        public short sEmiterBaseId;
        public short sBulletIndex;
        public Vector3 pos;
        public Vector3 dir;

        public FrameEmitSync(int role, uint begin)
            : base(role, begin)
        {
            actionType = EFrameSyncType.EEmit;
        }
    }

    public class FrameAppendBonusSync : FrameSync
    {
        public int iBonusRefid;
        public int iBonusValue;
        public char bonusType;
        public EnumAttrType attrName;
        public FrameAppendBonusSync(int role,uint begin):base(role,begin)
        {
            actionType = EFrameSyncType.EAppendBonus;
        }
    }

    public class FrameRemoveBonusSync : FrameSync
    {
        public int iBonusRefid;
        public FrameRemoveBonusSync(int role, uint begin)
            : base(role, begin)
        {
            actionType = EFrameSyncType.ERemoveBonus;
        }
    }

    public class FrameUpdateDungeonStarSync : FrameSync
    {
        public int iIndex;
        public byte state;
        public FrameUpdateDungeonStarSync(int role, uint begin)
            : base(role, begin)
        {
            actionType = EFrameSyncType.EDungeonStarSync;
        }
    }


}
