/*
 * Holds one combat unit's live and base stats, its active effect instances and its stat bonuses,
 * and computes crit, dodge, defense, elemental and shield damage from them. Stats are plain int
 * fields read and written through GetAttr, SetAttribute and ChangeAttribute. The last two clamp
 * current values and notify CombatAttrChangeDelegate for HP and energy; when IsLocalFuben is true,
 * a change that leaves HP at 0 schedules a death frame. Bonuses are stored by refid, and
 * RecalcAttrBonus rebuilds a live attribute from its base counterpart, so base fields must be set
 * before recalculation. Effects enter through the AttachElem overloads and ElemModify, are keyed
 * by affair refid, and are ticked, reset or finished by Updated, ExitBattle and the one-time
 * cleanup after PlayDie.
 */
using System.Collections.Generic;
using ComponentEngine;
using UnityEngine;

namespace ComponentEngine
{
    /// <summary>
    /// Signature of the listener that SetAttribute and ChangeAttribute fire for HP and energy
    /// types. It receives the unit, the changed attribute and that stat's current/max pair (the HP
    /// pair for HP types, the energy pair for energy types), after the new value is stored.
    /// </summary>
    public delegate void UnitCombatAttrChangeDelegate(DomeUnitCore unit, EnumAttrType attrType, int currValue,
        int maxValue);

    /// <summary>
    /// Entity is cast to DomeUnitCore wherever a listener, death action or effect needs the unit,
    /// so this component only works on entities of that type.
    /// </summary>
    public sealed class CombatPartComponent : DomeComponent, DomeInterface, DomeSceneUpdateEvent
    {
        /// <summary>
        /// Live effect instances keyed by iAffairRefid, with one instance per key. Attaching a
        /// second instance with the same key overlays the first instead of adding another.
        /// </summary>
        private Dictionary<int, ElemImplement> elems =
            new Dictionary<int, ElemImplement>();

        /// <summary>
        /// Scratch list of keys to finish. It is filled while elems is enumerated and emptied
        /// afterwards, because removing from a Dictionary inside its own foreach throws
        /// InvalidOperationException.
        /// </summary>
        private List<int> toRemove = new List<int>();

        /// <summary>
        /// Reusable snapshot of the elems keys for CheckPassivityElem, kept as a field so each
        /// check does not allocate a new list.
        /// </summary>
        private List<int> check_passivity = new List<int>();
        /// <summary>
        /// Called after an effect is added, overlaid or removed, with the instance and whether the
        /// change was an add.
        /// </summary>
        public OnElemModify onElemModify;

        /// <summary>
        /// Live values that the damage methods read; the bonus-capable ones are rebuilt from the
        /// matching iBase/fBase field by RecalcAttrBonus. All are ints even where the name starts
        /// with f, and rates are in thousandths because the code multiplies them by 0.001f.
        /// </summary>
        public int iCurrHp;
        public int iCurrEnergy;
        public int iMaxHp;
        public int iMaxEnergy;
        public int fRecoveryHp;
        public int fRecoveryEnergy;
        public int iMaxAttack;
        public int iMinAttack;
        public int iDefense;
        public int iMagic;
        public int fAttackInterval;
        public int fMoveSpeed;
        public int iPenetrate;
        public int iHit;
        public int iDodge;
        public int iCrit;
        public int fCritHurtRate;
        /// <summary>
        /// The default of 2000 doubles weakness damage: an extra 100 becomes 100 × 2000 × 0.001 =
        /// 200 in CalcExtraAbilityDamage.
        /// </summary>
        public int fWeaknessHurtRate = 2000;
        public int iMitigationRating;
        public int iMetallicityAttack;
        public int iFireAttack;
        public int iAirresAttack;
        public int iWoodAttack;
        public int iSoilAttack;
        public int iMetallicityDefense;
        public int iFireDefense;
        public int iAirresDefense;
        public int iWoodDefense;
        public int iSoilDefense;
        /// <summary>
        /// Compared with 1 to 5 in CalcExtraAbilityDamage: 1 metallicity, 2 wood, 3 airres, 4 fire,
        /// 5 soil. Any other value gives no weakness bonus.
        /// </summary>
        public int iWeakness;

        /// <summary>
        /// Values that bonuses are applied to. RecalcAttrBonus reads these and never the live
        /// fields, so recalculating repeatedly does not compound bonuses.
        /// </summary>
        public int iBaseHp;
        public int iBaseEnergy;
        public int fBaseRecoveryHp;
        public int fBaseRecoveryEnergy;
        public int iBaseMaxAttack;
        public int iBaseMinAttack;
        public int iBaseDefense;
        public int iBaseMagic;
        public int fBaseMoveSpeed = 5;
        public int fBaseAttackInterval;
        public int iBasePenetrate;
        public int iBaseDodge;
        public int iBaseCrit;
        public int fBaseCritHurtRate;
        public int fBaseWeaknessHurtRate = 2000;
        public int iBaseMitigationRating;
        public int iBaseMetallicityAttack;
        public int iBaseFireAttack;
        public int iBaseAirresAttack;
        public int iBaseWoodAttack;
        public int iBaseSoilAttack;
        public int iBaseMetallicityDefense;
        public int iBaseFireDefense;
        public int iBaseAirresDefense;
        public int iBaseWoodDefense;
        public int iBaseSoilDefense;

        /// <summary>
        /// Armor pool. ChangeAttribute ignores armor changes while iMaxArmor is 0 or armor is
        /// broken, and IsBrokenArmor treats a zero maximum as broken.
        /// </summary>
        public int iMaxArmor;
        public int iBaseArmor;
        public int iCurrArmor;
        public float fArmorRecovery;
        /// <summary>
        /// Set when armor reaches 0. It is cleared only by SetAttribute with a positive iCurrArmor
        /// or by PlayRelive.
        /// </summary>
        private bool isBrokenArmor;
        private float fResetTime; //回复被击破状态

        /// <summary>
        /// Both are in thousandths, as CalcFinalSkillCold uses them: fZeroSkillCold is the chance
        /// that a cooldown becomes 0, and fReduceSkillCold is the fraction removed from it.
        /// </summary>
        private float fZeroSkillCold;
        private float fReduceSkillCold;

        public float fChaseRange = 20.0f;
        public float fAlertRange = 10.0f;

        public UnitCombatAttrChangeDelegate CombatAttrChangeDelegate;

        /// <summary>
        /// Active stat bonuses keyed by a caller-chosen refid. Each refid holds at most one bonus,
        /// and a new one with the same refid replaces the old.
        /// </summary>
        private Dictionary<int, Bonus> bonusAttr = new Dictionary<int, Bonus>();
        private int bonusRefidInc = 0;

        /// <summary>
        /// isDead is set by PlayDie. hadHandleDeath false means Updated still owes the one-time
        /// cleanup of effects and bonuses.
        /// </summary>
        public bool isDead;
        public bool hadHandleDeath;

        /// <summary>
        /// Attributes that accept bonuses, each with the values RecalcAttrBonus reads as minimum,
        /// maximum and base attribute. AppendAttrBonus drops any attribute missing here. The rate
        /// stats are clamped to 1000..1000000, so after recalculation they never fall below 1000.
        /// </summary>
        private static Dictionary<EnumAttrType, BonusConf> BonusAttrsConf = new Dictionary<EnumAttrType, BonusConf>()
        {
            {EnumAttrType.iMaxHp, new BonusConf(0, int.MaxValue, EnumAttrType.iBaseHp)},
            {EnumAttrType.iMaxEnergy, new BonusConf(0, int.MaxValue, EnumAttrType.iBaseEnergy)},
            {EnumAttrType.iMinAttack, new BonusConf(0, int.MaxValue, EnumAttrType.iBaseMinAttack)},
            {EnumAttrType.iMaxAttack, new BonusConf(0, int.MaxValue, EnumAttrType.iBaseMaxAttack)},
            {EnumAttrType.iAttack, new BonusConf(0, int.MaxValue, EnumAttrType.iBaseMinAttack)},
            {EnumAttrType.iAirresAttack, new BonusConf(0, int.MaxValue, EnumAttrType.iBaseAirresAttack)},
            {EnumAttrType.iWoodAttack, new BonusConf(0, int.MaxValue, EnumAttrType.iBaseWoodAttack)},
            {EnumAttrType.iMetallicityAttack, new BonusConf(0, int.MaxValue, EnumAttrType.iBaseMetallicityAttack)},
            {EnumAttrType.iFireAttack, new BonusConf(0, int.MaxValue, EnumAttrType.iBaseFireAttack)},
            {EnumAttrType.iSoilAttack, new BonusConf(0, int.MaxValue, EnumAttrType.iBaseSoilAttack)},
            {EnumAttrType.iAirresDefense, new BonusConf(0, int.MaxValue, EnumAttrType.iBaseAirresDefense)},
            {EnumAttrType.iWoodDefense, new BonusConf(0, int.MaxValue, EnumAttrType.iBaseWoodDefense)},
            {EnumAttrType.iMetallicityDefense, new BonusConf(0, int.MaxValue, EnumAttrType.iBaseMetallicityDefense)},
            {EnumAttrType.iFireDefense, new BonusConf(0, int.MaxValue, EnumAttrType.iBaseFireDefense)},
            {EnumAttrType.iSoilDefense, new BonusConf(0, int.MaxValue, EnumAttrType.iBaseSoilDefense)},
            {EnumAttrType.iDefense, new BonusConf(0, int.MaxValue, EnumAttrType.iBaseDefense)},
            {EnumAttrType.iPenetrate, new BonusConf(0, int.MaxValue, EnumAttrType.iBasePenetrate)},
            {EnumAttrType.iCrit, new BonusConf(0, int.MaxValue, EnumAttrType.iBaseCrit)},
            {EnumAttrType.iMagic, new BonusConf(0, int.MaxValue, EnumAttrType.iBaseMagic)},
            {EnumAttrType.iDodge, new BonusConf(0, int.MaxValue, EnumAttrType.iBaseDodge)},
            {EnumAttrType.fMoveSpeed, new BonusConf(1000, 1000000, EnumAttrType.fBaseMoveSpeed)},
            {EnumAttrType.fRecoveryHp, new BonusConf(0, int.MaxValue, EnumAttrType.fBaseRecoveryHp)},
            {EnumAttrType.fRecEnergy, new BonusConf(0, int.MaxValue, EnumAttrType.fBaseRecEnergy)},
            {EnumAttrType.fCritHurtRate, new BonusConf(1000, 1000000, EnumAttrType.fBaseCritHurtRate)},
            {EnumAttrType.fWeaknessRate, new BonusConf(1000, 1000000, EnumAttrType.fBaseWeaknessHurtRate)},
        };

        /// <summary>
        /// Registers with DomeComponentMeta after base activation runs. Deactivated mirrors the
        /// order, unregistering before the base teardown.
        /// </summary>
        public override void Activated()
        {
            base.Activated();
            DomeComponentMeta.RegistryObject(this);
        }

        public override void Deactivated()
        {
            DomeComponentMeta.UnRegistryObject(this);
            base.Deactivated();
        }

        /// <summary>
        /// Fraction of HP left, e.g. 250 of 1000 gives 0.25.
        /// </summary>
        public float CurrHpRatio
        {
            get
            {
                // A zero maximum would make the float division return NaN or infinity, so 0 is
                // returned instead.
                if (iMaxHp == 0)
                {
                    return 0f;
                }
                else
                {
                    return (float) iCurrHp / (float) iMaxHp;
                }
            }
        }

        /// <summary>
        /// Reads any stat by enum through a plain switch. Types without a case, such as iAttack,
        /// fall through to 0 rather than throwing.
        /// </summary>
        public int GetAttr(EnumAttrType type)
        {
            switch (type)
            {
                case EnumAttrType.iCurrHp:
                    return iCurrHp;

                case EnumAttrType.iCurEnergy:
                    return iCurrEnergy;

                case EnumAttrType.iMaxEnergy:
                    return iMaxEnergy;

                case EnumAttrType.iBaseEnergy:
                    return iBaseEnergy;

                case EnumAttrType.iMaxHp:
                    return iMaxHp;

                case EnumAttrType.iBaseHp:
                    return iBaseHp;

                case EnumAttrType.iMaxAttack:
                    return iMaxAttack;

                case EnumAttrType.iBaseMaxAttack:
                    return iBaseMaxAttack;

                case EnumAttrType.iMinAttack:
                    return iMinAttack;

                case EnumAttrType.iBaseMinAttack:
                    return iBaseMinAttack;

                case EnumAttrType.iDefense:
                    return iDefense;

                case EnumAttrType.iBaseDefense:
                    return iBaseDefense;

                case EnumAttrType.iPenetrate:
                    return iPenetrate;

                case EnumAttrType.iBasePenetrate:
                    return iBasePenetrate;

                case EnumAttrType.iCrit:
                    return iCrit;

                case EnumAttrType.iBaseCrit:
                    return iBaseCrit;

                case EnumAttrType.iMagic:
                    return iMagic;

                case EnumAttrType.iBaseMagic:
                    return iBaseMagic;

                case EnumAttrType.iDodge:
                    return iDodge;

                case EnumAttrType.iBaseDodge:
                    return iBaseDodge;

                case EnumAttrType.fRecoveryHp:
                    return fRecoveryHp;

                case EnumAttrType.fBaseRecoveryHp:
                    return fBaseRecoveryHp;

                case EnumAttrType.fRecEnergy:
                    return fRecoveryEnergy;

                case EnumAttrType.fBaseRecEnergy:
                    return fBaseRecoveryEnergy;

                case EnumAttrType.fMoveSpeed:
                    return fMoveSpeed;

                case EnumAttrType.fBaseMoveSpeed:
                    return fBaseMoveSpeed;

                case EnumAttrType.fAttackInterval:
                    return fAttackInterval;

                case EnumAttrType.fBaseAttackInterval:
                    return fBaseAttackInterval;

                case EnumAttrType.fCritHurtRate:
                    return fCritHurtRate;

                case EnumAttrType.fBaseCritHurtRate:
                    return fBaseCritHurtRate;

                case EnumAttrType.fWeaknessRate:
                    return fWeaknessHurtRate;

                case EnumAttrType.fBaseWeaknessHurtRate:
                    return fBaseWeaknessHurtRate;

                case EnumAttrType.iMitigationRating:
                    return iMitigationRating;

                case EnumAttrType.iBaseMitigationRating:
                    return iBaseMitigationRating;

                case EnumAttrType.iMetallicityAttack:
                    return iMetallicityAttack;

                case EnumAttrType.iBaseMetallicityAttack:
                    return iBaseMetallicityAttack;

                case EnumAttrType.iFireAttack:
                    return iFireAttack;

                case EnumAttrType.iBaseFireAttack:
                    return iBaseFireAttack;

                case EnumAttrType.iAirresAttack:
                    return iAirresAttack;

                case EnumAttrType.iBaseAirresAttack:
                    return iBaseAirresAttack;

                case EnumAttrType.iWoodAttack:
                    return iWoodAttack;

                case EnumAttrType.iBaseWoodAttack:
                    return iBaseWoodAttack;

                case EnumAttrType.iSoilAttack:
                    return iSoilAttack;

                case EnumAttrType.iBaseSoilAttack:
                    return iBaseSoilAttack;

                case EnumAttrType.iMetallicityDefense:
                    return iMetallicityDefense;

                case EnumAttrType.iBaseMetallicityDefense:
                    return iBaseMetallicityDefense;

                case EnumAttrType.iFireDefense:
                    return iFireDefense;

                case EnumAttrType.iBaseFireDefense:
                    return iBaseFireDefense;

                case EnumAttrType.iAirresDefense:
                    return iAirresDefense;

                case EnumAttrType.iBaseAirresDefense:
                    return iBaseAirresDefense;

                case EnumAttrType.iWoodDefense:
                    return iWoodDefense;

                case EnumAttrType.iBaseWoodDefense:
                    return iBaseWoodDefense;

                case EnumAttrType.iSoilDefense:
                    return iSoilDefense;

                case EnumAttrType.iBaseSoilDefense:
                    return iBaseSoilDefense;

                case EnumAttrType.iCurrArmor:
                    return iCurrArmor;

                case EnumAttrType.iMaxArmor:
                    return iMaxArmor;
            }

            // Callers cannot tell this fallback from a stat that really is 0.
            return 0;
        }

        /// <summary>
        /// Overwrites one stat. Unlike ChangeAttribute, it does not clamp current HP or energy to
        /// their maximums, and it fires the listener even when the value is unchanged. Types
        /// without a case are silently ignored.
        /// </summary>
        public void SetAttribute(EnumAttrType type, int value)
        {
            // Every stat is floored at 0 here, so SetAttribute never stores a negative value; -30
            // becomes 0.
            if (value < 0)
            {
                value = 0;
            }

            switch (type)
            {
                case EnumAttrType.iCurrHp:
                    this.iCurrHp = value;
                    // The listener gets the value already stored, paired with the current maximum,
                    // so handlers see the same numbers as the fields.
                    if (CombatAttrChangeDelegate != null)
                    {
                        CombatAttrChangeDelegate((DomeUnitCore) Entity, type, iCurrHp, iMaxHp);
                    }

                    break;

                case EnumAttrType.iCurEnergy:
                    this.iCurrEnergy = value;
                    if (CombatAttrChangeDelegate != null)
                    {
                        CombatAttrChangeDelegate((DomeUnitCore) Entity, type, iCurrEnergy, iMaxEnergy);
                    }

                    break;

                case EnumAttrType.iMaxEnergy:
                    this.iMaxEnergy = value;
                    if (CombatAttrChangeDelegate != null)
                    {
                        CombatAttrChangeDelegate((DomeUnitCore) Entity, type, iCurrEnergy, iMaxEnergy);
                    }

                    break;

                case EnumAttrType.iMaxHp:
                    this.iMaxHp = value;
                    if (CombatAttrChangeDelegate != null)
                    {
                        CombatAttrChangeDelegate((DomeUnitCore) Entity, type, iCurrHp, iMaxHp);
                    }

                    break;

                case EnumAttrType.iMaxAttack:
                    this.iMaxAttack = value;
                    break;

                case EnumAttrType.iMinAttack:
                    this.iMinAttack = value;
                    break;

                case EnumAttrType.iDefense:
                    this.iDefense = value;
                    break;

                case EnumAttrType.iPenetrate:
                    this.iPenetrate = value;
                    break;

                case EnumAttrType.iCrit:
                    this.iCrit = value;
                    break;

                case EnumAttrType.iMagic:
                    this.iMagic = value;
                    break;

                case EnumAttrType.iDodge:
                    this.iDodge = value;
                    break;

                case EnumAttrType.fRecoveryHp:
                    this.fRecoveryHp = value;
                    break;

                case EnumAttrType.fRecEnergy:
                    this.fRecoveryEnergy = value;
                    break;

                case EnumAttrType.iMitigationRating:
                    this.iMitigationRating = value;
                    break;

                case EnumAttrType.iMetallicityAttack:
                    this.iMetallicityAttack = value;
                    break;

                case EnumAttrType.iFireAttack:
                    this.iFireAttack = value;
                    break;

                case EnumAttrType.iAirresAttack:
                    this.iAirresAttack = value;
                    break;

                case EnumAttrType.iWoodAttack:
                    this.iWoodAttack = value;
                    break;

                case EnumAttrType.iSoilAttack:
                    this.iSoilAttack = value;
                    break;

                case EnumAttrType.iMetallicityDefense:
                    this.iMetallicityDefense = value;
                    break;

                case EnumAttrType.iFireDefense:
                    this.iFireDefense = value;
                    break;

                case EnumAttrType.iAirresDefense:
                    this.iAirresDefense = value;
                    break;

                case EnumAttrType.iWoodDefense:
                    this.iWoodDefense = value;
                    break;

                case EnumAttrType.iSoilDefense:
                    this.iSoilDefense = value;
                    break;

                // The new speed is also passed to Entity.Position.SetMoveSpeed, so movement picks
                // it up; ChangeAttribute does the same for deltas.
                case EnumAttrType.fMoveSpeed:
                    this.fMoveSpeed = value;
                    this.Entity.Position.SetMoveSpeed(this.fMoveSpeed);
                    break;

                case EnumAttrType.fAttackInterval:
                    this.fAttackInterval = value;
                    break;

                case EnumAttrType.fCritHurtRate:
                    this.fCritHurtRate = value;
                    break;

                case EnumAttrType.fWeaknessRate:
                    this.fWeaknessHurtRate = value;
                    break;

                // Armor is clamped into 0..iMaxArmor. Reaching 0 marks it broken and zeroes
                // fResetTime, and any positive value clears the broken flag; this and PlayRelive
                // are the only ways to repair broken armor.
                case EnumAttrType.iCurrArmor:
                    iCurrArmor = value;
                    iCurrArmor = Mathf.Clamp(iCurrArmor, 0, iMaxArmor);
                    if (iCurrArmor <= 0)
                    {
                        isBrokenArmor = true;
                        fResetTime = 0;
                    }
                    else
                    {
                        isBrokenArmor = false;
                    }

                    break;

                case EnumAttrType.iMaxArmor:
                    this.iMaxArmor = value;
                    break;

                case EnumAttrType.iBaseHp:
                    this.iBaseHp = value;
                    break;

                case EnumAttrType.iBaseEnergy:
                    this.iBaseEnergy = value;
                    break;

                case EnumAttrType.iBaseMaxAttack:
                    this.iBaseMaxAttack = value;
                    break;

                case EnumAttrType.iBaseMinAttack:
                    this.iBaseMinAttack = value;
                    break;

                case EnumAttrType.iBaseDefense:
                    this.iBaseDefense = value;
                    break;

                case EnumAttrType.iBasePenetrate:
                    this.iBasePenetrate = value;
                    break;

                case EnumAttrType.iBaseCrit:
                    this.iBaseCrit = value;
                    break;

                case EnumAttrType.iBaseDodge:
                    this.iBaseDodge = value;
                    break;

                case EnumAttrType.fBaseRecoveryHp:
                    this.fBaseRecoveryHp = value;
                    break;

                case EnumAttrType.fBaseRecEnergy:
                    this.fBaseRecoveryEnergy = value;
                    break;

                case EnumAttrType.fBaseMoveSpeed:
                    this.fBaseMoveSpeed = value;
                    break;

                case EnumAttrType.fBaseAttackInterval:
                    this.fBaseAttackInterval = value;
                    break;

                case EnumAttrType.fBaseCritHurtRate:
                    this.fBaseCritHurtRate = value;
                    break;

                case EnumAttrType.fBaseWeaknessHurtRate:
                    this.fBaseWeaknessHurtRate = value;
                    break;

                case EnumAttrType.iBaseMitigationRating:
                    this.iBaseMitigationRating = value;
                    break;

                case EnumAttrType.iBaseMetallicityAttack:
                    this.iBaseMetallicityAttack = value;
                    break;

                case EnumAttrType.iBaseFireAttack:
                    this.iBaseFireAttack = value;
                    break;

                case EnumAttrType.iBaseAirresAttack:
                    this.iBaseAirresAttack = value;
                    break;

                case EnumAttrType.iBaseWoodAttack:
                    this.iBaseWoodAttack = value;
                    break;

                case EnumAttrType.iBaseSoilAttack:
                    this.iBaseSoilAttack = value;
                    break;

                case EnumAttrType.iBaseMetallicityDefense:
                    this.iBaseMetallicityDefense = value;
                    break;

                case EnumAttrType.iBaseFireDefense:
                    this.iBaseFireDefense = value;
                    break;

                case EnumAttrType.iBaseAirresDefense:
                    this.iBaseAirresDefense = value;
                    break;

                case EnumAttrType.iBaseWoodDefense:
                    this.iBaseWoodDefense = value;
                    break;

                case EnumAttrType.iBaseSoilDefense:
                    this.iBaseSoilDefense = value;
                    break;
            }
        }

        /// <summary>
        /// Adds a signed delta to one stat. Current HP, energy and armor are clamped into 0..max;
        /// other stats are not clamped and may go negative. crit_rate only affects the death sync's
        /// iSmallType.
        /// </summary>
        public void ChangeAttribute(EnumAttrType type, int value, bool crit_rate = false)
        {
            // A zero delta returns before anything else, so no listener fires and no death check
            // runs.
            if (value == 0)
            {
                return;
            }

            switch (type)
            {
                case EnumAttrType.iCurrHp:
                    // e.g. HP 80 of 100 with value -120 gives -40, clamped to 0; value +50 gives
                    // 130, clamped to 100.
                    this.iCurrHp += value;
                    this.iCurrHp = Mathf.Clamp(iCurrHp, 0, iMaxHp);
                    if (CombatAttrChangeDelegate != null)
                    {
                        CombatAttrChangeDelegate((DomeUnitCore) Entity, type, iCurrHp, iMaxHp);
                    }

                    // Death is raised here only when IsLocalFuben is true. Any nonzero change that
                    // leaves HP at 0, including further damage to a unit already at 0, dispatches
                    // another death sync.
                    if (DomeSceneCore.Instance.IsLocalFuben)
                    {
                        if (iCurrHp <= 0)
                        {
                            // Death is scheduled three frames after iCurrSelfFrameNumber rather
                            // than applied at once, and the action goes through DoAction on the
                            // unit with the scene instance.
                            FrameDeathSync pDeathSync =
                                new FrameDeathSync(Entity.iRealId,
                                    (uint) (DomeSceneCore.Instance.iCurrSelfFrameNumber + 3));
                            pDeathSync.iBigType = 1;
                            // iSmallType is 1 when the hit was flagged crit_rate and 0 otherwise;
                            // towers are always given 1.
                            pDeathSync.iSmallType = crit_rate ? 1 : 0;
                            if (Entity.uType == EUnitType.ETower)
                            {
                                pDeathSync.iSmallType = 1;
                            }

                            ((DomeUnitCore) Entity).DoAction(pDeathSync, DomeSceneCore.Instance);
                        }
                    }

                    break;

                case EnumAttrType.iCurEnergy:
                    this.iCurrEnergy += value;
                    this.iCurrEnergy = Mathf.Clamp(iCurrEnergy, 0, iMaxEnergy);
                    if (CombatAttrChangeDelegate != null)
                    {
                        CombatAttrChangeDelegate((DomeUnitCore) Entity, type, iCurrEnergy, iMaxEnergy);
                    }

                    break;

                case EnumAttrType.iMaxEnergy:
                    // Changing the maximum clamps current energy under the new cap, e.g. 90 of 100
                    // with value -30 leaves 70 of 70. A larger cap does not raise the current
                    // value.
                    this.iMaxEnergy += value;
                    this.iCurrEnergy = Mathf.Clamp(iCurrEnergy, 0, iMaxEnergy);
                    if (CombatAttrChangeDelegate != null)
                    {
                        CombatAttrChangeDelegate((DomeUnitCore) Entity, type, iCurrEnergy, iMaxEnergy);
                    }

                    break;

                case EnumAttrType.iMaxHp:
                    // Works like the energy case: lowering max HP trims current HP, and raising it
                    // leaves current HP unchanged.
                    this.iMaxHp += value;
                    this.iCurrHp = Mathf.Clamp(iCurrHp, 0, iMaxHp);
                    if (CombatAttrChangeDelegate != null)
                    {
                        CombatAttrChangeDelegate((DomeUnitCore) Entity, type, iCurrHp, iMaxHp);
                    }

                    break;

                case EnumAttrType.iMaxAttack:
                    this.iMaxAttack += value;
                    break;

                case EnumAttrType.iMinAttack:
                    this.iMinAttack += value;
                    break;

                case EnumAttrType.iDefense:
                    this.iDefense += value;
                    break;

                case EnumAttrType.iPenetrate:
                    this.iPenetrate += value;
                    break;

                case EnumAttrType.iCrit:
                    this.iCrit += value;
                    break;

                case EnumAttrType.iMagic:
                    this.iMagic += value;
                    break;

                case EnumAttrType.iDodge:
                    this.iDodge += value;
                    break;

                case EnumAttrType.fRecoveryHp:
                    this.fRecoveryHp += value;
                    break;

                case EnumAttrType.fRecEnergy:
                    this.fRecoveryEnergy += value;
                    break;

                case EnumAttrType.fMoveSpeed:
                    this.fMoveSpeed += value;
                    this.Entity.Position.SetMoveSpeed(this.fMoveSpeed);
                    break;

                case EnumAttrType.fAttackInterval:
                    this.fAttackInterval += value;
                    break;

                case EnumAttrType.fCritHurtRate:
                    this.fCritHurtRate += value;
                    break;

                case EnumAttrType.fWeaknessRate:
                    this.fWeaknessHurtRate += value;
                    break;

                case EnumAttrType.iMitigationRating:
                    this.iMitigationRating += value;
                    break;

                case EnumAttrType.iMetallicityAttack:
                    this.iMetallicityAttack += value;
                    break;

                case EnumAttrType.iFireAttack:
                    this.iFireAttack += value;
                    break;

                case EnumAttrType.iAirresAttack:
                    this.iAirresAttack += value;
                    break;

                case EnumAttrType.iWoodAttack:
                    this.iWoodAttack += value;
                    break;

                case EnumAttrType.iSoilAttack:
                    this.iSoilAttack += value;
                    break;

                case EnumAttrType.iMetallicityDefense:
                    this.iMetallicityDefense += value;
                    break;

                case EnumAttrType.iFireDefense:
                    this.iFireDefense += value;
                    break;

                case EnumAttrType.iAirresDefense:
                    this.iAirresDefense += value;
                    break;

                case EnumAttrType.iWoodDefense:
                    this.iWoodDefense += value;
                    break;

                case EnumAttrType.iSoilDefense:
                    this.iSoilDefense += value;
                    break;

                case EnumAttrType.iBaseHp:
                    this.iBaseHp += value;
                    break;

                case EnumAttrType.iBaseEnergy:
                    this.iBaseEnergy += value;
                    break;

                case EnumAttrType.iBaseMaxAttack:
                    this.iBaseMaxAttack += value;
                    break;

                case EnumAttrType.iBaseMinAttack:
                    this.iBaseMinAttack += value;
                    break;

                case EnumAttrType.iBaseDefense:
                    this.iBaseDefense += value;
                    break;

                case EnumAttrType.iBasePenetrate:
                    this.iBasePenetrate += value;
                    break;

                case EnumAttrType.iBaseCrit:
                    this.iBaseCrit += value;
                    break;

                case EnumAttrType.iBaseDodge:
                    this.iBaseDodge += value;
                    break;

                case EnumAttrType.fBaseRecoveryHp:
                    this.fBaseRecoveryHp += value;
                    break;

                case EnumAttrType.fBaseRecEnergy:
                    this.fBaseRecoveryEnergy += value;
                    break;

                case EnumAttrType.fBaseMoveSpeed:
                    this.fBaseMoveSpeed += value;
                    break;

                case EnumAttrType.fBaseAttackInterval:
                    this.fBaseAttackInterval += value;
                    break;

                case EnumAttrType.fBaseCritHurtRate:
                    this.fBaseCritHurtRate += value;
                    break;

                case EnumAttrType.fBaseWeaknessHurtRate:
                    this.fBaseWeaknessHurtRate += value;
                    break;

                case EnumAttrType.iBaseMitigationRating:
                    this.iBaseMitigationRating += value;
                    break;

                case EnumAttrType.iBaseMetallicityAttack:
                    this.iBaseMetallicityAttack += value;
                    break;

                case EnumAttrType.iBaseFireAttack:
                    this.iBaseFireAttack += value;
                    break;

                case EnumAttrType.iBaseAirresAttack:
                    this.iBaseAirresAttack += value;
                    break;

                case EnumAttrType.iBaseWoodAttack:
                    this.iBaseWoodAttack += value;
                    break;

                case EnumAttrType.iBaseSoilAttack:
                    this.iBaseSoilAttack += value;
                    break;

                case EnumAttrType.iBaseMetallicityDefense:
                    this.iBaseMetallicityDefense += value;
                    break;

                case EnumAttrType.iBaseFireDefense:
                    this.iBaseFireDefense += value;
                    break;

                case EnumAttrType.iBaseAirresDefense:
                    this.iBaseAirresDefense += value;
                    break;

                case EnumAttrType.iBaseWoodDefense:
                    this.iBaseWoodDefense += value;
                    break;

                case EnumAttrType.iBaseSoilDefense:
                    this.iBaseSoilDefense += value;
                    break;

                // Armor deltas are dropped while iMaxArmor is 0 or armor is broken. Positive
                // repairs therefore do nothing until SetAttribute or PlayRelive clears the flag.
                case EnumAttrType.iCurrArmor:
                    if (iMaxArmor == 0 || isBrokenArmor)
                    {
                        return;
                    }

                    iCurrArmor += value;
                    iCurrArmor = Mathf.Clamp(iCurrArmor, 0, iMaxArmor);
                    if (iCurrArmor <= 0)
                    {
                        isBrokenArmor = true;
                        fResetTime = 0;
                    }

                    break;
            }
        }

        /// <summary>
        /// Clears combat state on leaving battle. Effects whose reset returns true are finished and
        /// removed, and every bonus is dropped, which returns bonused stats to their clamped base
        /// values.
        /// </summary>
        public void ExitBattle()
        {
            ResetAllElems();
            RemoveAllBonus();
        }

        /// <summary>
        /// Offers a trigger event to every active effect by calling check with the trigger type,
        /// attacker, target and optional parameters.
        /// </summary>
        public void CheckPassivityElem(ElemTriggerType Type, DomeUnitCore attack, DomeUnitCore target,
            object[] parms = null)
        {
            if (elems.Count < 0)
            {
                return;
            }

            // The loop walks a copy of the keys, so changes to elems during a check call do not
            // invalidate the enumeration.
            check_passivity.Clear();
            check_passivity.AddRange(elems.Keys);
            foreach (int i in check_passivity)
            {
                elems[i].check(Type, attack, target, parms);
            }
        }

        /// <summary>
        /// 通过hit(含多个elem)直接添加效果
        /// </summary>
        public void AttachElem(Hit hit, uint beginFrameo, DomeUnitCore attacker = null, SkillHelper skill = null,
            Bullet bullet = null)
        {
            // Whole hits are applied only when IsLocalFuben is true. The single-elem overloads
            // below do not check this flag.
            if (hit == null || !DomeSceneCore.Instance.IsLocalFuben)
            {
                return;
            }

            // Each elem of the hit goes through the BaseElem overload with the same frame,
            // attacker, skill and bullet.
            for (int i = 0; i < hit.elems.Count; i++)
            {
                AttachElem(hit.elems[i], beginFrameo, attacker, skill, bullet);
            }
        }

        /// <summary>
        /// 通过BaseElem对象添加效果
        /// </summary>
        public void AttachElem(BaseElem elem, uint begion_fremeo, DomeUnitCore attacker = null,
            SkillHelper skill = null,
            Bullet bullet = null)
        {
            if (elem == null)
            {
                return;
            }

            // CreateImplemention builds an instance aimed at this unit. The implicit bool test on
            // the result skips elems that produce no instance.
            ElemImplement impl_elem = elem.CreateImplemention(begion_fremeo, attacker, (DomeUnitCore) Entity, skill,
                bullet);
            if (impl_elem)
            {
                if (skill != null)
                {
                    // With a skill, the key becomes skill_id + baseid, e.g. 1000 + 5 = 1005.
                    // Reapplying the same skill's elem then overlays the existing instance.
                    // Without a skill, the key is whatever CreateImplemention set.
                    impl_elem.iAffairRefid = skill.skill_id + elem.baseid;
                }

                ElemModify(impl_elem, true);
            }
        }

        /// <summary>
        /// 给指定skill_id添加BaseElem的效果，用来表示技能为同一种类，效果
        /// </summary>
        public void AttachElem(BaseElem elem, uint begion_fremeo, int skill_id, DomeUnitCore attacker = null)
        {
            if (elem == null)
            {
                return;
            }

            ElemImplement impl_elem = elem.CreateImplemention(begion_fremeo, attacker, (DomeUnitCore) Entity, null,
                null);
            if (impl_elem)
            {
                // Uses the same keying with an explicit skill_id, so effects grouped under one id
                // stack on a single instance.
                impl_elem.iAffairRefid = skill_id + elem.baseid;
                ElemModify(impl_elem, true);
            }
        }

        /// <summary>
        /// 直接传入ElemImplement对象添加效果
        /// </summary>
        public void AttachElem(ElemImplement elem)
        {
            // The instance must already carry its iAffairRefid, because it goes straight to
            // ElemModify without CreateImplemention.
            if (elem == null)
            {
                return;
            }

            ElemModify(elem, true);
        }

        /// <summary>
        /// Asks each effect to reset. Those returning true are finished and removed in a second
        /// pass after the enumeration ends; the rest stay.
        /// </summary>
        private void ResetAllElems()
        {
            if (elems.Count > 0)
            {
                foreach (var kv in elems)
                {
                    if (kv.Value.reset())
                    {
                        toRemove.Add(kv.Key);
                    }
                }

                if (toRemove.Count > 0)
                {
                    for (int i = 0; i < toRemove.Count; i++)
                    {
                        ElemModify(elems[toRemove[i]], false);
                    }

                    toRemove.Clear();
                }
            }
        }

        /// <summary>
        /// 移除指定的效果
        /// </summary>
        /// <param name="afair_id"></param>
        public void RemoveElem(int afair_id)
        {
            // Unknown ids are ignored. A found effect is finished and the listener is notified
            // through ElemModify.
            if (elems.ContainsKey(afair_id))
            {
                ElemModify(elems[afair_id], false);
            }
        }
        /// <summary>
        /// 添加新的效果实例，如果已存在，只叠加效果。
        /// </summary>
        /// <param name="elem">添加的效果实例</param>
        /// <param name="add">是否添加</param>
        public void ElemModify(ElemImplement elem, bool add)
        {
            // Central add/remove path; every attach, reset, update and removal route in this class
            // ends here.
            if (add)
            {
                // When the key already exists, the passed instance is never started or stored.
                // Only its overlay_parms are merged into the existing instance, and the listener
                // receives the existing instance rather than the passed one.
                if (elems.ContainsKey(elem.iAffairRefid))
                {
                    elems[elem.iAffairRefid].overlay(elem.overlay_parms);
                    if (onElemModify != null)
                    {
                        onElemModify(elems[elem.iAffairRefid], add);
                        return;
                    }
                }
                else
                {
                    // A new effect is started before it is stored, so start runs before the effect
                    // appears in elems.
                    elem.start();
                    elems.Add(elem.iAffairRefid, elem);
                }
            }
            else
            {
                // Removal finishes the effect, then drops its key. The instance passed must be the
                // one stored under its iAffairRefid; every caller here takes it from elems.
                elem.finish();
                elems.Remove(elem.iAffairRefid);
            }

            if (onElemModify != null)
            {
                onElemModify(elem, add);
            }
        }

        /// <summary>
        /// Marks the unit dead and zeroes HP and energy through SetAttribute, so listeners fire but
        /// no death sync is raised. Updated performs the effect and bonus cleanup on its next run.
        /// </summary>
        public void PlayDie()
        {
            isDead = true;
            hadHandleDeath = false;
            SetAttribute(EnumAttrType.iCurrHp, 0);
            SetAttribute(EnumAttrType.iCurEnergy, 0);
        }

        /// <summary>
        /// Revives by adding to the current values rather than setting them. After PlayDie, HP and
        /// energy are 0, so a full add refills them and the clamp caps them at max. With free, the
        /// add is half, truncated: iMaxHp 999 gives 499. hadHandleDeath is set true so Updated
        /// skips the death cleanup.
        /// </summary>
        public void PlayRelive(bool free = false)
        {
            isDead = false;
            hadHandleDeath = true;
            ChangeAttribute(EnumAttrType.iCurrHp, free? (int)(iMaxHp * 0.5f) : iMaxHp);
            ChangeAttribute(EnumAttrType.iCurEnergy, free? (int)(iMaxEnergy * 0.5f) : iMaxEnergy);
            // The broken flag is cleared first because ChangeAttribute ignores armor while it is
            // broken. In this order, armor is refilled to iMaxArmor.
            isBrokenArmor = false;
            ChangeAttribute(EnumAttrType.iCurrArmor, iMaxArmor);
        }

        /// <summary>
        /// Returns the cooldown to use: 0 with probability fZeroSkillCold/1000, otherwise the input
        /// scaled down by fReduceSkillCold/1000.
        /// </summary>
        public float CalcFinalSkillCold(float coldTime)
        {
            // e.g. fZeroSkillCold 250 skips the cooldown about one time in four.
            float rand = Random.value;
            if (rand < fZeroSkillCold * 0.001f)
            {
                return 0;
            }

            // e.g. fReduceSkillCold 300 turns 10 into 7. Values above 1000 would make the result
            // negative, so it is floored at 0 below.
            coldTime *= 1f - fReduceSkillCold * 0.001f;
            if (coldTime < 0)
            {
                coldTime = 0;
            }

            return coldTime;
        }

        /// <summary>
        /// Compares this unit's iDodge, in thousandths, with a random value in 0..1 supplied by the
        /// caller; iDodge 150 dodges when rand &lt; 0.15. A null attacker returns false.
        /// </summary>
        public bool ShouldDodge(CombatPartComponent attacker, float rand)
        {
            if (attacker == null)
            {
                return false;
            }

            return rand < iDodge * 0.001f;
        }

        /// <summary>
        /// Rolls a crit with chance iCrit/1000 using this unit's stats and scales elem_damage in
        /// place. criti_factor returns the factor used; 1000 means no crit.
        /// </summary>
        public void CalcBaseDamage(ref float criti_factor, ref int elem_damage, CombatPartComponent target,
            int skill_type)
        {
            criti_factor = 1000.0f;
            float rand = Random.value;
            if (rand < iCrit * 0.001f)
            {
                criti_factor = fCritHurtRate;
            }

            // e.g. elem_damage 200 with fCritHurtRate 1500 becomes 300. The result is floored at
            // 1, so 0 damage in comes out as 1.
            elem_damage = System.Math.Max(1, (int) (elem_damage * (criti_factor * 0.001f)));
        }

        /// <summary>
        /// Passes the damage through each shield effect in dictionary order, and each CheckShield
        /// lowers final_damage by reference. Once the damage reaches 0, the remaining shields are
        /// not consulted.
        /// </summary>
        public void CalcShieldDamage(ref int final_damage, DomeUnitCore attack)
        {
            if (elems.Count > 0)
            {
                foreach (var item in elems)
                {
                    if (item.Value is ShieldElemImplement)
                    {
                        ((ShieldElemImplement) item.Value).CheckShield(ref final_damage, attack);
                        if (final_damage == 0)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mitigates damage on this unit. For any skill_type other than 2, the defense rate is
        /// (iDefense − attacker.iPenetrate) / (iDefense + attacker.iMitigationRating), floored at
        /// 0. Defense 100, mitigation 100 and penetrate 20 give 80/200 = 0.4, so 500 damage becomes
        /// 300. Both branches return at least 1.
        /// </summary>
        public int CalcFinalDamage(CombatPartComponent attacker, int damage_point, int skill_type)
        {
            if (skill_type != 2)
            {
                int defense_base = iDefense + attacker.iMitigationRating;
                // A zero denominator means no defense, so the rate is 0 instead of a division by
                // zero.
                float actual_defense_rate = defense_base == 0
                    ? 0f
                    : ((float) (this.iDefense - attacker.iPenetrate)) / defense_base;
                // Penetration above defense gives a negative rate, which is floored at 0 so
                // penetration never raises damage above damage_point.
                actual_defense_rate = Mathf.Max(0, actual_defense_rate);
                return Mathf.Max(1, (int) (damage_point * (1.0f - actual_defense_rate)));
            }
            else
            {
                // skill_type 2 subtracts all five elemental defenses flat. 100 damage against
                // defenses totalling 30 gives 70, and totals above the damage give 1.
                return Mathf.Max(1,
                    damage_point - iMetallicityDefense - iAirresDefense - iFireDefense - iWoodDefense - iSoilDefense);
            }
        }

        /// <summary>
        /// Sums, for each of the five elements, how far the attacker's attack exceeds this unit's
        /// defense. The element matching iWeakness is multiplied by the attacker's
        /// fWeaknessHurtRate in thousandths. Fire attack 150 against fire defense 50 with iWeakness
        /// 4 and rate 2000 gives 200; with iWeakness 1 it gives 100.
        /// </summary>
        public int CalcExtraAbilityDamage(CombatPartComponent attacker)
        {
            int extra_damage = 0;
            int extra_ability = Mathf.Max(0, attacker.iMetallicityAttack - this.iMetallicityDefense);
            if (extra_ability > 0)
            {
                // Truncation to int happens per element, before the amounts are summed.
                extra_damage += (this.iWeakness == 1) ? (int) (extra_ability * attacker.fWeaknessHurtRate * 0.001f) : extra_ability;
            }

            extra_ability = Mathf.Max(0, attacker.iWoodAttack - this.iWoodDefense);
            if (extra_ability > 0)
            {
                extra_damage += (this.iWeakness == 2) ? (int) (extra_ability * attacker.fWeaknessHurtRate * 0.001f) : extra_ability;
            }

            extra_ability = Mathf.Max(0, attacker.iAirresAttack - this.iAirresDefense);
            if (extra_ability > 0)
            {
                extra_damage += (this.iWeakness == 3) ? (int) (extra_ability * attacker.fWeaknessHurtRate * 0.001f) : extra_ability;
            }

            extra_ability = Mathf.Max(0, attacker.iFireAttack - this.iFireDefense);
            if (extra_ability > 0)
            {
                extra_damage += (this.iWeakness == 4) ? (int) (extra_ability * attacker.fWeaknessHurtRate * 0.001f) : extra_ability;
            }

            extra_ability = Mathf.Max(0, attacker.iSoilAttack - this.iSoilDefense);
            if (extra_ability > 0)
            {
                extra_damage += (this.iWeakness == 5) ? (int) (extra_ability * attacker.fWeaknessHurtRate * 0.001f) : extra_ability;
            }

            return extra_damage;
        }

        /// <summary>
        /// Per-frame tick. A dead unit runs its cleanup once, on the first update after PlayDie.
        /// </summary>
        public void Updated(DomeSceneCore scene)
        {
            if (isDead)
            {
                if (!hadHandleDeath)
                {
                    // Effects are reset before bonuses are dropped. The flag then stops the
                    // cleanup from repeating until PlayDie clears it again.
                    ResetAllElems();
                    RemoveAllBonus();
                    hadHandleDeath = true;
                }

                // While dead, this early return also skips effect updates and removals until
                // PlayRelive clears isDead.
                return;
            }

            if (elems.Count > 0)
            {
                foreach (var kv in elems)
                {
                    // IsDone is checked first, so a finished effect is removed without another
                    // update. An update returning true, stepped by Time.deltaTime, also marks the
                    // effect for removal.
                    if (kv.Value.IsDone || kv.Value.update(Time.deltaTime))
                    {
                        toRemove.Add(kv.Key);
                    }
                }

                // Removal waits until the foreach ends because ElemModify removes from elems,
                // which would invalidate the running enumerator.
                if (toRemove.Count > 0)
                {
                    for (int i = 0; i < toRemove.Count; i++)
                    {
                        ElemModify(elems[toRemove[i]], false);
                    }

                    toRemove.Clear();
                }
            }
        }

        /// <summary>
        /// True both when armor is flagged broken and when the unit has no armor pool at all.
        /// </summary>
        public bool IsBrokenArmor
        {
            get { return iMaxArmor == 0 || isBrokenArmor; }
        }

        /// <summary>
        /// Stores one bonus. bonus_type '*' scales in thousandths and '+' adds a flat amount; any
        /// other char is stored but ignored by RecalcAttrBonus. Attributes missing from
        /// BonusAttrsConf are dropped.
        /// </summary>
        public void AppendAttrBonus(int refid, EnumAttrType attr_name, int bonus_value, char bonus_type,
            bool init = false)
        {
            if (!BonusAttrsConf.ContainsKey(attr_name))
            {
                return;
            }

            Bonus bonus = new Bonus();
            bonus.iRefid = refid;
            bonus.attrName = attr_name;
            bonus.iValue = bonus_value;
            bonus.bType = bonus_type;
            // A repeated refid replaces the earlier bonus rather than stacking with it.
            if (bonusAttr.ContainsKey(refid))
            {
                bonusAttr[refid] = bonus;
            }
            else
            {
                bonusAttr.Add(refid, bonus);
            }

            // With init, the bonus is only stored. The live value stays unchanged until
            // RecalcAttrBonus or RecalcAllAttrBouns runs, so several bonuses can be loaded and
            // applied in one pass.
            if (init)
            {
                return;
            }

            RecalcAttrBonus(attr_name);
        }

        /// <summary>
        /// Drops every bonus, then recalculates each affected attribute, which returns it to its
        /// base value clamped to the configured range.
        /// </summary>
        public void RemoveAllBonus()
        {
            // Attribute names are gathered before Clear because the entries holding attrName are
            // gone afterwards. An attribute with several bonuses is recalculated more than once,
            // with the same result each time.
            List<EnumAttrType> delte_attr = new List<EnumAttrType>();
            foreach (var kv in bonusAttr)
            {
                delte_attr.Add(kv.Value.attrName);
            }

            bonusAttr.Clear();
            for (int i = 0; i < delte_attr.Count; i++)
            {
                RecalcAttrBonus(delte_attr[i]);
            }
        }

        /// <summary>
        /// Removes one bonus and rebuilds only the attribute it targeted. An unknown refid does
        /// nothing.
        /// </summary>
        public void RemoveAttrBonus(int bonus_refid)
        {
            if (bonusAttr.ContainsKey(bonus_refid))
            {
                EnumAttrType attr_name = bonusAttr[bonus_refid].attrName;
                bonusAttr.Remove(bonus_refid);
                RecalcAttrBonus(attr_name);
            }
        }

        /// <summary>
        /// Rebuilds one live attribute as (base × positive multipliers + flat sum) × negative
        /// multipliers, clamped to the configured range. From base 1000, bonuses '*' 200, '*' −100
        /// and '+' 50 give (1000 × 1.2 + 50) × 0.9 = 1125.
        /// </summary>
        private void RecalcAttrBonus(EnumAttrType attr_name)
        {
            float mul_rate_pos = 1.0f;
            float mul_rate_neg = 1.0f;
            float summer = 0;
            foreach (var kv in bonusAttr)
            {
                if (kv.Value.attrName != attr_name)
                {
                    continue;
                }

                // Positive and negative multipliers are kept apart so reductions also scale the
                // flat bonuses, while increases scale the base only.
                if (kv.Value.bType == '*')
                {
                    if (kv.Value.iValue >= 0)
                    {
                        mul_rate_pos *= (1000 + kv.Value.iValue) * 0.001f;
                    }
                    else
                    {
                        mul_rate_neg *= (1000 + kv.Value.iValue) * 0.001f;
                    }
                }
                else if (kv.Value.bType == '+')
                {
                    summer += kv.Value.iValue;
                }
            }

            // Attributes not in the table leave the live value untouched.
            if (!BonusAttrsConf.ContainsKey(attr_name))
            {
                return;
            }

            int min_value = BonusAttrsConf[attr_name].iMinValue;
            int max_value = BonusAttrsConf[attr_name].iMaxValue;
            EnumAttrType base_attr = BonusAttrsConf[attr_name].baseAttr;
            // The starting value comes from the configured base attribute; iMaxHp starts from
            // iBaseHp.
            var old_value = GetAttr(base_attr);
            var new_value = GetAttr(base_attr);
            // The cast to int truncates before clamping, so 1125.9 becomes 1125.
            new_value = System.Math.Max(min_value,
                System.Math.Min(max_value, (int) ((old_value * mul_rate_pos + summer) * mul_rate_neg)));
            // Max HP keeps the current HP ratio: 500 of 1000 with a new max of 1125 sets HP to
            // 562. HP at 0 stays 0, so recalculation never revives a dead unit, and a living unit
            // keeps at least 1 HP.
            if (attr_name == EnumAttrType.iMaxHp)
            {
                if (iCurrHp > 0)
                {
                    // The ratio uses the old iMaxHp, so current HP is set before the new maximum.
                    float rate = ((float) iCurrHp) / iMaxHp;
                    SetAttribute(EnumAttrType.iCurrHp,
                        System.Math.Max(1, System.Math.Min(new_value, (int) (new_value * rate))));
                }

                SetAttribute(EnumAttrType.iMaxHp, new_value);
            }
            else if (attr_name == EnumAttrType.iMaxEnergy)
            {
                // Energy is only trimmed to the new cap, never scaled up, and the current value is
                // set before the maximum.
                SetAttribute(EnumAttrType.iCurEnergy, System.Math.Min(new_value, iCurrEnergy));
                SetAttribute(EnumAttrType.iMaxEnergy, new_value);
            }
            else if (attr_name == EnumAttrType.iMaxArmor)
            {
                SetAttribute(EnumAttrType.iCurrArmor, System.Math.Min(new_value, iCurrArmor));
                SetAttribute(EnumAttrType.iMaxArmor, new_value);
            }
            else
            {
                // Other attributes are written directly, and SetAttribute's floor of 0 still
                // applies after the configured clamp.
                SetAttribute(attr_name, new_value);
            }
        }

        /// <summary>
        /// Recomputes every configured attribute, including those with no bonus, which resets them
        /// to their clamped base values. This is what applies bonuses stored with init.
        /// </summary>
        public void RecalcAllAttrBouns()
        {
            foreach (var kv in BonusAttrsConf)
            {
                RecalcAttrBonus(kv.Key);
            }
        }

        /// <summary>
        /// Splits the iAttack bonus into a min attack bonus and a max attack bonus under refid×10+1
        /// and refid×10+2, so refid 7 becomes 71 and 72. Other attributes pass through unchanged.
        /// </summary>
        public static void AppendAttrBonus(CombatPartComponent fightAttr, int refid, EnumAttrType attr_name,
            int bonus_value, char bonus_type, bool init = false)
        {
            if (attr_name == EnumAttrType.iAttack)
            {
                fightAttr.AppendAttrBonus(refid * 10 + 1, EnumAttrType.iMinAttack, bonus_value, bonus_type, init);
                fightAttr.AppendAttrBonus(refid * 10 + 2, EnumAttrType.iMaxAttack, bonus_value, bonus_type, init);
            }
            else
            {
                fightAttr.AppendAttrBonus(refid, attr_name, bonus_value, bonus_type, init);
            }
        }

        /// <summary>
        /// An iAttack bonus must be removed through this method with the same refid, so both
        /// derived keys, such as 71 and 72, are removed.
        /// </summary>
        public static void RemoveAttrBonus(CombatPartComponent fightAttr, int refid, EnumAttrType attr_name)
        {
            if (attr_name == EnumAttrType.iAttack)
            {
                fightAttr.RemoveAttrBonus(refid * 10 + 1);
                fightAttr.RemoveAttrBonus(refid * 10 + 2);
            }
            else
            {
                fightAttr.RemoveAttrBonus(refid);
            }
        }
    }
}
