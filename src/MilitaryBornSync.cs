/*
 * Turns a loaded character GameObject into a registered scene unit, configured from the spawn data
 * held in this object's public fields. OnCharacterLoad branches on bigType. Players and virtual
 * players become the current player unit and are wired into the camera, the PlayerManager globals,
 * the fight manager and step audio. Monsters get skills and either a spawn animation or a boss
 * pose, and collections are built as plain units. SetUnitData copies identity, visual ids and base
 * combat attributes onto the unit, and InitSkillData adds one SkillData per usable skill id. After
 * the branch, shared steps scale the model, play the blind and born effects, replay death for
 * IsDead spawns and bind any linkNode according to the collection subtype.
 */
using System;
using UnityEngine;
using ComponentEngine;
using AssetEngine;

public class MilitaryBornSync : BornSync
{
    public int iBaseId;
    public int iLevel;
    /// <summary>
    /// Copied to the unit as fBodyScale; any value other than exactly 1 also rescales the model
    /// after the unit is built, e.g. 1.5 enlarges it by half.
    /// </summary>
    public float fSize = 1.0f;
    public float fFigureRadius = 0.5f;
    public float fRealScale = 1.0f;
    public float fVisualScale = 1.0f;
    public string strIcon;
    public string eventName ;
    public short iCamp;
    public float fAlbertRange ;
    /// <summary>
    /// The array reference is handed to the unit as is by SetUnitData, not rebuilt.
    /// </summary>
    public Vector3[] patrols;
    /// <summary>
    /// Skill ids for InitSkillData; ids of 0 or below and ids the skill manager has no BaseSkill
    /// for are skipped.
    /// </summary>
    public int[] skills;
    /// <summary>
    /// Passed through unchanged to the unit's strWeaponFlag.
    /// </summary>
    public string strWeaponFlag = "-1";
    /// <summary>
    /// When true, the born visual effect is played once the unit exists; the blind visual plays
    /// either way.
    /// </summary>
    public bool IsNewBorn = true;
    /// <summary>
    /// Sentinel -1 means start at full HP; any other value becomes the starting current HP in
    /// SetUnitData.
    /// </summary>
    public int iCurrHp = -1;
    /// <summary>
    /// Applied only when above 0 and the unit has a Status component, after mapping through the
    /// skill manager's GetVisualEffect.
    /// </summary>
    public int idamageVisual;
    public int iDeathVisual;
    public bool isSetLocalPlayerData;
    public int iBlindVisual;
    /// <summary>
    /// Mapped through GetVisualEffect in SetUnitData, unlike iBornAction, which is copied raw.
    /// </summary>
    public int iBornVisual;
    public int iBornAction;
    public int iHitVisual;
    public int iNormalDeathVisual;
    public int iCritDeathVisual;
    /// <summary>
    /// When true, a FrameDeathSync is run on the new unit right after creation, so it starts in its
    /// death state.
    /// </summary>
    public bool IsDead = false;
    /// <summary>
    /// Optional navigation node; when set, it and all of its shared nodes are pointed at the new
    /// unit and given a state according to the collection subtype.
    /// </summary>
    public NavNode linkNode;
    public int iDropGold;
    public int iDropExp;
    public int iAssignDropId;

    #region 属性

    /// <summary>
    /// Base combat attributes, all stored as ints, including the f-prefixed ones. SetUnitData
    /// writes each into the matching CombatPartComponent base field and then seeds the current
    /// field from it.
    /// </summary>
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
    public int iDodge;
    public int iCrit;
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
    public int fCritHurtRate;
    public int iWeakness;
    /// <summary>
    /// Default copied into both the base and the current weakness hurt rate of the combat part.
    /// </summary>
    public int fWeaknessRate = 2000;
    /// <summary>
    /// Copied to the unit by SetUnitData; for player types it is then replaced by "&lt;model
    /// name&gt;.ai".
    /// </summary>
    public string strAiScript = "PlayerAi.ai";

    public int iUpdateExperience;
    #endregion

    
    public MilitaryBornSync() 
    {

    }

    /// <summary>
    /// Entry point once the character model is loaded. The unit is built and filled inside the type
    /// switch, and every later step depends on whether a unit was produced there.
    /// </summary>
    public override void OnCharacterLoad(GameObject character)
    {
        // Unique scene name, e.g. strName "Guard" with iRealId 12 gives "Guard_12".
        character.name = string.Format("{0}_{1}", strName, iRealId);
        character.transform.eulerAngles = bornDir;
        // Stays null for any bigType without a case, which skips the effect and death block below.
        ComponentEngine.DomeUnitCore unit = null;
        switch(bigType)
        {
            case EUnitType.EPlayer:
            case EUnitType.EVirtualPlayer:
                Layers.SetLayer(character, Layers.LAYER_PLAYER);
                character.tag = "Player";
                unit = DomeUnitBuilder.BuildUnit(iRealId, iBaseId, bigType, iCamp, character, 0);
                // The combat part must exist before SetUnitData, because SetUnitData writes every
                // attribute through unit.CombatPart.
                unit.AddComponent<CombatPartComponent>();

                SetUnitData(ref unit, this);
                unit.InitComponent();
                DomeSceneCore.Instance.AddUnit(unit);
                SceneLayout.AddOtherUnit(unit);
                unit.Controller.slopeLimit = 20.0f;
                unit.Controller.stepOffset = 0.2f;
                // Overrides the script name SetUnitData just copied, e.g. model "hero" yields
                // "hero.ai".
                unit.strAiScript = string.Format("{0}.ai", strModelName);

                // HP and attribute changes on this unit are reported to the scene manager's
                // handler.
                unit.CombatPart.CombatAttrChangeDelegate = new UnitCombatAttrChangeDelegate(Control.mySceneManager.UnitHpChangeDelegate);

                Control.mySceneManager.SetCameraTarget(character.transform);

                // These globals make this unit the current player; SetUnitData for later non-local
                // units reads PlayerManager.currPlayerUnit to compare camps.
                PlayerManager.currPlayerGameObject = character;
                PlayerManager.currPlayerPos = unit.Position as PositionComponent;
                PlayerManager.currPlayerUnit = unit;
                PlayerManager.currPlayerFightAttr = unit.CombatPart;
                // When the player finishes moving to a goal, SceneLayout.OnMoveToNavPoint is
                // called.
                PlayerManager.currPlayerPos.OnFinishMoveToGoal += SceneLayout.OnMoveToNavPoint;
                Control.assetManager.FinishLoadLocalPlayer();

                //单独剥离角色视觉效果
                MySceneManager.sceneCore.unitDisplayManager.SetViewer(character.transform);
                VisualManager.Instance.PlaySpecialEffectBundle(MySceneManager.sceneCore.unitDisplayManager.Trans, "tijiwu", null, "Root", -1f);


                // Adds the unit to the fight manager's actor list so it takes part in combat.
                DomeSceneCore.fightManager.Actors.AddLast(unit);

                Control.playerManager.InitFightSkillData();

                // Reuses an existing StepAudio on the model, if there is one, so reloading does
                // not stack duplicates.
                var audio = character.GetComponent<StepAudio>();
                if(audio == null)
                {
                    audio = character.AddComponent<StepAudio>();
                }
                audio.SetClipAsset("yx_jiaobusheng",unit);
                break;
            case EUnitType.EMonster:
                character.tag = "Monster";
                Layers.SetLayer(character, Layers.LAYER_MONSTER);
                unit = DomeUnitBuilder.BuildMonsterUnit(iRealId, EUnitType.EMonster, iCamp, character, smallType);
                unit.AddComponent<CombatPartComponent>();

                SetUnitData(ref unit, this);
                // Monsters get their skills after data is copied and before InitComponent runs.
                InitSkillData(ref unit, this);
                unit.isShowName = false;
                unit.InitComponent();
                DomeSceneCore.Instance.AddUnit(unit);
                SceneLayout.AddOtherUnit(unit);
                // A boss is published to BossBornTrigger and frozen on a named animation at 0.98
                // instead of playing the spawn animation.
                if (unit.iSmallType == (int)EMonsterType.EBoss)
                {
                    BossBornTrigger.boss = unit;
                    unit.Action.FreezeAnimation("daodi", 0.98f);
                }
                else
                {
                    //非BOSS怪物会有出生动画
                    if (!unit.Action.PlaySpecifiedAnimation("chusheng", 0f, false, 1f, null))
                        unit.StandBy();
                    break;
                }

                break;
            case EUnitType.ECollection:
                character.tag = "Collection";
                character.layer = Layers.LAYER_COLLECTION;
                // Collections get no CombatPartComponent or InitComponent here; traps and travel
                // points run InitComponent in the linkNode switch below.
                unit = DomeUnitBuilder.BuildMonsterUnit(iRealId, EUnitType.ECollection, iCamp, character, 0);
                unit.iSmallType = smallType;
                SetUnitData(ref unit, this);

                DomeSceneCore.Instance.AddUnit(unit);
                SceneLayout.AddOtherUnit(unit);
                break;
        }
        // Exactly 1 means no zoom; other values scale the transform, e.g. 0.8 shrinks it.
        if (fSize != 1)
            Utils.ZoomGameObject(character.transform, fSize);
        if (unit != null)
        {
            // Effects scale by the unit's RealScale only when it has a Controller; otherwise they
            // use 1.
            VisualManager.Instance.PlayEffectBundle(unit.Transform, unit.Action.Bones, unit.iBlindVisual, VisualType.EOther, unit.Controller != null ? unit.RealScale : 1f);
            if (IsNewBorn)
            {
                VisualManager.Instance.PlayEffectBundle(unit.Transform, unit.Action.Bones, unit.iBornVisual, VisualType.EOther, unit.Controller != null ? unit.RealScale : 1f);
            }
            //胜利时死亡，进入副本时保持尸体状态
            if (IsDead)
            {
                // The death sync is stamped with the scene's current self frame number so it
                // applies immediately.
                ComponentEngine.FrameDeathSync sync = new ComponentEngine.FrameDeathSync(unit.iRealId, (uint)MySceneManager.sceneCore.iCurrSelfFrameNumber);
                unit.DoAction(sync, MySceneManager.sceneCore);
            }
        }
        if (linkNode != null)
        {
            linkNode.unitCore = unit;
            // The node's behaviour is chosen by the unit's small type, read as a collection
            // subtype.
            switch ((ECollectionType)unit.iSmallType)
            {
                case ECollectionType.ETrap:
                    // A trap gets a fixed layer and a reset base animation layer, and its node is
                    // marked blank. It then receives skills and InitComponent before AI starts,
                    // and that order matters because the AI uses the skills.
                    character.layer = 17;
                    unit.Action.ResetBaseLayer();
                    linkNode.State = ENodeStatus.EBlank;
                    if (linkNode.shareNode != null)
                    {
                        for (int j = 0; j < linkNode.shareNode.Count; j++)
                        {
                            linkNode.shareNode[j].unitCore = unit;
                            linkNode.shareNode[j].Trigger = linkNode.Trigger;
                            linkNode.shareNode[j].State = ENodeStatus.EBlank;
                        }
                    }
                    InitSkillData(ref unit, this);
                    unit.InitComponent();

                    unit.StartAiControl(15f, null);
                    break;
                case ECollectionType.ERune:
                case ECollectionType.EGoldBag:         //金币，宝箱等
                case ECollectionType.EBossTrigger:
                    // Adds a trigger area around the unit whose size is three times the node size,
                    // e.g. node size 2 gives 6.
                    TriggerState triggerState = unit.BaseGameObject.AddComponent<TriggerState>();
                    triggerState.SetTrigger(unit, linkNode.Trigger, linkNode.size * 3);
                    linkNode.State = ENodeStatus.EBlank;
                    if (linkNode.shareNode != null)
                    {
                        for (int j = 0; j < linkNode.shareNode.Count; j++)
                        {
                            linkNode.shareNode[j].unitCore = unit;
                            linkNode.shareNode[j].Trigger = linkNode.Trigger;
                            linkNode.shareNode[j].State = ENodeStatus.EBlank;
                        }
                    }
                    break;

                // A travel point keeps its node in the unit state and shows its name in white
                // before initialising components.
                case ECollectionType.ETravel:		//传送门
                    linkNode.State = ENodeStatus.EUnit;
                    if (linkNode.shareNode != null)
                    {
                        for (int j = 0; j < linkNode.shareNode.Count; j++)
                        {
                            linkNode.shareNode[j].unitCore = unit;
                            linkNode.shareNode[j].Trigger = linkNode.Trigger;
                            linkNode.shareNode[j].State = ENodeStatus.EUnit;
                        }
                    }
                    unit.isShowName = true;
                    unit.myNameColor = Color.white;
                    unit.InitComponent();
                    break;
                // Other collections mark their nodes as holding a unit; an already-triggered chest
                // replays its open animation and is re-triggered in the layout.
                default:
                    linkNode.State = ENodeStatus.EUnit;
                    if (linkNode.shareNode != null)
                    {
                        for (int j = 0; j < linkNode.shareNode.Count; j++)
                        {
                            linkNode.shareNode[j].unitCore = unit;
                            linkNode.shareNode[j].Trigger = linkNode.Trigger;
                            linkNode.shareNode[j].State = ENodeStatus.EUnit;
                        }
                    }
                    //如果宝箱是打开状态，那么播放开启动画
                    if (linkNode.Trigger != null && linkNode.Trigger is ChestsTrigger && linkNode.Trigger.hadTrigger)
                    {
                        unit.Action.PlayAnimation("open", 0f, false, 1.0f);
                        SceneLayout.TriggerUnit(unit);
                    }
                    break;
            }
            // Registers the node and unit pair with the scene manager after the node state has
            // been set.
            Control.mySceneManager.AddLinkUnit(linkNode, unit);
        }
    }

    /// <summary>
    /// Copies spawn data onto a built unit. Preconditions: unit.CombatPart must exist, and for any
    /// unit other than the local player, PlayerManager.currPlayerUnit must already be set, because
    /// the name colour compares camps with it.
    /// </summary>
    public static void SetUnitData(ref ComponentEngine.DomeUnitCore unit, MilitaryBornSync data)
    {
        unit.iRealId = data.iRealId;
        unit.iAssignDropId = data.iAssignDropId;
        unit.strAiScript = data.strAiScript;
        unit.strIcon = data.strIcon;
        unit.uType = data.bigType;
        unit.bCamp = data.iCamp;
        unit.iBaseId = data.iBaseId;
        unit.originPos = data.bornPos;
        unit.originFacing = data.bornDir;
        unit.strName = data.strName;
        unit.iLevel = data.iLevel;
        unit.strModel = data.strModelName;
        unit.strPhoto = data.strIcon;
        unit.isVisible = true;
        unit.fBodyScale = data.fSize;
        unit.iSmallType = data.smallType;
        //组件剥离
        unit.elements = data.elements;
        unit.skinColor = data.skinColor;
        unit.strSkinTex = data.strSkinTex;
        //视觉效果剥离
        unit.iBlindVisual = Control.skillManager.GetVisualEffect(data.iBlindVisual);
        unit.iBornAction = data.iBornAction;
        unit.iBornVisual = Control.skillManager.GetVisualEffect(data.iBornVisual);
        unit.iHitVisual = Control.skillManager.GetVisualEffect(data.iHitVisual);
        unit.iNormalDeathVisual = Control.skillManager.GetVisualEffect(data.iNormalDeathVisual);
        unit.iCritDeathVisual = Control.skillManager.GetVisualEffect(data.iCritDeathVisual);
        unit.patrols = data.patrols;    
        unit.strWeaponFlag = data.strWeaponFlag;
        unit.iDropGold = data.iDropGold;
        unit.iDropExp = data.iDropExp;
        //翅膀
        if (unit.elements != null && unit.elements.ContainsKey("cb"))
        {
            if (unit.elements["cb"].strAssetBundleName != string.Empty)
            {
                string CharacterName = string.Format("{0}(Clone)", unit.elements["cb"].strAssetBundleName);
                unit.SetWingStatus(Utils.GetBodyBone(unit.BaseGameObject, CharacterName));
            }
        }

        // The local player's colour is computed with the same-camp flag set to true and camp 0.
        // Other units pass whether their camp equals the current player's camp, plus their own
        // camp value.
        if (unit.iRealId == MySceneManager.sceneCore.LocalPlayerId)
        {
            unit.myNameColor = Utils.GetNameColor(unit.iRealId == MySceneManager.sceneCore.LocalPlayerId, unit.uType, (EMonsterType)unit.iSmallType, true, 0);
        }
        else
        {
            unit.myNameColor = Utils.GetNameColor(unit.iRealId == MySceneManager.sceneCore.LocalPlayerId, unit.uType, (EMonsterType)unit.iSmallType, unit.bCamp == PlayerManager.currPlayerUnit.bCamp, (int)unit.bCamp);
        }
        // Death and damage visuals are set only when the unit has a Status component and the id is
        // above 0.
        if (unit.Status != null)
        {
            if (data.iDeathVisual > 0)
                unit.Status.SetDeathVisual(Control.skillManager.GetVisualEffect(data.iDeathVisual));
            if (data.idamageVisual > 0)
                unit.Status.SetDamageVisual(Control.skillManager.GetVisualEffect(data.idamageVisual));
        }

        // Base attributes are filled first, and then each current attribute is seeded from its
        // base. A new attribute needs both steps.
        CombatPartComponent part = unit.CombatPart;
        part.iBaseHp = data.iMaxHp;
        part.iBaseEnergy = data.iMaxEnergy;
        part.fBaseRecoveryHp = data.fRecoveryHp;
        part.fBaseRecoveryEnergy = data.fRecoveryEnergy;
        part.iBaseMaxAttack = data.iMaxAttack;
        part.iBaseMinAttack = data.iMinAttack;
        part.iBaseDefense = data.iDefense;
        part.fBaseAttackInterval = data.fAttackInterval;
        part.fBaseMoveSpeed = data.fMoveSpeed;
        part.iBasePenetrate = data.iPenetrate;
        part.iBaseDodge = data.iDodge;
        part.iBaseCrit = data.iCrit;
        part.fBaseCritHurtRate = data.fCritHurtRate;
        part.iBaseMagic = data.iMagic;
        part.iBaseMitigationRating = data.iMitigationRating;
        part.iBaseMetallicityAttack = data.iMetallicityAttack;
        part.iBaseFireAttack = data.iFireAttack;
        part.iBaseAirresAttack = data.iAirresAttack;
        part.iBaseWoodAttack = data.iWoodAttack;
        part.iBaseSoilAttack = data.iSoilAttack;
        part.iBaseMetallicityDefense = data.iMetallicityDefense;
        part.iBaseFireDefense = data.iFireDefense;
        part.iBaseAirresDefense = data.iAirresDefense;
        part.iBaseWoodDefense = data.iWoodDefense;
        part.iBaseSoilDefense = data.iSoilDefense;
        part.fBaseWeaknessHurtRate = data.fWeaknessRate;

        part.iMaxHp = part.iBaseHp;
        // With iMaxHp 500, iCurrHp -1 starts the unit at 500 and iCurrHp 120 starts it at 120;
        // energy always starts full.
        part.iCurrHp = data.iCurrHp == -1 ? part.iMaxHp : data.iCurrHp;
        part.iMaxEnergy = part.iBaseEnergy;
        part.iCurrEnergy = part.iMaxEnergy;
        part.fRecoveryHp = part.fBaseRecoveryHp;
        part.fRecoveryEnergy = part.fBaseRecoveryEnergy;
        part.iMaxAttack = part.iBaseMaxAttack;
        part.iMinAttack = part.iBaseMinAttack;
        part.iDefense = part.iBaseDefense;
        part.fAttackInterval = part.fBaseAttackInterval;
        part.fMoveSpeed = part.fBaseMoveSpeed;
        part.iPenetrate = part.iBasePenetrate;
        part.iDodge = part.iBaseDodge;
        part.iCrit = part.iBaseCrit;
        part.fCritHurtRate = part.fBaseCritHurtRate;
        part.iMagic = part.iBaseMagic;
        part.iMitigationRating = part.iBaseMitigationRating;
        part.iMetallicityAttack = part.iBaseMetallicityAttack;
        part.iFireAttack = part.iBaseFireAttack;
        part.iAirresAttack = part.iBaseAirresAttack;
        part.iWoodAttack = part.iBaseWoodAttack;
        part.iSoilAttack = part.iBaseSoilAttack;
        part.iMetallicityDefense = part.iBaseMetallicityDefense;
        part.iFireDefense = part.iBaseFireDefense;
        part.iAirresDefense = part.iBaseAirresDefense;
        part.iWoodDefense = part.iBaseWoodDefense;
        part.iSoilDefense = part.iBaseSoilDefense;
        // Weakness has no base field and is copied straight from the spawn data.
        part.iWeakness = data.iWeakness;
        part.fWeaknessHurtRate = part.fBaseWeaknessHurtRate;
    }

    /// <summary>
    /// Builds one SkillData per usable id, with the base id and the real id set the same and the
    /// cooldown and type taken from BaseSkill. The min and max range are filled by the fight
    /// manager. For example, skills {0, 1001, -1} yields at most one entry, for 1001, and a null
    /// array adds nothing.
    /// </summary>
    public static void InitSkillData(ref ComponentEngine.DomeUnitCore unit, MilitaryBornSync data)
    {

        if (data.skills != null)
        {
            for (int i = 0; i < data.skills.Length; i++)
            {
                if (data.skills[i] <= 0)
                    continue;

                BaseSkill skillBase = Control.skillManager.GetBaseSkill(data.skills[i]);
                if (skillBase == null)
                    continue;

                SkillData skillData = new SkillData();
                skillData.iBaseSkillId = data.skills[i];
                skillData.iRealSkillId = data.skills[i];
                skillData.skillType = skillBase.smallType;
                skillData.fColdTime = skillBase.fColdTime;
                FightManager.Instance.GetSkillRange(skillData.iBaseSkillId, ref skillData.fMinAttackRange, ref skillData.fMaxAttackRange);
                unit.AddSkillData(skillData);
            }
        }
    }



}
